/*
 * Runs one island on a networked map: the server spawns its twelve towers from the island's stored
 * record, keeps that record in step with tower levels and hit points, and reports changes to a
 * backend over a socket. Towers report hit-point changes through UpdateJson, and a five-second
 * timer sends the batch. Clients ask for tower upgrades through the Upgrade command; a coroutine
 * finishes each upgrade a minute per unit of time later. When all twelve towers reach zero hit
 * points, IslandCaptureControl resets them and hands the island to the attacking fleet. Client
 * RPCs show upgrade, capture and attack messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

public class IslandMap : NetworkBehaviour
{
    public CanvasController CanvasController;
    public IslandController IslandController;
    public ServerRequestSender ServerRequestSender;
    public ServerInfo ServerInfo;
    public MinimapFleetSetter MinimapFleetSetter;
    /// <summary>
    /// Index 0 holds this island's own object and indexes 1 to 12 hold the towers, so a tower's
    /// index equals its number; the capture reset depends on that.
    /// </summary>
    private List<GameObject> Towers = new List<GameObject>();
    /// <summary>
    /// Name of the fleet holding the island; assign it through NetworkTag so the hook also runs on
    /// the server.
    /// </summary>
    [SyncVar(hook = "TagHook")] public string Tag;
    private List<TowerController> TowerControllers = new List<TowerController>();
    /// <summary>
    /// Hit-point updates waiting to be sent, each followed by a comma.
    /// </summary>
    private string Json = "";
    public TowerSpawnPositions TowerSpawnPositions;
    public int FleetId;
    public string Map;
    /// <summary>
    /// The island's record, found by Map in Starter; reflection and the capture reset write into it
    /// directly.
    /// </summary>
    private Island MapData;
    /// <summary>
    /// Set a day back so the first damage check passes the three-minute throttle.
    /// </summary>
    public DateTime LastDamageTime = DateTime.UtcNow - TimeSpan.FromDays(1);

    private void Start()
    {
        if (isServer)
        {
            // Only the server sends hit points, first after five seconds and then every five.
            InvokeRepeating(nameof(UpdateHpToDb), 5f, 5f);
        }

        // Scheduled on every instance, but RepairAllTowers returns at once when not on the server.
        InvokeRepeating(nameof(RepairAllTowers), 30f, 30f);
    }

    public void GetId(int id)
    {
        FleetId = id;
    }

    [Server]
    public void Starter()
    {
        // Starter must run after Map is set, since the record is chosen by that name.
        MapData = IslandController.Data.FirstOrDefault(x => x.Map == Map);

        NetworkTag = MapData.Tag;

        Towers.Add(gameObject);
        // Each tower takes its level and hit points from the numbered record fields; Positions
        // index 0 is not used, so positions 1 to 12 match the tower numbers.
        Towers.Add(SpawnTower(MapData.TowerLevel1, 1, MapData.TowerHp1,
            TowerSpawnPositions.Positions[1]));
        Towers.Add(SpawnTower(MapData.TowerLevel2, 2, MapData.TowerHp2,
            TowerSpawnPositions.Positions[2]));
        Towers.Add(SpawnTower(MapData.TowerLevel3, 3, MapData.TowerHp3,
            TowerSpawnPositions.Positions[3]));
        Towers.Add(SpawnTower(MapData.TowerLevel4, 4, MapData.TowerHp4,
            TowerSpawnPositions.Positions[4]));
        Towers.Add(SpawnTower(MapData.TowerLevel5, 5, MapData.TowerHp5,
            TowerSpawnPositions.Positions[5]));
        Towers.Add(SpawnTower(MapData.TowerLevel6, 6, MapData.TowerHp6,
            TowerSpawnPositions.Positions[6]));
        Towers.Add(SpawnTower(MapData.TowerLevel7, 7, MapData.TowerHp7,
            TowerSpawnPositions.Positions[7]));
        Towers.Add(SpawnTower(MapData.TowerLevel8, 8, MapData.TowerHp8,
            TowerSpawnPositions.Positions[8]));
        Towers.Add(SpawnTower(MapData.TowerLevel9, 9, MapData.TowerHp9,
            TowerSpawnPositions.Positions[9]));
        Towers.Add(SpawnTower(MapData.TowerLevel10, 10, MapData.TowerHp10,
            TowerSpawnPositions.Positions[10]));
        Towers.Add(SpawnTower(MapData.TowerLevel11, 11, MapData.TowerHp11,
            TowerSpawnPositions.Positions[11]));
        Towers.Add(SpawnTower(MapData.TowerLevel12, 12, MapData.TowerHp12,
            TowerSpawnPositions.Positions[12]));

        // Only objects tagged Tower add a controller, so TowerControllers holds the spawned towers
        // for repair.
        foreach (var i in Towers)
        {
            if (i.CompareTag("Tower"))
            {
                TowerControllers.Add(i.GetComponent<TowerController>());
            }
        }
    }

    void RepairAllTowers()
    {
        if (!isServer) { return; }

        foreach (var i in TowerControllers)
        {
            i.RepairTower();
        }
    }

    /// <summary>
    /// Called by the SyncVar on clients and by NetworkTag on the server; it renames this island's
    /// towers and refreshes the minimap.
    /// </summary>
    public void TagHook(string oldValue, string newValue)
    {
        // The island match keeps towers of other islands, which share the Tower tag, from being
        // renamed.
        foreach (var i in GameObject.FindGameObjectsWithTag("Tower")
                     .Where(x => x.GetComponent<TowerController>().NetworkIslandMap == this).ToArray())
        {
            if (i == null) continue;
            i.GetComponent<TowerController>().SetTowerNameLocal();
        }

        MinimapFleetSetter.Setter();
    }

    [Server]
    public GameObject SpawnTower(int level, int number, int hp, Vector3 position)
    {
        // Links, number, level and hit points are set before NetworkServer.Spawn, so clients get
        // them in the first spawn message.
        var tower = Instantiate(IslandController.TowerPrefab);
        // The object name is the tower number as text; later lookups find towers by this name
        // together with the island link.
        tower.name = number.ToString();
        var towerController = tower.GetComponent<TowerController>();
        towerController.NetworkIslandMap = this;
        towerController.IslandController = IslandController;
        towerController.NetworkNumber = number.ToString();
        towerController.NetworkLevel = level;
        towerController.NetworkHp = hp;

        tower.transform.position = position;

        NetworkServer.Spawn(tower);

        return tower;
    }

    [Server]
    public void UpdateJson(string updateJson)
    {
        // Fragments build up until the next send; for example "a" then "b" gives "a,b,".
        Json = Json + updateJson + ",";
    }

    public void UpdateMapData(string key, string value)
    {
        // The key must name a public field of Island whose type matches the value, or SetValue
        // cannot assign it.
        typeof(Island).GetField(key).SetValue(MapData, value);
    }

    public void UpdateMapData(string key, int value)
    {
        typeof(Island).GetField(key).SetValue(MapData, value);
    }

    [Server]
    public void UpdateHpToDb()
    {
        // Skips the socket call when nothing changed since the last send.
        if (Json == "") return;

        CanvasController.ClientSocketController.Send("update_tower_hp",
            JsonConvert.SerializeObject(new ServerJson<int, string>(MapData.Id, Json)));

        // Cleared after sending, so each fragment goes out at most once.
        Json = "";
    }

    [Server]
    public void UpdateMapDataLevel(string fieldName, int newValue, int towerNumber)
    {
        // An unknown field name only skips the record update; the tower level and the socket
        // message still change.
        var field = typeof(Island).GetField(fieldName);
        if (field != null)
        {
            field.SetValue(MapData, newValue);
        }

        GameObject.FindGameObjectsWithTag("Tower")
            .FirstOrDefault(x => x.name == towerNumber.ToString() && x.GetComponent<TowerController>().NetworkIslandMap == this)
            .GetComponent<TowerController>().NetworkLevel = newValue;

        CanvasController.ClientSocketController.Send("update_tower_level",
            JsonConvert.SerializeObject(new ServerJson<int, int, int>(MapData.Id, towerNumber, newValue)));
    }

    [Command(requiresAuthority = false)]
    public void Upgrade(GameObject player, int upgradeLevel, string towerNumber, NetworkConnectionToClient sender = null)
    {
        // These reads index TowerFeatures by the requested level before it is checked, so the
        // level must be a valid index.
        var upgradeTime = CanvasController.FleetController.TowerFeatures[upgradeLevel].Time;
        var upgradeCostGold = CanvasController.FleetController.TowerFeatures[upgradeLevel].UpgradeCostGold;
        var upgradeCostPearl = CanvasController.FleetController.TowerFeatures[upgradeLevel].UpgradeCostPearl;

        var towerToUpgrade = GameObject.FindGameObjectsWithTag("Tower")
            .FirstOrDefault(x => x.name == towerNumber && x.GetComponent<TowerController>().NetworkIslandMap == this)
            ?.GetComponent<TowerController>();

        // Only a player of the island's fleet upgrades, from his own client, a tower to a higher level while no upgrade runs.
        string upgraderFleet = player.GetComponent<Player>().Fleet;
        // Sender is null for a call made on the server itself, which skips the connection check;
        // the fleet is checked by mapping the player's fleet name to an id and comparing it with
        // FleetId.
        if ((sender != null && player.GetComponent<NetworkIdentity>().connectionToClient != sender)
            || upgraderFleet == null || !CanvasController.FleetController.FleetIDDictionary.TryGetValue(upgraderFleet, out int upgraderFleetId) || upgraderFleetId != FleetId
            || towerToUpgrade == null || upgradeLevel <= towerToUpgrade.Level || !towerToUpgrade.ControlCanUpgrade())
        {
            // The reply goes to the player's own connection, not to every client.
            UpgradeResultRPC(player.GetComponent<NetworkIdentity>().connectionToClient, false);
            return;
        }

        UpgradeResultRPC(player.GetComponent<NetworkIdentity>().connectionToClient, true);

        towerToUpgrade.NetworkUpgradeLevel = upgradeLevel;
        // The end time is sent as text in day-month-year form, using UTC.
        towerToUpgrade.NetworkUpgradeEndTime = DateTime.UtcNow.AddMinutes(upgradeTime).ToString("dd-MM-yyyy HH:mm:ss");

        StartCoroutine(IUpgrade(upgradeTime, upgradeLevel, towerNumber, FleetId,
            towerToUpgrade.Level));
    }

    [TargetRpc]
    public void UpgradeResultRPC(NetworkConnectionToClient conn, bool result)
    {
        CanvasController.FleetUpgradePage.UpgradeResult(result);
    }

    /// <summary>
    /// Each unit of time is one wait of 60.1 seconds, and any fraction rounds up; for example time
    /// 2.5 gives three waits, about 180.3 seconds, and time 0 finishes at once.
    /// </summary>
    private IEnumerator IUpgrade(float time, int upgradeLevel, string towerNumber, int oldFleetId,
        int oldLevel)
    {
        var i = 0f;

        var isEnded = true;
        while (i < time)
        {
            i++;

            // A change of FleetId, as after a capture, cancels the upgrade without touching the
            // tower.
            if (oldFleetId != FleetId)
            {
                isEnded = false;
                break;
            }

            yield return new WaitForSeconds(60.1f);
        }

        if (isEnded)
        {
            // The field name is built from the number, so tower "7" updates TowerLevel7.
            UpdateMapDataLevel("TowerLevel" + towerNumber, upgradeLevel, int.Parse(towerNumber));

            UpgradeCompleted(upgradeLevel, towerNumber, FleetId);

            var towerToUpgrade = GameObject.FindGameObjectsWithTag("Tower")
                .FirstOrDefault(x => x.name == towerNumber && x.GetComponent<TowerController>().NetworkIslandMap == this)
                ?.GetComponent<TowerController>();

            towerToUpgrade.NetworkLevel = upgradeLevel;
            towerToUpgrade.NetworkFullHp = CanvasController.FleetController.TowerFeatures[upgradeLevel].Hp;

            towerToUpgrade.NetworkUpgradeLevel = 0;
            if (oldLevel == 0)
            {
                // A tower built up from level 0 starts at a third of its new full hit points; an
                // existing tower keeps its current hit points.
                towerToUpgrade.NetworkHp = CanvasController.FleetController.TowerFeatures[upgradeLevel].Hp / 3;
            }
        }
    }

    [ClientRpc]
    public void UpgradeCompleted(int upgradeLevel, string towerNumber, int fleetid)
    {
        // Only clients whose fleet matches the island's fleet show the message.
        if (CanvasController.FleetController.PlayerFleetData == null) return;
        if (CanvasController.FleetController.PlayerFleetData.Id != fleetid) return;

        CanvasController.KillInfoTextWriter(CanvasController.Localize("TowerUpgraded", Map, towerNumber, upgradeLevel));
    }

    [Server]
    public void IslandCaptureControl(string KillerFleetTag)
    {
        // The island falls only when every one of the twelve towers has no hit points left.
        if (MapData.TowerHp1 <= 0 && MapData.TowerHp2 <= 0 && MapData.TowerHp3 <= 0 && MapData.TowerHp4 <= 0 &&
            MapData.TowerHp5 <= 0 && MapData.TowerHp6 <= 0 && MapData.TowerHp7 <= 0 && MapData.TowerHp8 <= 0 &&
            MapData.TowerHp9 <= 0 && MapData.TowerHp10 <= 0 && MapData.TowerHp11 <= 0 && MapData.TowerHp12 <= 0)
        {
            // Stops running upgrade coroutines so none of them finishes on the new owner's island.
            StopAllCoroutines();

            // Integer division: a full level-1 value of 1000 gives 333.
            var towerHp = CanvasController.FleetController.TowerFeatures[1].Hp / 3;

            // Odd-numbered towers restart at level 1 and even-numbered ones at level 0 with no hit
            // points.
            MapData.TowerLevel1 = 1;
            MapData.TowerLevel2 = 0;
            MapData.TowerLevel3 = 1;
            MapData.TowerLevel4 = 0;
            MapData.TowerLevel5 = 1;
            MapData.TowerLevel6 = 0;
            MapData.TowerLevel7 = 1;
            MapData.TowerLevel8 = 0;
            MapData.TowerLevel9 = 1;
            MapData.TowerLevel10 = 0;
            MapData.TowerLevel11 = 1;
            MapData.TowerLevel12 = 0;
            MapData.TowerHp1 = towerHp;
            MapData.TowerHp2 = 0;
            MapData.TowerHp3 = towerHp;
            MapData.TowerHp4 = 0;
            MapData.TowerHp5 = towerHp;
            MapData.TowerHp6 = 0;
            MapData.TowerHp7 = towerHp;
            MapData.TowerHp8 = 0;
            MapData.TowerHp9 = towerHp;
            MapData.TowerHp10 = 0;
            MapData.TowerHp11 = towerHp;
            MapData.TowerHp12 = 0;

            IslandCaptureAnnouncementRPC(KillerFleetTag);

            // Starts at 1 to skip the island's own object; odd indexes are odd-numbered towers and
            // get the same reset as the record above.
            for (int i = 1; i < Towers.Count; i++)
            {
                if (i % 2 != 0)
                {
                    var towerController = Towers[i].GetComponent<TowerController>();
                    towerController.NetworkLevel = 1;
                    towerController.NetworkHp = CanvasController.FleetController.TowerFeatures[1].Hp / 3;
                    towerController.NetworkFullHp = CanvasController.FleetController.TowerFeatures[1].Hp;
                    towerController.NetworkUpgradeLevel = 0;
                    towerController.NetworkUpgradeEndTime = DateTime.UtcNow.ToString("dd-MM-yyyy HH:mm:ss");
                    towerController.KillerFleetTag = "";
                }
                else
                {
                    var towerController = Towers[i].GetComponent<TowerController>();
                    towerController.NetworkLevel = 0;
                    towerController.NetworkHp = 0;
                    towerController.NetworkFullHp = 0;
                    towerController.NetworkUpgradeLevel = 0;
                    towerController.NetworkUpgradeEndTime = DateTime.UtcNow.ToString("dd-MM-yyyy HH:mm:ss");
                    towerController.KillerFleetTag = "";
                }
            }

            MapData.Tag = KillerFleetTag;

            // Setting NetworkTag runs TagHook on the server now and on clients when the value
            // syncs.
            NetworkTag = KillerFleetTag;

            CanvasController.ClientSocketController.Send("capture_island",
                JsonConvert.SerializeObject(new ServerJson<int, string, string>(MapData.Id, KillerFleetTag, Map)));
            // The killer's tag must be in FleetIDDictionary, because the indexer throws for a
            // missing key.
            FleetId = CanvasController.FleetController.FleetIDDictionary[KillerFleetTag];
        }
    }

    [ClientRpc]
    public void IslandCaptureAnnouncementRPC(string KillerFleetTag)
    {
        if (CanvasController.Player == null) return;

        CanvasController.KillInfoTextWriter(CanvasController.Localize("IslandCaptured", Map, KillerFleetTag));
    }

    [Server]
    public void CheckNotification()
    {
        // Throttles attack notices to at most one every three minutes.
        if (DateTime.Now - LastDamageTime > TimeSpan.FromMinutes(3))
        {
            IslandDamageAnnouncementRPC(FleetId);

            LastDamageTime = DateTime.Now;
        }
    }

    [ClientRpc]
    public void IslandDamageAnnouncementRPC(int fleetid)
    {
        if (CanvasController == null)
        {
            // On a client the reference may be unset, so it is looked up by object name.
            CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
        }

        if (CanvasController.Player == null) return;
        if (CanvasController.FleetController.PlayerFleetData == null) return;
        // Only members of the island's fleet see the attack notice.
        if (CanvasController.FleetController.PlayerFleetData.Id != fleetid) return;

        CanvasController.KillInfoTextWriter(CanvasController.Localize("IslandUnderAttack", Map));
    }

    // SyncVar accessors (what Mirror's weaver generates)
    public string NetworkTag { get => Tag; set { if (Tag == value) return; string old = Tag; Tag = value; TagHook(old, value); } }
}
