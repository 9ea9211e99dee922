// Stand-in for Unity's Animator: holds its controller and speed; nothing is animated, so Play has nothing to do.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
    }
}
