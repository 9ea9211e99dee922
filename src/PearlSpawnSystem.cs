/*
 * Scatters pearl prefabs over walkable A* graph nodes in every sub-region of regions 1 to 8 when
 * the server starts. Each pearl spawn samples random points in its sub-region's bounds until one
 * snaps to a walkable node. A collected pearl is moved to a new walkable spot more than 0.35 units
 * away, and its collected flag is cleared. Clients are told the new position through the pearl's
 * RpcTeleport.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using Pathfinding;
using UnityEngine;

public class PearlSpawnSystem : NetworkBehaviour
{
    [Header("Settings")]
    public CanvasController CanvasController;
    public MapPositions mapPositions;
    public int PearlCount1;
    public int PearlCount2;
    
    
    [Header("Prefabs")] 
    public List<GameObject> Pearl1PrefabList = new();
    public List<GameObject> Pearl2PrefabList = new();
    private static readonly Dictionary<string, int> SubRegionConfig = new()
    {
        //hangi haritanın(1), kaç alt bölümünün olduğunu gösterir(4)
        { "1", 4 },
        { "2", 2 },
        { "3", 2 },
        { "4", 2 },
        { "5", 3 },
        { "6", 3 },
        { "7", 2 },
        { "8", 2 }
    };

    public List<string> PearlPrizeList1 = new()
    {
        "Gold", "Tp", "Pearl", "Hollowball", "Eliteball", "Woodharpoon", "Eliteharpoon"
    };

    public List<int> PearlPrizeList2 = new()
    {
        300, 20, 15, 500, 200, 20, 10
    };
    #region SpawnMethods

    public override void OnStartServer()
    {
        StartCoroutine(InitializeSpawning());
    }

    private IEnumerator InitializeSpawning()
    {
        // Spawning queries the A* graph, so it waits until a graph instance exists.
        yield return new WaitUntil(() => AstarPath.active != null);

        SpawnGroup(Pearl1PrefabList, PearlCount1, true);
        SpawnGroup(Pearl2PrefabList, PearlCount2, true);
    }

    private void SpawnGroup(List<GameObject> prefabs, int countPerSubRegion, bool isNpc)
    {
        foreach (var prefab in prefabs)
        {
            // Every region 1 to 8 is covered, using 4+2+2+2+3+3+2+2 = 20 sub-regions. So with
            // PearlCount1 = 3 and two prefabs in Pearl1PrefabList, 2 × 20 × 3 = 120 spawn
            // coroutines start.
            for (int prefix=1; prefix<9; prefix++)
            {
                int subRegionLimit = SubRegionConfig.GetValueOrDefault(prefix.ToString(), 1);

                for (int subIdx = 1; subIdx <= subRegionLimit; subIdx++)
                {
                    string mapKey = string.Format("{0}/{1}", prefix, subIdx);
                    (Vector3 min, Vector3 max) = CalculateBounds(mapKey);

                    for (int i = 0; i < countPerSubRegion; i++)
                    {
                        StartCoroutine(SpawnRoutine(prefab, mapKey, min, max, isNpc));
                    }
                }
            }
        }
    }

    private IEnumerator SpawnRoutine(GameObject prefab, string mapKey, Vector3 min, Vector3 max, bool isNpc)
    {
        Vector3 finalPos = Vector3.zero;
        bool found = false;

        // Each candidate is snapped to the nearest graph node. If it lands on no node or an
        // unwalkable one, it is retried on the next frame until a walkable one is found.
        while (!found)
        {
            Vector3 candidate = new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), 0);
            var node = AstarPath.active.GetNearest(candidate).node;

            if (node != null && node.Walkable)
            {
                finalPos = (Vector3)node.position;
                found = true;
            }

            yield return null;
        }
        GameObject go = Instantiate(prefab, finalPos, Quaternion.identity);
        go.GetComponent<PearlController>().Map = mapKey;
        NetworkServer.Spawn(go);
    }

    #endregion

    #region RespawnMethods

    /// <summary>
    /// Toplanan inciyi yeni bir konuma taşır.
    /// </summary>
    [Server]
    public void RespawnNpc(GameObject npcGo, string map, bool canTriggerAdmiral)
    {
        // The relocation starts at once here rather than going through RespawnManager's per-frame
        // queue.
        StartCoroutine(RespawnRoutine(npcGo, map));
    }

    /// <summary>
    /// NPC'yi yeniden doğurur. Pozisyon olarak eskisine yakın olmasın diye kontrol ekledim.
    /// </summary>
    private IEnumerator RespawnRoutine(GameObject npcGo, string map)
    {
        (Vector3 min, Vector3 max) = CalculateBounds(map);

        Vector3 oldPos = npcGo.transform.position;
        Vector3 nextPos = Vector3.zero;
        bool isValid = false;
        while (!isValid)
        {
            Vector3 candidate = new(Random.Range(min.x, max.x), Random.Range(min.y, max.y), 0);
            GraphNode node = AstarPath.active.GetNearest(candidate).node;
            if (node != null && node.Walkable)
            {
                nextPos = (Vector3)node.position;
                // The distance rule keeps a collected pearl from reappearing where it was picked
                // up. Unlike the NPC version, each retry waits one frame.
                if (Vector2.Distance(oldPos, nextPos) > 0.35f) // ÖNEMLİ!
                    isValid = true;
            }

            yield return null;
        }

        TeleportNpc(npcGo, nextPos);
    }

    private void TeleportNpc(GameObject go, Vector3 pos)
    {
        // The pearl may already be destroyed while the search ran over several frames.
        if (go == null) return;
        
        go.transform.position = pos;
        
        var pearl = go.GetComponent<PearlController>();
        if (pearl != null)
        {
            // The pearl is marked not collected only after it has moved, and clients receive the
            // new position through RpcTeleport.
            pearl.collected = false;
            pearl.RpcTeleport(pos);
        }
    }

    private (Vector3 min, Vector3 max) CalculateBounds(string mapKey)
    {
        // The indexer throws if mapKey is not in mapPositions. min uses the Left and Top offsets,
        // and max uses Right and Bottom.
        Vector3 center = mapPositions.mapPositions[mapKey];
        return (center + new Vector3(mapPositions.Left, mapPositions.Top, 0),
            center + new Vector3(mapPositions.Right, mapPositions.Bottom, 0));
    }

    #endregion
}
