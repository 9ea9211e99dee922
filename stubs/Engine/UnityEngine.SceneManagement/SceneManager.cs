// Stand-in for Unity's scene management: the one scene the game runs in.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = "LeagueOfSea", buildIndex = 0 };
    }
}
