// Stand-in for Unity's Animator: holds its controller, speed and the state last played.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        internal int stateHash;
        internal int layer;
        internal float normalizedTime;

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            stateHash = stateNameHash;
            this.layer = layer;
            this.normalizedTime = normalizedTime;
        }
    }
}
