// Stand-in for Unity's UnityEngine.SceneManagement namespace: the scripts import it and use none of its types.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
