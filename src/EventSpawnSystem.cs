/*
 * Populates map sub-regions with networked NPCs and monsters on the server and relocates them when
 * they respawn. Once the A* graph exists, every prefab is spawned a set number of times in each
 * sub-region of its region. Each copy gets its own coroutine, which samples random points inside
 * that sub-region's bounds until one lands on a walkable node. Each respawn may count toward a
 * per-region admiral trigger and is then handed to RespawnManager, whose callback starts the
 * relocation coroutine here. The server moves the object, and an RPC repeats the move on admin
 * clients.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using Pathfinding;
using UnityEngine;

public class EventSpawnSystem : NetworkBehaviour
{
    public bool Active;
    [Header("Settings")]
    public CanvasController CanvasController;
    public MapPositions mapPositions;
    public int AdmiralSpawnCount;
    public int NpcCount;
    public int MonsterCount;

    [Header("Prefabs")]
    public List<GameObject> NpcPrefabList = new List<GameObject>();
    public List<GameObject> MonsterPrefabList = new List<GameObject>();
    public List<GameObject> AdmiralPrefabList = new List<GameObject>();

    /// <summary>
    /// Keyed by region, the part of a map key before '/', and holds the last admiral spawned there.
    /// A destroyed admiral compares equal to null under Unity's object equality, which RespawnNpc
    /// treats as no admiral alive.
    /// </summary>
    Dictionary<string, GameObject> aliveAdmirals = new Dictionary<string, GameObject>();
    /// <summary>
    /// Per-region count of respawns seen while no admiral is alive; set back to 0 each time the
    /// threshold is reached.
    /// </summary>
    Dictionary<string, int> _admiralCounters = new Dictionary<string, int>();

    /// <summary>
    /// Number of sub-regions per region key. SpawnGroup builds the keys "region/1" through
    /// "region/N" from it, and regions not listed get one sub-region.
    /// </summary>
    static readonly Dictionary<string, int> SubRegionConfig = new Dictionary<string, int>
    {
        { "1", 4 },
        { "2", 2 },
        { "3", 2 },
        { "4", 2 },
        { "5", 3 },
        { "6", 3 },
        { "7", 2 },
        { "8", 2 },
    };

    public override void OnStartServer()
    {
        if (Active)
        {
            StartCoroutine(InitializeSpawning());
        }
    }

    IEnumerator InitializeSpawning()
    {
        // GetNearest in the spawn coroutines needs the pathfinding graph, so nothing spawns until
        // AstarPath.active is set.
        yield return new WaitUntil(() => AstarPath.active != null);
        SpawnGroup(NpcPrefabList, NpcCount, true);
        SpawnGroup(MonsterPrefabList, MonsterCount, false);
    }

    void SpawnGroup(List<GameObject> prefabs, int countPerSubRegion, bool isNpc)
    {
        foreach (GameObject prefab in prefabs)
        {
            // The prefab's NpcMap only supplies the region; each spawned copy gets its own
            // sub-region key instead.
            string region = prefab.GetComponent<NpcData>().NpcMap.Split('/')[0];
            int subRegionCount = SubRegionConfig.GetValueOrDefault(region, 1);
            for (int sub = 1; sub <= subRegionCount; sub++)
            {
                string mapKey = string.Format("{0}/{1}", region, sub);
                var (min, max) = CalculateBounds(mapKey);
                // For a prefab in region "5" with countPerSubRegion 2, this starts 3 × 2 = 6
                // coroutines, for the keys "5/1", "5/2" and "5/3".
                for (int i = 0; i < countPerSubRegion; i++)
                {
                    StartCoroutine(SpawnRoutine(prefab, mapKey, min, max, isNpc));
                }
            }
        }
    }

    IEnumerator SpawnRoutine(GameObject prefab, string mapKey, Vector3 min, Vector3 max, bool isNpc)
    {
        Vector3 finalPos = Vector3.zero;
        bool found = false;
        // Only one candidate is tried per frame, so a small walkable area spreads the search over
        // several frames.
        while (!found)
        {
            Vector3 candidate = new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), 0f);
            GraphNode node = AstarPath.active.GetNearest(candidate).node;
            if (node != null && node.Walkable)
            {
                // The object snaps to the node's position rather than the random candidate, so it
                // starts exactly on the graph.
                finalPos = (Vector3)node.position;
                found = true;
            }
            yield return null;
        }

        GameObject npc = Instantiate(prefab, finalPos, Quaternion.identity);
        // Replaces the map value copied from the prefab with the full sub-region key, so each copy
        // carries its own sub-region.
        npc.GetComponent<NpcData>().NpcMap = mapKey;
        NetworkServer.Spawn(npc);
    }

    [Server]
    public void RespawnNpc(GameObject npcGo, string map, bool canTriggerAdmiral)
    {
        // Counting happens only while no admiral lives in the region. With AdmiralSpawnCount 3,
        // the third such respawn resets the counter to 0 and spawns an admiral where the dying
        // object stands. A setting of 0 or less triggers on every such respawn.
        if (canTriggerAdmiral)
        {
            string region = map.Split('/')[0];
            bool admiralAlive = aliveAdmirals.ContainsKey(region) && aliveAdmirals[region] != null;
            if (!admiralAlive)
            {
                _admiralCounters[region] = _admiralCounters.GetValueOrDefault(region, 0) + 1;
                if (_admiralCounters[region] >= AdmiralSpawnCount)
                {
                    _admiralCounters[region] = 0;
                    SpawnAdmiral(map, npcGo.transform.position);
                }
            }
        }

        // Relocation is deferred: RespawnManager receives a callback that, when invoked, starts
        // RespawnRoutine on this component.
        RespawnRequest request = new RespawnRequest
        {
            NpcGo = npcGo,
            Map = map,
            OnProcess = (go, m) => StartCoroutine(RespawnRoutine(go, m))
        };
        RespawnManager.Instance.Enqueue(request);
    }

    IEnumerator RespawnRoutine(GameObject npcGo, string map)
    {
        var (min, max) = CalculateBounds(map);
        Vector3 oldPos = npcGo.transform.position;
        Vector3 nextPos = Vector3.zero;
        bool isValid = false;
        while (!isValid)
        {
            Vector3 candidate = new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), 0f);
            GraphNode node = AstarPath.active.GetNearest(candidate).node;
            if (node != null && node.Walkable)
            {
                nextPos = (Vector3)node.position;
                // Walkable points within 0.35 units of the old spot on the x/y plane are rejected,
                // so a respawn always lands somewhere other than where the object died.
                if (Vector2.Distance((Vector2)oldPos, (Vector2)nextPos) > 0.35f)
                {
                    isValid = true;
                }
            }
            yield return null;
        }

        TeleportNpc(npcGo, nextPos);
        // The server moves the object first, and the RPC then repeats the move on clients.
        RpcSyncPosition(npcGo, nextPos);
    }

    void TeleportNpc(GameObject go, Vector3 pos)
    {
        // When AILerp is present, the move goes through its Teleport with the path cleared;
        // otherwise the transform is set directly.
        if (go.TryGetComponent(out AILerp aiLerp))
        {
            aiLerp.Teleport(pos, true);
            return;
        }
        go.transform.position = pos;
    }

    (Vector3, Vector3) CalculateBounds(string mapKey)
    {
        // The bounds are the sub-region centre offset by the shared Left/Top and Right/Bottom
        // margins. The first tuple item is the lower end passed to Random.Range, and the second is
        // the upper end.
        Vector3 center = mapPositions.mapPositions[mapKey];
        return (center + new Vector3(mapPositions.Left, mapPositions.Top, 0f),
                center + new Vector3(mapPositions.Right, mapPositions.Bottom, 0f));
    }

    [Server]
    void SpawnAdmiral(string map, Vector3 pos)
    {
        // The region number doubles as the list index, so region "2" uses AdmiralPrefabList[2].
        // Regions past the end of the list get no admiral, but their counter has already been
        // reset.
        int index = int.Parse(map.Split('/')[0]);
        if (index >= AdmiralPrefabList.Count) return;

        GameObject admiral = Instantiate(AdmiralPrefabList[index], pos, Quaternion.identity);
        admiral.GetComponent<NpcData>().NpcMap = map;
        NetworkServer.Spawn(admiral);
        RpcAnnounceAdmiral(admiral.GetComponent<NpcData>().NpcName, map);
        // Recording the admiral stops RespawnNpc from counting for this region until the admiral
        // is destroyed.
        aliveAdmirals[map.Split('/')[0]] = admiral;
    }

    [ClientRpc]
    void RpcSyncPosition(GameObject go, Vector3 pos)
    {
        // The object may already be gone on this client by the time the RPC arrives.
        if (go == null) return;

        if (CanvasController == null)
        {
            // Filled lazily by a scene lookup when the field is unset.
            CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
        }

        // Only clients whose DatabaseController reports Admin apply the teleport; other clients do
        // nothing in this RPC.
        if (CanvasController.DatabaseController.Admin)
        {
            TeleportNpc(go, pos);
        }
    }

    [ClientRpc]
    void RpcAnnounceAdmiral(string admName, string map)
    {
        // Clients without a local player object skip the announcement.
        if (NetworkClient.localPlayer == null) return;

        // The localized AdmiralAppeared text receives the admiral's name and the full map key as
        // format arguments.
        CanvasController.KillInfoTextWriter(CanvasController.Localize("AdmiralAppeared", new object[] { admName, map }));
    }
}
