// The scene's objects and prefabs for the trade jobs.
using UnityEngine;

namespace Host
{
    public static class Trade
    {
        public static void Setup()
        {
        }
    }
}
