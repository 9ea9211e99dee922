// Stand-in for Unity's Application: batch mode (set by the host), quitting, and the data folders.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, LinuxServer = 41 }

    public static class Application
    {
        public static bool isBatchMode { get; set; }
        public static bool isMobilePlatform => false;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => isBatchMode ? RuntimePlatform.LinuxServer : RuntimePlatform.LinuxPlayer;
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string persistentDataPath { get; set; } =
            Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LeagueOfSea");
        public static event Action quitting;

        public static void Quit() => Quit(0);
        /// <summary>
        /// The exit code is not used here, while Unity's player exits the process with it.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.QuitRequested = true;
            foreach (var b in EngineLoop.Behaviours) Messages.Send(b, "OnApplicationQuit");
            quitting?.Invoke();
            PlayerPrefs.Save();
        }
    }
}
