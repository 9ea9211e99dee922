// The scene's objects and prefabs for the economy jobs.
using UnityEngine;

namespace Host
{
    public static class Economy
    {
        public static void Setup()
        {
        }
    }
}
