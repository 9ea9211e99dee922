// The scene's objects and prefabs for the progress jobs.
using UnityEngine;

namespace Host
{
    public static class Progress
    {
        public static void Setup()
        {
        }
    }
}
