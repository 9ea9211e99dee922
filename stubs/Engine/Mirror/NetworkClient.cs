// Stand-in for Mirror's NetworkClient and NetworkTime: the client side in this process, joined to the in-process server through a local connection.
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public enum ConnectionQuality { ESTIMATING, POOR, FAIR, GOOD, EXCELLENT }

    public static class ConnectionQualityHeuristics
    {
        public static Color ColorCode(ConnectionQuality quality)
        {
            switch (quality)
            {
                case ConnectionQuality.POOR: return Color.red;
                case ConnectionQuality.FAIR: return new Color(1f, 0.647f, 0f);
                case ConnectionQuality.GOOD: return Color.yellow;
                case ConnectionQuality.EXCELLENT: return Color.green;
                default: return Color.gray;
            }
        }
    }

    public static class NetworkTime
    {
        public static double time => Time.time;
        // The local connection has no transport delay.
        public static double rtt => 0;
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static bool isConnected { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }
        public static ConnectionQuality connectionQuality => isConnected ? ConnectionQuality.EXCELLENT : ConnectionQuality.ESTIMATING;

        public static void Send<T>(T msg) where T : struct, NetworkMessage
        {
            if (!isConnected) { Debug.LogError("NetworkClient Send when not connected to a server"); return; }
            NetworkServer.Receive(NetworkServer.localConnection, msg);
        }

        public static bool AddPlayer(string map) => AddPlayer(map, null);
        public static bool AddPlayer(string map, Vector3 position) => AddPlayer(map, (Vector3?)position);

        // The server side of AddPlayer runs at once: the manager's OnServerAddPlayer for the local connection, with the map and position.
        static bool AddPlayer(string map, Vector3? position)
        {
            if (!isConnected) { Debug.LogError("AddPlayer: not connected to a server"); return false; }
            if (localPlayer != null) { Debug.LogError("NetworkClient.AddPlayer: a PlayerController was already added. Did you call AddPlayer twice?"); return false; }
            NetworkManager.singleton.OnServerAddPlayer(NetworkServer.localConnection, map, position);
            return true;
        }

        // Joins the server of this process: OnServerConnect, then OnStartClient on the spawned objects, then OnClientConnect.
        internal static void ConnectLocal()
        {
            NetworkServer.localConnection = new NetworkConnectionToClient(0);
            isConnected = true;
            if (!NetworkServer.Connect(NetworkServer.localConnection)) return;
            foreach (var id in NetworkServer.spawned.Values.ToList())
                if (!id.isClient) id.StartClient();
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnClientConnect();
        }

        internal static void ResetStatics()
        {
            active = isConnected = false;
            localPlayer = null;
        }

        // The client side ends: its objects get OnStopClient, then the manager's OnClientDisconnect and OnStopClient.
        internal static void Disconnected()
        {
            if (!active) return;
            active = isConnected = false;
            localPlayer = null;
            foreach (var id in NetworkServer.spawned.Values.ToList())
                if (id.isClient)
                {
                    id.isClient = false;
                    id.Each(b => b.OnStopClient());
                }
            if (NetworkManager.singleton != null)
            {
                NetworkManager.singleton.OnClientDisconnect();
                NetworkManager.singleton.OnStopClient();
            }
        }
    }
}
