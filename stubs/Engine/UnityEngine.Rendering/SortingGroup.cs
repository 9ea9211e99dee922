// Stand-in for Unity's UnityEngine.Rendering namespace: the scripts import it and use none of its members.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour { }
}
