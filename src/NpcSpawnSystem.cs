/*
 * Places NPCs and monsters on walkable A* graph nodes inside each map sub-region when the server
 * starts, and later relocates killed ones. Killed NPCs are queued through RespawnManager, which
 * calls back into RespawnRoutine. That routine picks a new walkable node more than 0.35 units from
 * the old spot and teleports the NPC on the server and on admin clients. Kills can also advance a
 * per-region counter that spawns an admiral and announces it to nearby regions.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using Pathfinding;
using UnityEngine;

public class NpcSpawnSystem : NetworkBehaviour
{
    [Header("Settings")] public CanvasController CanvasController;
    public MapPositions mapPositions;
    public int AdmiralSpawnCount;
    public int NpcCount;
    public int MonsterCount;


    [Header("Prefabs")] public List<GameObject> NpcPrefabList = new();
    public List<GameObject> MonsterPrefabList = new();
    public List<GameObject> AdmiralPrefabList = new();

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

    #region SpawnMethods

    public override void OnStartServer()
    {
        StartCoroutine(InitializeSpawning());
    }

    private IEnumerator InitializeSpawning()
    {
        // Spawning queries the A* graph, so it waits until a graph instance exists.
        yield return new WaitUntil(() => AstarPath.active != null);

        SpawnGroup(NpcPrefabList, NpcCount, true);
        SpawnGroup(MonsterPrefabList, MonsterCount, false);
    }

    private void SpawnGroup(List<GameObject> prefabs, int countPerSubRegion, bool isNpc)
    {
        foreach (var prefab in prefabs)
        {
            var npcInfo = prefab.GetComponent<NpcData>();

            string regionPrefix = npcInfo.NpcMap.Split('/')[0];
            // The region is the text before the first slash of the prefab's NpcMap, and regions
            // not in the table get one sub-region. For example, "5/2" gives prefix "5" and a limit
            // of 3, so keys "5/1", "5/2" and "5/3" each get countPerSubRegion spawns.
            int subRegionLimit = SubRegionConfig.GetValueOrDefault(regionPrefix, 1);

            for (int subIdx = 1; subIdx <= subRegionLimit; subIdx++)
            {
                string mapKey = string.Format("{0}/{1}", regionPrefix, subIdx);
                (Vector3 min, Vector3 max) = CalculateBounds(mapKey);

                for (int i = 0; i < countPerSubRegion; i++)
                {
                    StartCoroutine(SpawnRoutine(prefab, mapKey, min, max, isNpc));
                }
            }
        }
    }

    private IEnumerator SpawnRoutine(GameObject prefab, string mapKey, Vector3 min, Vector3 max, bool isNpc)
    {
        Vector3 finalPos = Vector3.zero;
        bool found = false;

        while (!found)
        {
            // Picks a random point in the bounds and snaps it to the nearest graph node. Points
            // that land on no node or an unwalkable one are retried on the next frame, so the loop
            // ends only once a walkable node is found.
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
        go.GetComponent<NpcData>().NpcMap = mapKey;
        NetworkServer.Spawn(go);
    }

    #endregion

    #region RespawnMethods

    /// <summary>
    /// Öldürülen NPC'yi sıraya ekler.
    /// </summary>
    [Server]
    public void RespawnNpc(GameObject npcGo, string map, bool canTriggerAdmiral)
    {
        if (canTriggerAdmiral)
        {
            string regionKey = map.Split("/")[0];
            // The counter only advances while the region has no admiral. A destroyed admiral
            // compares equal to null, so counting resumes after it dies.
            if (!aliveAdmirals.ContainsKey(regionKey) || aliveAdmirals[regionKey] == null)
            {
                _admiralCounters[regionKey] = _admiralCounters.GetValueOrDefault(regionKey, 0) + 1;

                // With AdmiralSpawnCount 5, the fifth qualifying kill in a region resets its
                // counter to 0 and spawns the admiral where the killed NPC stood.
                if (_admiralCounters[regionKey] >= AdmiralSpawnCount)
                {
                    _admiralCounters[regionKey] = 0;
                    SpawnAdmiral(map, npcGo.transform.position);
                }
            }
        }

        // The relocation is not run here. RespawnManager invokes OnProcess on a later frame, which
        // starts RespawnRoutine on this component.
        var request = new RespawnRequest
        {
            NpcGo = npcGo,
            Map = map,
            OnProcess = (go, m) => StartCoroutine(RespawnRoutine(go, m))
        };

        RespawnManager.Instance.Enqueue(request);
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
                // The 2D distance rule keeps the NPC from reappearing almost where it died. Each
                // try waits 0.01 s.
                if (Vector2.Distance(oldPos, nextPos) > 0.35f) // ÖNEMLİ!
                    isValid = true;
            }

            yield return new WaitForSeconds(0.01f);
        }

        TeleportNpc(npcGo, nextPos);
        RpcSyncPosition(npcGo, nextPos);
    }

    private void TeleportNpc(GameObject go, Vector3 pos)
    {
        // AILerp.Teleport is used when present so the path follower moves along with the
        // transform.
        if (go.TryGetComponent<AILerp>(out var ai))
            ai.Teleport(pos);
        else
            go.transform.position = pos;
    }

    private (Vector3 min, Vector3 max) CalculateBounds(string mapKey)
    {
        // The indexer throws if mapKey is not a key of mapPositions. min is offset by Left and Top
        // and max by Right and Bottom, and these bound Random.Range.
        Vector3 center = mapPositions.mapPositions[mapKey];
        return (center + new Vector3(mapPositions.Left, mapPositions.Top, 0),
            center + new Vector3(mapPositions.Right, mapPositions.Bottom, 0));
    }

    #endregion

    #region Admiral

    private Dictionary<string, GameObject> aliveAdmirals = new();
    private Dictionary<string, int> _admiralCounters = new(); // Bölge bazlı sayaç

    [Server]
    private void SpawnAdmiral(string map, Vector3 pos)
    {
        var numberStr = map.ToString().Split("/")[0];
        // int.Parse throws on a non-numeric prefix. The region number is used directly as the
        // prefab index, so region 3 spawns AdmiralPrefabList[3], and regions past the list's end
        // spawn nothing.
        int number = int.Parse(numberStr);
        if (number >= AdmiralPrefabList.Count) return;

        GameObject admiral = Instantiate(AdmiralPrefabList[number], pos, Quaternion.identity);
        var info = admiral.GetComponent<NpcData>();
        info.NpcMap = map;
        NetworkServer.Spawn(admiral);

        RpcAnnounceAdmiral(info.NpcName, map);
        aliveAdmirals[map.Split("/")[0]] = admiral;
    }

    #endregion

    #region Rpcs

    [ClientRpc]
    void RpcSyncPosition(GameObject go, Vector3 pos)
    {
        if (go != null)
        {
            // The CanvasController is found by object name on first use. Only clients whose
            // DatabaseController is marked Admin apply the teleport.
            if (CanvasController == null)
            {
                CanvasController = GameObject
                    .Find("CanvasController").GetComponent<CanvasController>();

                if (CanvasController.DatabaseController.Admin)
                    TeleportNpc(go, pos);
            }
            else if (CanvasController.DatabaseController.Admin)
                TeleportNpc(go, pos);
        }
    }

    [ClientRpc]
    void RpcAnnounceAdmiral(string admName, string map)
    {
        // 1. Oyuncunun yerel karakterini bul (Client tarafındayız burası)
        var localPlayer = NetworkClient.localPlayer;
        if (localPlayer == null) return;

        // 2. Oyuncunun bulunduğu haritayı al
        string myMap = localPlayer.GetComponent<AttackSystem>().CanvasController.DatabaseController.Map.ToString();

        // 3. Bölge kontrolü
        if (!string.IsNullOrEmpty(myMap) && !string.IsNullOrEmpty(map))
        {
            // Regions are compared by the first character of each map string. A player in "6/1"
            // sees an admiral in "4/2" because the difference is 2, but not one in "3/1".
            if (int.TryParse(myMap[0].ToString(), out int myRegion))
            {
                if (int.TryParse(map[0].ToString(), out int admRegion))
                {
                    if (Mathf.Abs(myRegion - admRegion) <= 2)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("AdmiralAppeared",
                            admName, map));
                    }
                }
            }
        }
    }

    #endregion
}
