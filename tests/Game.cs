// Test helpers: the backend stand-in on a free loopback port, and the scene that host/ builds, driven frame by frame.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class Backend : IDisposable
    {
        readonly Process process;
        public readonly string Url;
        public readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();

        public Backend(params string[] options)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Url = $"http://127.0.0.1:{port}/";
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Backend.dll"));
            info.ArgumentList.Add("--port");
            info.ArgumentList.Add(port.ToString());
            foreach (var o in options) info.ArgumentList.Add(o);
            process = Process.Start(info);
            while (!process.StandardOutput.ReadLine().Contains("backend stand-in on")) { }
            new System.Threading.Thread(() => { string line; while ((line = process.StandardOutput.ReadLine()) != null) lock (Log) Log.Add(line); }) { IsBackground = true }.Start();
            Environment.SetEnvironmentVariable("SERVER_URL", Url);
        }

        // An operator's line typed on the stand-in's standard input.
        public void Type(string line) => process.StandardInput.WriteLine(line);

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    public static class Game
    {
        // A fresh data folder (PlayerPrefs), then the scene as host/ builds it, with the game server of the same process.
        public static void Start(bool batchMode = false, string dataPath = null)
        {
            Application.persistentDataPath = dataPath ?? Directory.CreateTempSubdirectory("los").FullName;
            Host.Scene.Build(batchMode);
            if (!batchMode) Host.Scene.StartLocalServer();
        }

        public static T Get<T>() where T : Component => Host.Scene.Get<T>();

        // A second player on the game server, joined through a second in-process connection. It has no client of
        // its own, so what that client would send (its login data, then SetterCMD from its Player.Start) is sent here.
        public static Player JoinSecondPlayer(int id, string name, Vector3 position, string map = "1/1", int hp = 20000)
        {
            var conn = Mirror.NetworkServer.ConnectLocalClient();
            Mirror.NetworkServer.Receive(conn, new ClientDataMessage { Id = id, Nickname = name, Map = map, Position = position.x + "," + position.y + "," + position.z });
            Mirror.NetworkManager.singleton.OnServerAddPlayer(conn, map, position);
            var player = conn.identity.GetComponent<Player>();
            typeof(Player).GetMethod("SetterCMD", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(player, new object[] { id, name, 20000, hp, "Boat", map, "PrivateKeyForFunction", 0, false, 0 });
            EngineLoop.Frame();
            return player;
        }

        public static void Until(Func<bool> condition, float seconds = 10f, string what = "the condition") =>
            Assert.True(EngineLoop.RunUntil(condition, seconds), "timed out waiting for " + what);

        // Frames of game time as fast as they run (nothing waits on the network meanwhile), until the condition holds.
        public static void Fast(Func<bool> condition, float seconds = 30f, string what = "the condition")
        {
            float end = Time.time + seconds;
            while (!condition() && Time.time < end) EngineLoop.Frame();
            Assert.True(condition(), "timed out waiting for " + what);
        }

        // A gift code entered as the code panel's button does; returns when the backend's reply has come.
        public static void EnterCode(string code)
        {
            var net = Host.Scene.Get<CanvasControllerNetwork>();
            net.EnterCodeINP.text = code;
            net.EnterCode();
            Until(() => !net.EnterCodeWaitGO.activeSelf, what: "the code's reply");
        }

        // Puts the ship at a point, as sailing there would.
        public static void Teleport(Player player, Vector3 at)
        {
            player.GetComponent<Pathfinding.AILerp>().Teleport(at);
            player.transform.position = at;
        }

        // A key pressed for one frame.
        public static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.Frame();
            Input.SetKey(key, false);
            EngineLoop.Frame();
        }

        // A left click at a point of the world, through the main camera.
        public static void Click(Vector3 world)
        {
            Input.SetMousePosition(Host.Scene.Get<Camera>().WorldToScreenPoint(world));
            Input.SetMouseButton(0, true);
            EngineLoop.Frame();
            Input.SetMouseButton(0, false);
            EngineLoop.Frame();
        }
    }
}
