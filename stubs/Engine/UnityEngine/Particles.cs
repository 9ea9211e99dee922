// Stand-in for Unity's ParticleSystem: holds whether it (and its child systems) is playing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true) => Set(true, withChildren);
        public void Stop(bool withChildren = true) => Set(false, withChildren);

        private void Set(bool playing, bool withChildren)
        {
            if (!withChildren) { isPlaying = playing; return; }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) ps.isPlaying = playing;
        }
    }
}
