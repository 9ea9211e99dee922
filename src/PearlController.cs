/*
 * A networked pickup that players collect through a server command. CmdCollect rejects the request
 * if the pearl is already collected, if the player is more than 0.01 units away, is dead or is on
 * another map. Otherwise it sets the synced collected flag, hides the visuals on clients, sends
 * the collector a random prize index and hands the object to the spawn system to respawn.
 * RpcTeleport moves it, clears the flag and shows it again.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class PearlController : NetworkBehaviour
{
    CanvasController CanvasController;


    public string Map;
    /// <summary>
    /// The hook runs when the server changes collected, hiding the visuals when it becomes true and
    /// showing them when it becomes false.
    /// </summary>
    [SyncVar(hook = nameof(CollectedHook))]
    public bool collected;

    void CollectedHook(bool oldVal, bool newVal)
    {
        SetVisualsActive(!newVal);
    }

    void SetVisualsActive(bool active)
    {

        // Passing true also finds components on inactive children, so they are toggled too.
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer sr in renderers)
        {
            sr.enabled = active;
        }

        Collider2D[] colliders = GetComponentsInChildren<Collider2D>(true);
        foreach (Collider2D col in colliders)
        {
            col.enabled = active;
        }
    }

    void Start()
    {

        GameObject Canvas = GameObject.Find("CanvasController");
        if (Canvas != null)
        {
            CanvasController = Canvas.GetComponent<CanvasController>();
        }
    }


    void Respawn()
    {
        if (CanvasController == null)
        {
            GameObject Canvas = GameObject.Find("CanvasController");
            if (Canvas != null)
            {
                CanvasController = Canvas.GetComponent<CanvasController>();
            }
        }

        if (CanvasController != null && CanvasController.PearlSpawnSystem != null)
        {
            CanvasController.PearlSpawnSystem.RespawnNpc(gameObject, Map, true);
        }
    }

    [Server]
    void GivePrize(GameObject go)
    {
        if (CanvasController == null)
        {
            GameObject Canvas = GameObject.Find("CanvasController");
            if (Canvas != null)
            {
                CanvasController = Canvas.GetComponent<CanvasController>();
            }
        }


        NetworkIdentity conn = go != null ? go.GetComponent<NetworkIdentity>() : null;

        if (conn != null && conn.connectionToClient != null && CanvasController != null && CanvasController.PearlSpawnSystem != null)
        {
            // The int overload of Random.Range excludes the upper bound, so with four prizes rand
            // is 0 to 3; the client uses the same index in both prize lists.
            int rand = Random.Range(0, CanvasController.PearlSpawnSystem.PearlPrizeList1.Count);
            GivePrizeRPC(conn.connectionToClient, rand);
        }

    }

    [TargetRpc]
    void GivePrizeRPC(NetworkConnectionToClient conn, int number)
    {
        if (CanvasController == null)
        {
            GameObject Canvas = GameObject.Find("CanvasController");
            if (Canvas != null)
            {
                CanvasController = Canvas.GetComponent<CanvasController>();
            }
        }



        if (CanvasController == null || CanvasController.PearlSpawnSystem == null)
            return;

        string field = CanvasController.PearlSpawnSystem.PearlPrizeList1[number];
        int value = CanvasController.PearlSpawnSystem.PearlPrizeList2[number];
        // This gives a bonus from -2 to 9, so a base value of 5 becomes 3 to 14.
        int multiplyer = UnityEngine.Random.Range(-2, 10);
        value += multiplyer;

        // The field and value lists are matched by position.
        CanvasController.DatabaseController.SwitchCaseUpdate(new List<string>() { field }, new List<int>() { value }, true);

    }

    [ClientRpc]
    public void RpcOnCollected()
    {
        collected = true;

        SetVisualsActive(false);
    }

    [ClientRpc]
    public void RpcTeleport(Vector3 newPos)
    {
        transform.position = newPos;


        collected = false;

        SetVisualsActive(true);
    }

    [Command(requiresAuthority = false)]
    public void CmdCollect(GameObject playerGO)
    {
        if (!isServer) return; // Double check server


        // Blocks a second collection until the flag is cleared again.
        if (collected) { return; }

        if (playerGO == null) return;

        float distance = Vector2.Distance(playerGO.transform.position, transform.position);
        // The player must stand almost exactly on the pearl.
        if (distance > 0.01f)
        {

            return;
        }


        if (playerGO.TryGetComponent(out Player player))
        {

            if (player.Hp <= 0) return;

            // If the pearl's Map is empty, the map check is skipped.
            if (!string.IsNullOrEmpty(Map) && player.Map != Map) return;


            
            // The flag is set before the RPCs, so a repeated command is stopped by the check
            // above.
            collected = true;



            RpcOnCollected();


            GivePrize(player.gameObject);

            Respawn();
        }
    }



}
