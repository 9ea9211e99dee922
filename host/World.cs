// The scene's objects and prefabs for the world jobs.
using UnityEngine;

namespace Host
{
    public static class World
    {
        public static void Setup()
        {
        }
    }
}
