// Stand-in for Unity's UnityEngine.PlayerLoop namespace: the scripts import it and use none of its types.
namespace UnityEngine.PlayerLoop
{
    public struct Initialization { }
}
