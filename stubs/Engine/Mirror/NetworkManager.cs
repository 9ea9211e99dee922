// Stand-in for Mirror's NetworkManager, NetworkManagerHUD and transports: starts the in-process server and client and holds the callbacks.
using UnityEngine;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public GameObject playerPrefab;

        public virtual void Awake() { singleton = this; }

        // For EngineLoop.Reset: forgets the server, the client and the singleton without any callback.
        internal static void ResetStatics()
        {
            NetworkServer.ResetStatics();
            NetworkClient.ResetStatics();
            singleton = null;
        }
        public virtual void Start() { }

        public void StartServer()
        {
            if (NetworkServer.active) { Debug.LogWarning("Server already started."); return; }
            NetworkServer.active = true;
            OnStartServer();
            NetworkServer.SpawnObjects();
        }

        // With a server in this process the client joins it through the local connection; otherwise it stays unconnected.
        public void StartClient()
        {
            if (NetworkClient.active) { Debug.LogWarning("Client already started."); return; }
            NetworkClient.active = true;
            OnStartClient();
            if (NetworkServer.active) NetworkClient.ConnectLocal();
        }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) => NetworkServer.DestroyPlayerForConnection(conn);

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            GameObject player = Instantiate(playerPrefab);
            player.name = playerPrefab.name + " [connId=" + conn.connectionId + "]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        // The project's AddPlayer(map[, position]) arrives here with its arguments.
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn, string map, Vector3? position) => OnServerAddPlayer(conn);

        public virtual void OnClientConnect() { }
        public virtual void OnClientDisconnect() { }
    }

    // Mirror's HUD draws start buttons with OnGUI; here it only holds its enabled state.
    public class NetworkManagerHUD : MonoBehaviour { }

    public abstract class Transport : MonoBehaviour { }

    public interface PortTransport
    {
        ushort Port { get; set; }
    }

    public class KcpTransport : Transport, PortTransport
    {
        public ushort Port = 7777;
        ushort PortTransport.Port { get => Port; set => Port = value; }
    }
}

// ClientManager has `using Mirror.SimpleWeb;` and uses nothing from it; the namespace needs one type to exist.
namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : Transport { }
}
