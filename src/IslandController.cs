/*
 * On the server only, loads fleet ids and island data over the client socket and starts every
 * IslandMap in the scene. It first waits for the socket to open, asks for fleet ids and stores
 * each tag and id in FleetController.FleetIDDictionary. Only that callback starts the island
 * request, so the dictionary is filled before any map gets its id. The island callback stores the
 * list in Data, calls Starter and then GetId on each map, passing -1 for tags with no fleet, and
 * clears Data at the end.
 */
using Mirror;
using NativeWebSocket;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class IslandController : NetworkBehaviour
{
    public CanvasController CanvasController;
    public ServerInfo ServerInfo;
    public List<Island> Data;
    public IslandMap[] IslandMaps;
    public GameObject TowerPrefab;
    public ServerRequestSender ServerRequestSender;
    /// <summary>
    /// Keyed by tower level 1 to 3; levels 2 and 3 both map to 30000.
    /// </summary>
    public Dictionary<int, int> TowerRepairHpLevel = new Dictionary<int, int>
    {
        { 1, 15000 },
        { 2, 30000 },
        { 3, 30000 }
    };

    void Start() {
        if (!isServer) {
            return;
        }

        StartCoroutine(GetFleetIDS());
    }
    private IEnumerator GetFleetIDS() {
        if (!isServer) yield break;
        // Polls once per frame until the socket reports Open, so the request goes out on an open
        // connection.
        while (CanvasController.ClientSocketController.WebSocket.State != WebSocketState.Open) {
            yield return null;
        }
        CanvasController.ClientSocketController.Send("get_fleet_id", "", GetFleetIDSCallback);
    }
    private void GetFleetIDSCallback(string response) {
        
        WebSocketResponse GetFleetIDResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<WebSocketResponse>(response);
        // The payload is turned back into a JSON string with ToString and then parsed as the fleet
        // id list.
        var data = Newtonsoft.Json.JsonConvert.DeserializeObject<FleetIdResponse>(GetFleetIDResponse.data.ToString());

        foreach (var fleetIdData in data.DataListData) {
            // The indexer overwrites existing keys, so a repeated tag keeps its last id instead of
            // throwing.
            CanvasController.FleetController.FleetIDDictionary[fleetIdData.Tag] = fleetIdData.Id;
        }

        StartCoroutine(GetIslands());
    }
    private IEnumerator GetIslands() {
        if (!isServer) yield break;
        while (CanvasController.ClientSocketController.WebSocket.State != WebSocketState.Open) {
            yield return null;
        }
        CanvasController.ClientSocketController.Send("island_data", "", GetIslandsCallback);
    }
    private void GetIslandsCallback(string response) {

        WebSocketResponse IsladsWSMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<WebSocketResponse>(response);
        Data = JsonConvert.DeserializeObject<List<Island>>(IsladsWSMessage.data.ToString());
        // Collects every IslandMap in the scene, in no set order.
        IslandMaps = FindObjectsByType<IslandMap>(FindObjectsSortMode.None);
        foreach (var map in IslandMaps) {
            map.Starter();
            if (CanvasController.FleetController.FleetIDDictionary.ContainsKey(map.Tag)) {
                map.GetId(CanvasController.FleetController.FleetIDDictionary[map.Tag]);
            } else {
                // A map whose tag has no fleet gets -1.
                map.GetId(-1);
            }
        }
        // Data is set only while this callback runs; any later read sees null.
        Data = null;
    }
}
/// <summary>
/// Filled by JSON name matching; the payload needs a DataListData list.
/// </summary>
public class FleetIdResponse
{
    public List<FleetIdData> DataListData;
}
public class FleetIdData
{
    public int Id;
    public string Tag;
}
/// <summary>
/// One island's record, with one level and one HP value for each of twelve towers, filled from the
/// island_data JSON.
/// </summary>
public class Island
{
    public int Id;
    public string Name;
    public string Tag;
    public string Map;
    public int TowerLevel1;
    public int TowerLevel2;
    public int TowerLevel3;
    public int TowerLevel4;
    public int TowerLevel5;
    public int TowerLevel6;
    public int TowerLevel7;
    public int TowerLevel8;
    public int TowerLevel9;
    public int TowerLevel10;
    public int TowerLevel11;
    public int TowerLevel12;
    public int TowerHp1;
    public int TowerHp2;
    public int TowerHp3;
    public int TowerHp4;
    public int TowerHp5;
    public int TowerHp6;
    public int TowerHp7;
    public int TowerHp8;
    public int TowerHp9;
    public int TowerHp10;
    public int TowerHp11;
    public int TowerHp12;
}
