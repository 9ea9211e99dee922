// The scene's objects and prefabs for the combat jobs.
using UnityEngine;

namespace Host
{
    public static class Combat
    {
        public static void Setup()
        {
        }
    }
}
