using System.Collections.Generic;
using System.Globalization;
using Mirror;
using UnityEngine;

/// <summary>
/// The game's network manager. It refuses new connections while a reset is under way, keeps the
/// logged-in players by connection, spawns each player on its map and tells fleet members who is
/// online.
/// </summary>
public class CustomNetworkManager : NetworkManager
{
    /// <summary>
    /// Read through PortTransport by ClientManager.GetServerPort.
    /// </summary>
    public Transport KcpTransport;
    public ServerManager ServerManager;
    public MapPositions MapPositions;

    /// <summary>
    /// ResetController turns this off before it disconnects everyone, so nobody joins a server that
    /// is about to quit.
    /// </summary>
    public bool AllowNewConnections = true;

    /// <summary>
    /// Connection id to player Id of everyone logged in. ServerManager.GetActivePlayers lists the
    /// values, which match the Id part of the fleet member rows ("Id:Nickname").
    /// </summary>
    public Dictionary<int, int> activePlayers = new Dictionary<int, int>();

    // What each connection sent with ClientDataMessage right after its login.
    private readonly Dictionary<int, ClientDataMessage> clientData = new Dictionary<int, ClientDataMessage>();

    public override void OnStartServer()
    {
        base.OnStartServer();

        // ServerManager disables itself in a player build, so disabled objects are looked at too.
        if (ServerManager == null) ServerManager = FindFirstObjectByType<ServerManager>(FindObjectsInactive.Include);
        if (MapPositions == null) MapPositions = FindFirstObjectByType<MapPositions>(FindObjectsInactive.Include);

        NetworkServer.RegisterHandler<ClientDataMessage>(OnClientDataMessage);
    }

    public override void OnServerConnect(NetworkConnectionToClient conn)
    {
        if (!AllowNewConnections)
        {
            conn.Disconnect();
            return;
        }

        base.OnServerConnect(conn);
    }

    /// <summary>
    /// Sent by ClientManager.LoginCallback before the player is added; the player counts as online
    /// from here.
    /// </summary>
    private void OnClientDataMessage(NetworkConnectionToClient conn, ClientDataMessage message)
    {
        clientData[conn.connectionId] = message;
        activePlayers[conn.connectionId] = message.Id;

        if (ServerManager != null)
        {
            ServerManager.SyncActivePlayers(message.Id + ":" + message.Nickname, 1);
        }
    }

    /// <summary>
    /// AddPlayer(map) at login and AddPlayer(map, position) on respawn. Without a position the
    /// player starts where it was saved when that was on the same map, else at the map's centre.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnectionToClient conn, string map, Vector3? position)
    {
        if (playerPrefab == null)
        {
            Debug.LogError("[CustomNetworkManager] The player prefab is missing.");
            return;
        }

        bool hasData = clientData.TryGetValue(conn.connectionId, out ClientDataMessage data);
        Vector3 spawnPosition = position ?? GetSpawnPosition(map, data);

        GameObject player = Instantiate(playerPrefab, spawnPosition, Quaternion.identity);
        // Server code finds players by the name "P" + Id (TenderController, ChatController,
        // AdmiralController, FleetController, CanvasControllerNetwork).
        if (hasData)
        {
            player.name = "P" + data.Id;
        }

        NetworkServer.AddPlayerForConnection(conn, player);
    }

    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        if (clientData.TryGetValue(conn.connectionId, out ClientDataMessage data))
        {
            clientData.Remove(conn.connectionId);
            activePlayers.Remove(conn.connectionId);

            if (ServerManager != null)
            {
                ServerManager.SyncActivePlayers(data.Id + ":" + data.Nickname, 0);
            }
        }

        base.OnServerDisconnect(conn);
    }

    private Vector3 GetSpawnPosition(string map, ClientDataMessage data)
    {
        if (data.Map == map && TryParsePosition(data.Position, out Vector3 saved))
        {
            return saved;
        }

        if (map != null && MapPositions != null && MapPositions.mapPositions.ContainsKey(map))
        {
            return MapPositions.mapPositions[map];
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Reads the saved text "x,y,z", with or without parentheses, as DatabaseController does.
    /// </summary>
    private static bool TryParsePosition(string text, out Vector3 position)
    {
        position = Vector3.zero;
        if (string.IsNullOrEmpty(text))
            return false;

        string[] parts = text.Trim('(', ')', ' ').Split(',');
        if (parts.Length != 3)
            return false;

        if (float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
            float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float y) &&
            float.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
        {
            position = new Vector3(x, y, z);
            return true;
        }

        return false;
    }
}
