// The scene's objects and prefabs for the social jobs.
using UnityEngine;

namespace Host
{
    public static class Social
    {
        public static void Setup()
        {
        }
    }
}
