// Stand-in for Unity's UnityEngine.Video namespace: the scripts import it and use none of its members.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour { }
}
