/*
 * Server-side shutdown that blocks new joins, disconnects every client, and then quits the
 * application ten seconds later.
 */
using Mirror;
using UnityEngine;

public class ResetController : NetworkBehaviour
{
    public CustomNetworkManager NetworkManager;
    public CanvasController CanvasController;
    public IslandController IslandController;

    [Server]
    public void ResetGame()
    {
        NetworkManager.AllowNewConnections = false;
        NetworkServer.DisconnectAll();
        // Invoke finds Stop by its name, so renaming Stop would silently break the quit.
        Invoke("Stop", 10);
    }
    
    private void Stop()
    {        
        Application.Quit();
    }
}
