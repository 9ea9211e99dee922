/*
 * In a batch-mode build, switches from the login page to the game page and starts a Mirror server
 * on all interfaces; otherwise the component disables itself. Server methods track which fleet
 * members are online. One pushes a single player's status to every client, and the other sends the
 * full active list to one client, which turns on the matching "Online" markers.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ServerManager : NetworkBehaviour
{
    [SerializeField] public CustomNetworkManager NetworkManager;
    [SerializeField] public GameObject LoginPage;
    [SerializeField] public GameObject GamePage;
    [SerializeField] public GameObject FleetMemberParent;

    void Start()
    {
        if (Application.isBatchMode)
        {
            // Sets the target frame rate to the server tick rate after 5 seconds and again after
            // 30.
            Invoke("SetFrameRate", 5);
            Invoke("SetFrameRate", 30);

            LoginPage.SetActive(false);
            GamePage.SetActive(true);

            NetworkManager.networkAddress = "0.0.0.0";
            NetworkManager.StartServer();
        }
        else
        {
            this.enabled = false;
        }
    }


    private void SetFrameRate()
    {
        Application.targetFrameRate = NetworkServer.tickRate;
    }

    [Server]
    public void SyncActivePlayers(string fullname, int activity)
    {
        SyncActivePlayersRPC(fullname, activity);
    }

    [ClientRpc] private void SyncActivePlayersRPC(string fullname, int activity)
    {
        foreach (Transform item in FleetMemberParent.transform)
        {
            if (item.name == fullname)
            {
                // An activity of 1 shows the "Online" marker and 0 hides it; any other value
                // leaves it unchanged. Names must match item.name exactly.
                if (activity == 1)
                {
                    item.Find("Online").gameObject.SetActive(true);
                }
                else if (activity == 0)
                {
                    item.Find("Online").gameObject.SetActive(false);
                }
            }
        }
    }

    [Server]
    public void GetActivePlayers(GameObject player)
    {
        // Builds a comma-joined list with a trailing comma; "Ann,Bob," later splits into Ann, Bob
        // and an empty string.
        string cache = "";
        foreach (var item in NetworkManager.activePlayers)
        {
            cache = cache + item.Value + ",";
        }

        // The player object must carry a NetworkIdentity, whose connection is the only client
        // receiving the list.
        TargetGetActivePlayers(player.GetComponent<NetworkIdentity>().connectionToClient, cache);
    }

    [TargetRpc]
    public void TargetGetActivePlayers(NetworkConnection target, string data)
    {
        var activeNames = new List<string>(data.Split(','));

        foreach (Transform item in FleetMemberParent.transform)
        {
            // Only the part of the object name before ':' is compared, so "Ann:3" matches Ann.
            // Members missing from the list are never switched off.
            if (activeNames.Contains(item.name.Split(':')[0]))
            {
                item.Find("Online").gameObject.SetActive(true);
            }
        }
    }
}
