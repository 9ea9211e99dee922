// Stand-in for Unity's audio: no sound is made; the listener holds the master volume.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public void Play() { }
        public void Stop() { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
