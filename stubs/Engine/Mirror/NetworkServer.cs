// Stand-in for Mirror's NetworkServer: the server side in this process, with its connections, spawned objects and message handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static int tickRate = 30;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        public static NetworkConnectionToClient localConnection { get; internal set; }

        static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> handlers = new Dictionary<Type, Action<NetworkConnectionToClient, object>>();
        static uint nextNetId = 1;
        static int nextConnectionId = 1;

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = (conn, msg) =>
            {
                if (requireAuthentication && !conn.isAuthenticated)
                {
                    Debug.LogWarning("Disconnecting connection " + conn.connectionId + ": not authenticated for " + typeof(T).Name);
                    conn.Disconnect();
                    return;
                }
                handler(conn, (T)msg);
            };
        }

        // A message sent by a client, handled at once; as in Mirror, an unknown message or a handler's exception disconnects the sender.
        public static void Receive<T>(NetworkConnectionToClient conn, T msg)
        {
            if (!handlers.TryGetValue(typeof(T), out var handler))
            {
                Debug.LogWarning("Unknown message " + typeof(T).Name + " for connection " + conn.connectionId + ". Disconnecting.");
                conn.Disconnect();
                return;
            }
            try { handler(conn, msg); }
            catch (Exception e)
            {
                Debug.LogError("Disconnecting connection " + conn.connectionId + " after an exception in the handler of " + typeof(T).Name + ": " + e);
                conn.Disconnect();
            }
        }

        // Stand-in only (tests and host): one more player connection in this process, with no client side; OnServerConnect is called for it.
        public static NetworkConnectionToClient ConnectLocalClient()
        {
            var conn = new NetworkConnectionToClient(nextConnectionId++);
            Connect(conn);
            return conn;
        }

        // Adds the connection and calls OnServerConnect; false when the manager disconnected it there.
        internal static bool Connect(NetworkConnectionToClient conn)
        {
            // Unlike Mirror, a connection is ready at once, without waiting for the client's ready
            // message, and is authenticated without any authenticator running.
            conn.isAuthenticated = conn.isReady = true;
            connections[conn.connectionId] = conn;
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerConnect(conn);
            return connections.TryGetValue(conn.connectionId, out var c) && c == conn;
        }

        internal static void Disconnected(NetworkConnectionToClient conn)
        {
            if (!connections.TryGetValue(conn.connectionId, out var c) || c != conn) return;
            connections.Remove(conn.connectionId);
            conn.isReady = false;
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerDisconnect(conn);
            else DestroyPlayerForConnection(conn);
            if (conn == localConnection)
            {
                localConnection = null;
                NetworkClient.Disconnected();
            }
        }

        public static void DisconnectAll()
        {
            foreach (var conn in connections.Values.ToList()) conn.Disconnect();
        }

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            if (!active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj); return; }
            if (identity.Spawned) { Debug.LogWarning(identity + " with netId=" + identity.netId + " was already spawned."); return; }
            identity.connectionToClient = ownerConnection;
            identity.netId = nextNetId++;
            identity.isServer = true;
            identity.isClient = NetworkClient.isConnected;
            spawned[identity.netId] = identity;
            identity.Each(b => b.OnStartServer());
            if (identity.isClient) identity.StartClient();
        }

        // The scene's networked objects: every NetworkIdentity whose parent is active (a root must be active itself;
        // inactive roots are prefabs). As in Mirror, inactive ones under an active parent are activated first.
        internal static void SpawnObjects()
        {
            var scene = GameObject.AllObjects.Where(go =>
            {
                var id = go.GetComponent<NetworkIdentity>();
                if (id == null || id.Spawned) return false;
                Transform parent = go.transform.parent;
                return id.sceneObject || (parent == null ? go.activeSelf : parent.gameObject.activeInHierarchy);
            }).ToList();
            foreach (var go in scene) go.SetActive(true);
            foreach (var go in scene)
            {
                var id = go.GetComponent<NetworkIdentity>();
                if (id == null || id.Spawned) continue;
                id.sceneObject = true;
                Spawn(go);
            }
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogWarning("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player); return false; }
            if (conn.identity != null) { Debug.Log("AddPlayer: player object already exists"); return false; }
            conn.identity = identity;
            if (conn == localConnection) NetworkClient.localPlayer = identity;
            if (!identity.Spawned) Spawn(player, conn);
            else
            {
                identity.connectionToClient = conn;
                if (identity.isLocalPlayer) identity.Each(b => b.OnStartLocalPlayer());
            }
            return true;
        }

        // Destroys the objects the connection owns (scene objects only lose their owner) and forgets its player.
        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (var id in spawned.Values.Where(i => i.connectionToClient == conn).ToList())
            {
                if (id.sceneObject) id.connectionToClient = null;
                else Destroy(id.gameObject);
            }
            conn.identity = null;
        }

        public static void Destroy(GameObject obj)
        {
            if (!active) { Debug.LogWarning("NetworkServer.Destroy() called without an active server."); return; }
            if (obj == null) return;
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError("GameObject " + obj.name + " doesn't have NetworkIdentity."); return; }
            Unspawn(identity);
            Object.Destroy(obj);
        }

        internal static void Unspawn(NetworkIdentity identity)
        {
            if (!identity.Spawned) return;
            spawned.Remove(identity.netId);
            if (identity.isClient) identity.Each(b => b.OnStopClient());
            identity.Each(b => b.OnStopServer());
            identity.netId = 0;
            identity.isServer = identity.isClient = false;
        }

        internal static void ResetStatics()
        {
            connections.Clear();
            spawned.Clear();
            handlers.Clear();
            localConnection = null;
            active = false;
            nextNetId = 1;
            nextConnectionId = 1;
        }
    }
}
