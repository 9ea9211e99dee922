// The example host: does the engine's part for the game's scripts. It builds the scene, starts it and runs the frame loop.
using System;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            bool batchMode = args.Contains("-batchmode");
            Scene.Build(batchMode);
            if (!batchMode) Scene.StartLocalServer();
            Driver.Start();
            EngineLoop.RunUntil(() => { Driver.Step(); return false; }, float.PositiveInfinity);
        }
    }
}
