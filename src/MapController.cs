/*
 * Drives the local player's movement between map cells: edge jumps, raid entry and exit, and
 * pirate-map entry and exit. Corner triggers pick the destination cell and direction. Jump, the
 * raid methods and the pirate-map callbacks then share one refresh routine: update the coordinate
 * system, reshape the camera collider, move the minimap camera, rescan the pathfinding graph and
 * relabel the map text. After that they move the ship to a pathfinding node and tell the server
 * through MapControllerNetwork. Nearly every entry point returns at once for non-local players.
 * The local Map field and the map stored in DatabaseController are kept in step as the player
 * moves.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using LeagueOfSea.Trade;
using System.Collections;
using UnityEngine.Events;
using System;
using Pathfinding;

public class MapController : NetworkBehaviour
{
    public AttackSystem AttackSystem;
    public MapControllerNetwork MapControllerNetwork;
    public Player Player;
    public AILerp AILerp;
    public PlayerMovementController PlayerMovementController;
    public CameraController CameraController;
    public CoordinateSystem CoordinateSystem;

    private CanvasController CanvasController;
    private MinimapShipIconSetter MinimapShipIconSetter;
    private DatabaseController DatabaseController;
    private GameObject MinimapCamera;
    private PolygonCollider2D CameraCollider;
    private GameObject MapJumpGO;
    private GameObject MapJumpGO2;
    private TextMeshProUGUI MapJumpTextTMP;
    private TextMeshProUGUI MapJumpTextTMP2;
    private TextMeshProUGUI MapJumpTextInfoTMP;

    /// <summary>
    /// Counts down in Update by Time.deltaTime and may go negative; a jump is refused while it is
    /// above zero.
    /// </summary>
    public float jumpTimer = 0;
    public string PreviousMap;
    /// <summary>
    /// While the ship sits in a corner trigger this holds the destination cell read from the
    /// corner's name, not the cell the ship is in; OnTriggerExit2D resets it to the stored map.
    /// </summary>
    public string Map;
    private MapPositions MapPositions;
    /// <summary>
    /// One of "T", "B", "L" or "R", taken from the part of the corner name after the dash, and used
    /// by Jump to pick the landing edge.
    /// </summary>
    public string direction;
    /// <summary>
    /// Set only in OnTriggerStay2D, from admin status or the level rule, and cleared on leaving a
    /// corner.
    /// </summary>
    private bool canJump = false;
    private Inputfields Inputfields;
    /// <summary>
    /// Holds the camera position from just before the last jump moved the camera.
    /// </summary>
    public Vector3 JumpCameraPosition;
    int levelTemp;

    private void Start()
    {
        // Only the local player's instance sets up references; on other instances these fields
        // stay null.
        if (!isLocalPlayer) return;

        CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();

        MapPositions = CanvasController.MapPositions;
        MapJumpGO = CanvasController.MapJumpGO;
        MapJumpGO2 = CanvasController.MapJumpGOFullscreen;
        MapJumpTextTMP = CanvasController.MapJumpTextTMP;
        MapJumpTextTMP2 = CanvasController.MapJumpTextTMPFullscreen;
        MapJumpTextInfoTMP = CanvasController.MapJumpTextInfoTMP;
        CameraCollider = CanvasController.CameraCollider;
        MinimapCamera = CanvasController.MinimapCamera;
        MinimapShipIconSetter = CanvasController.MinimapShipIconSetter;
        DatabaseController = CanvasController.DatabaseController;
        Inputfields = CanvasController.Inputfields;
        // GetCurrentMapByPosition reads MapPositions, so this call has to come after that field is
        // assigned above. The cell found from the ship's actual position takes priority over the
        // stored map.
        string clientMap = GetCurrentMapByPosition(transform.position);
        Map = DatabaseController.Map;
        if (Map != clientMap)
        {
            Map = clientMap;
        }

        // A session that starts in the pirate map is put back in a normal cell. It uses the stored
        // previous map if that is set and is not the pirate map, and otherwise "1/1". The ship is
        // moved to that cell's center, or to the origin if the cell has no known center.
        if (Map == "PirateMap")
        {
            Map = !string.IsNullOrEmpty(DatabaseController.PreviousMap) && DatabaseController.PreviousMap != "PirateMap"
                ? DatabaseController.PreviousMap
                : "1/1";

            Vector3 restoreCenter = MapPositions.mapPositions.ContainsKey(Map)
                ? MapPositions.mapPositions[Map]
                : Vector3.zero;

            transform.position = restoreCenter;
            AILerp.Teleport(restoreCenter, true);
            PlayerMovementController.NetworkDestination = restoreCenter;
        }

        DatabaseController.Map = Map;
        PreviousMap = DatabaseController.PreviousMap;

        MapJumpTextInfoTMP.text = "MAP - " + Map;
        MapJumpTextInfoTMP.gameObject.SetActive(true);

        CCSetPath(Map);
        MinimapShipIconSetter.SetShipIcon(Map);
        ScanGraphByName(Map);
        SetMinimapCamera(Map);
      

        CoordinateSystem.UpdateMap(Map);

        // If the node under the ship is not walkable, the ship is teleported onto the position of
        // the node that GetNearest returns.
        if (!AstarPath.active.GetNearest(transform.position).node.Walkable)
        {
            AILerp.Teleport((Vector3)AstarPath.active.GetNearest(transform.position).node.position, true);
        }
    }


    /// <summary>
    /// A cell matches when the point lies within ±0.6 on x and ±0.5 on y of its center; the first
    /// match in dictionary order is returned. For example, (10.3, 5.2) matches a center at (10, 5).
    /// If no cell matches, the key with the nearest center wins, and an empty dictionary gives "".
    /// </summary>
    public string GetCurrentMapByPosition(Vector3 playerPosition)
    {
        string closestMap = "";
        float closestDistance = float.MaxValue;

        foreach (var map in MapPositions.mapPositions)
        {
            Vector3 mapCenter = map.Value;

            // Collider'ın sınırları
            bool insideX = playerPosition.x >= mapCenter.x - 0.6f && playerPosition.x <= mapCenter.x + 0.6f;
            bool insideY = playerPosition.y >= mapCenter.y - 0.5f && playerPosition.y <= mapCenter.y + 0.5f;

            if (insideX && insideY)
            {
                return map.Key;
            }

            // En yakın map'i belirlemek için mesafeye bak
            float distance = Vector3.Distance(playerPosition, mapCenter);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestMap = map.Key;
            }
        }

        return closestMap;
    }
    void Update()
    {
        if (!isLocalPlayer) return;

        // The timer keeps falling even while typing, so a cooldown set on entering a corner runs
        // out during chat.
        jumpTimer -= Time.deltaTime;

        // While any listed input field has focus, the jump key is ignored so that typing the key
        // does not trigger a jump.
        bool anyInputFocused = false;
        if (Inputfields != null && Inputfields.inputFields != null)
        {
            foreach (var input in Inputfields.inputFields)
            {
                if (input != null && input.isFocused)
                {
                    anyInputFocused = true;
                }
            }
        }

        if (anyInputFocused) return;

        if (Input.GetKeyDown(CanvasController.KeyJump))
        {
            StartCoroutine(Jump());
        }
    }

    /// <summary>
    /// Contains no yield except the guards, so once started the whole jump finishes in the same
    /// frame. It depends on OnTriggerStay2D having already set Map and direction and cleared it
    /// through canJump.
    /// </summary>
    public IEnumerator Jump()
    {
        if (!isLocalPlayer) yield break;
        if (!canJump) yield break;
        if (jumpTimer > 0) yield break;
        if (Player.Hp <= 0) yield break;

        // Sets the timer to zero, since the guard above has already seen it at zero or below.
        jumpTimer = 0f;

        // Haritayı ve ilgili sistemleri güncelle
        CoordinateSystem.UpdateMap(Map);
        CCSetPath(Map);
        SetMinimapCamera(Map);
        // Pending pathfinding work is finished before the new cell's graph is scanned, so the scan
        // does not run alongside queued updates.
        AstarPath.active.FlushWorkItems();
        ScanGraphByName(Map);
        MinimapShipIconSetter.SetShipIcon(Map);

        MapJumpTextInfoTMP.gameObject.SetActive(false);
        MapJumpTextInfoTMP.text = "MAP - " + Map;
        MapJumpTextInfoTMP.gameObject.SetActive(true);

        // Kenar haritaya göre hedef pozisyonu belirle
        Vector3 target = Vector3.one;
        // Each direction keeps the ship's coordinate along the edge and moves the other coordinate
        // to the cell center plus the matching offset. For instance, "T" with a center y of 2 and
        // a JumpTop of -0.4 lands at y = 1.6. Any other value leaves the target at Vector3.one
        // before snapping.
        switch (direction)
        {
            case "T":
                target = new Vector3(transform.position.x, MapPositions.mapPositions[Map].y + MapPositions.JumpTop, transform.position.z);
                break;
            case "B":
                target = new Vector3(transform.position.x, MapPositions.mapPositions[Map].y + MapPositions.JumpBottom, transform.position.z);
                break;
            case "L":
                target = new Vector3(MapPositions.mapPositions[Map].x + MapPositions.JumpLeft, transform.position.y, transform.position.z);
                break;
            case "R":
                target = new Vector3(MapPositions.mapPositions[Map].x + MapPositions.JumpRight, transform.position.y, transform.position.z);
                break;
        }

        // Hedef pozisyonu grid üzerindeki en yakın walkable node'a yuvarla
        target = (Vector3)AstarPath.active.GetNearest(target).node.position;

        // Kamera pozisyonunu hedef pozisyonuna ayarla
        JumpCameraPosition = CanvasController.PlayerCameraControllerC.Camera.transform.position;
        // Clears the camera controller's velocity and sets both its camera position and its
        // _targetPosition to the landing point at z = -10, so the camera arrives together with the
        // ship.
        CanvasController.PlayerCameraControllerC.velocity = Vector3.zero;

        Vector3 newTargetPosition = new Vector3(target.x, target.y, -10f);

        
        CanvasController.PlayerCameraControllerC.Camera.transform.position = newTargetPosition;
        CanvasController.PlayerCameraControllerC._targetPosition = newTargetPosition;


        // A* pathfinding’i sıfırla ve yeni hedefi ayarla
        AILerp.SetPath(null);
        PlayerMovementController.NetworkDestination = target;

        AILerp.SearchPath();
        CameraController._isLocked = false;


        // Sunucuya haritayı gönder
        MapControllerNetwork.JumpNetwork(target, Map, "ABCDEFGHIJKLMOPRS");
        PreviousMap = Map;
        // Veritabanına kaydet
        UpdateMapToDatabase(Map, Map);

        CanvasController.LoadingJump.SetActive(false);

    }

    /// <summary>
    /// Runs only for the local player and only when key equals the literal it checks. The ship is
    /// sent to a random node inside the raid cell, and the server is told; no database write
    /// happens here.
    /// </summary>
    public void EnterRaid(string key)
    {
        if (!isLocalPlayer) return;
        if (key != "PrivateKeyForFunction") { return; }

        Map = "Raid";
        CoordinateSystem.UpdateMap(Map);

        CCSetPath(Map);
        SetMinimapCamera(Map);
        AstarPath.active.FlushWorkItems();
        ScanGraphByName(Map);

        MapJumpTextInfoTMP.gameObject.SetActive(false);
        MapJumpTextInfoTMP.text = "MAP - " + Map;
        MapJumpTextInfoTMP.gameObject.SetActive(true);

        // Unlocks the camera so CenterCamera can move it, then locks it again on the new cell.
        CameraController._isLocked = false;
        CameraController.CenterCamera();
        CameraController._isLocked = true;

        Vector3 raidRandomDestination = Vector3.one;
        // The corners are the cell center plus the MapPositions Left/Top and Right/Bottom offsets,
        // and Random.Range picks x and y between them. The result is then snapped to the nearest
        // node.
        Vector3 raidTopLeft = MapPositions.mapPositions[Map] + new Vector3(MapPositions.Left, MapPositions.Top, 0);
        Vector3 raidBottomRight = MapPositions.mapPositions[Map] + new Vector3(MapPositions.Right, MapPositions.Bottom, 0);

        raidRandomDestination = new Vector3(
            UnityEngine.Random.Range(raidTopLeft.x, raidBottomRight.x),
            UnityEngine.Random.Range(raidTopLeft.y, raidBottomRight.y),
            0f
        );

        raidRandomDestination = (Vector3)AstarPath.active.GetNearest(raidRandomDestination).node.position;

        AILerp.SetPath(null);
        AILerp.destination = raidRandomDestination;
        PlayerMovementController.NetworkDestination = raidRandomDestination;
        AILerp.SearchPath();
        MapControllerNetwork.JumpNetwork(raidRandomDestination, Map, "ABCDEFGHIJKLMOPRS");
    }

    /// <summary>
    /// Does the same as EnterRaid, but the target cell is the stored previous map, and the result
    /// is written to the database afterwards.
    /// </summary>
    public void ExitRaid(string key)
    {
        if (!isLocalPlayer) return;
        if (key != "PrivateKeyForFunction") { return; }

        Map = DatabaseController.PreviousMap;
        CoordinateSystem.UpdateMap(Map);

        CCSetPath(Map);
        SetMinimapCamera(Map);
        AstarPath.active.FlushWorkItems();
        ScanGraphByName(Map);

        MapJumpTextInfoTMP.gameObject.SetActive(false);
        MapJumpTextInfoTMP.text = "MAP - " + Map;
        MapJumpTextInfoTMP.gameObject.SetActive(true);

        CameraController._isLocked = false;
        CameraController.CenterCamera();
        CameraController._isLocked = true;

        Vector3 raidTopLeft = MapPositions.mapPositions[Map] + new Vector3(MapPositions.Left, MapPositions.Top, 0);
        Vector3 raidBottomRight = MapPositions.mapPositions[Map] + new Vector3(MapPositions.Right, MapPositions.Bottom, 0);

        Vector3 raidRandomDestination = new Vector3(
            UnityEngine.Random.Range(raidTopLeft.x, raidBottomRight.x),
            UnityEngine.Random.Range(raidTopLeft.y, raidBottomRight.y),
            0f
        );

        raidRandomDestination = (Vector3)AstarPath.active.GetNearest(raidRandomDestination).node.position;

        AILerp.SetPath(null);
        AILerp.destination = raidRandomDestination;
        PlayerMovementController.NetworkDestination = raidRandomDestination;
        AILerp.SearchPath();
        MapControllerNetwork.JumpNetwork(raidRandomDestination, Map, "ABCDEFGHIJKLMOPRS");
        UpdateMapToDatabase(Map, Map);
    }

    public void RequestEnterPirateMapServer(string key)
    {
        if (!isLocalPlayer) return;
        if (key != "PrivateKeyForFunction") { return; }

        if (DatabaseController == null || MapControllerNetwork == null) return;

        // Fallbacks: the return map is "1/1" when Map is empty or already the pirate map. HP is
        // the live value if positive, otherwise the stored HP with 1 as the minimum. Full HP is
        // the live value if positive, otherwise the larger of return HP and 10000. With no Player
        // and a stored HP of 0 this gives 1 and 10000.
        string returnMap = !string.IsNullOrEmpty(Map) && Map != "PirateMap" ? Map : "1/1";
        Vector3 returnPos = transform.position;
        int returnHp = (Player != null && Player.Hp > 0)
            ? Player.Hp
            : Mathf.Max(1, (int)DatabaseController.Hp);
        int playerFullHp = (Player != null && Player.FullHp > 0)
            ? Player.FullHp
            : Mathf.Max(returnHp, 10000);
        int hollowballDamage = PirateCombatController.CalculateHollowballNormalDamage(AttackSystem);

        // Keeps a pre-pirate snapshot in DatabaseController. ExitPirateMap reads it back when it
        // has to restore the player locally without the server.
        DatabaseController.PrePirateMap = returnMap;
        DatabaseController.PrePiratePosition = returnPos;
        DatabaseController.PrePirateHp = returnHp;

        // Sends the pearl count, ticket count, return data and hollowball damage to the server.
        // The local changes wait for OnServerApprovedEnterPirateMap.
        MapControllerNetwork.RequestEnterPirateMapCMD(
            gameObject,
            (long)DatabaseController.Pearl,
            (long)DatabaseController.PirateTicket,
            returnMap,
            returnPos,
            returnHp,
            playerFullHp,
            hollowballDamage
        );
    }

    /// <summary>
    /// Forwards to RequestEnterPirateMapServer with the same literal, so both paths pass the same
    /// checks.
    /// </summary>
    public void EnterPirateMap(string key)
    {
        if (!isLocalPlayer) return;
        if (key != "PrivateKeyForFunction") { return; }
        RequestEnterPirateMapServer("PrivateKeyForFunction");
    }

    public void OnServerApprovedEnterPirateMap(Vector3 spawnPos, int startingHp, int startingFullHp, int hollowballDamage)
    {
        if (!isLocalPlayer) return;

        // A ticket is used only when the stored count is above zero. The new count is saved, shown
        // on the counter if one exists and announced through the kill-info text.
        if (DatabaseController != null && (long)DatabaseController.PirateTicket > 0)
        {
            DatabaseController.PirateTicket--;
            DatabaseController.UpdateValue(ref DatabaseController.PirateTicket, "PirateTicket", "PrivateUpdate");

            if (CanvasController != null)
            {
                if (CanvasController.PirateTicketCountTMP != null)
                    CanvasController.PirateTicketCountTMP.text = DatabaseController.PirateTicket.ToString();

                CanvasController.KillInfoTextWriter("1x Korsan Adası Bileti kullanıldı!");
            }
        }

        // Uses the configured pirate map name, or "PirateMap" when no config instance exists.
        Map = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap";
        Player.NetworkMap = Map;
        if (DatabaseController != null)
        {
            // The previous map is overwritten only when the stored map is not already the pirate
            // map, so a repeated entry keeps the real return cell.
            if (DatabaseController.Map != "PirateMap")
                DatabaseController.PreviousMap = DatabaseController.Map;
            DatabaseController.Map = Map;
        }

        CoordinateSystem.UpdateMap(Map);
        CCSetPath(Map);
        SetMinimapCamera(Map);

        AstarPath.active.FlushWorkItems();
        ScanGraphByName(Map);

        MapJumpTextInfoTMP.gameObject.SetActive(false);
        MinimapShipIconSetter.SetShipIcon(Map);
        MapJumpTextInfoTMP.text = "MAP - " + Map;
        MapJumpTextInfoTMP.gameObject.SetActive(true);

        // The arena is built after the graph scan and before the ship is teleported to the
        // server's spawn point.
        if (PirateMapArena.Instance != null)
            PirateMapArena.Instance.BuildArena();

        AILerp.Teleport(spawnPos, true);
        AILerp.SetPath(null);
        AILerp.destination = spawnPos;
        PlayerMovementController.NetworkDestination = spawnPos;
        AILerp.SearchPath();

        if (CanvasController != null && CanvasController.PlayerCameraControllerC != null)
            CanvasController.PlayerCameraControllerC.TeleportToTarget(spawnPos);

        PirateAvatarController pirateAvatar = GetComponent<PirateAvatarController>();
        if (pirateAvatar != null)
        {
            pirateAvatar.ActivatePirateMode(true);
        }

        // Full HP is set before HP, both from the server's values, and the HP is then saved to the
        // database.
        Player.NetworkFullHp = startingFullHp;
        Player.NetworkHp = startingHp;

        if (CanvasController != null)
        {
            if (CanvasController.ExitRaidGO != null)
                CanvasController.ExitRaidGO.SetActive(true);

            if (CanvasController.DatabaseController != null)
            {
                CanvasController.DatabaseController.Hp = startingHp;
                CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Hp, "Hp", "PrivateUpdate");
            }

        }

        if (PirateSceneUIManager.Instance != null)
            PirateSceneUIManager.Instance.EnterPirateScene(Player);
    }

    public void ExitPirateMap(string key)
    {
        if (!isLocalPlayer) return;
        if (key != "PrivateKeyForFunction") { return; }

        // While connected, leaving goes through the server, and the server's answer calls
        // OnServerApprovedExitPirateMap. Without a connection the pre-pirate snapshot is used
        // locally, with "1/1", the origin and full HP as fallbacks. It also passes no death and an
        // empty killer name.
        if (MapControllerNetwork != null && NetworkClient.isConnected)
        {
            MapControllerNetwork.RequestExitPirateMapCMD(gameObject);
            return;
        }

        string restoredMap = DatabaseController != null && !string.IsNullOrEmpty(DatabaseController.PrePirateMap)
            ? DatabaseController.PrePirateMap
            : "1/1";
        Vector3 restoredPos = DatabaseController != null ? DatabaseController.PrePiratePosition : Vector3.zero;
        int restoredHp = DatabaseController != null && DatabaseController.PrePirateHp > 0
            ? DatabaseController.PrePirateHp
            : Player.FullHp;

        OnServerApprovedExitPirateMap(restoredMap, restoredPos, restoredHp, Player.FullHp, false, "");
    }

    public void OnServerApprovedExitPirateMap(string restoredMap, Vector3 restoredPos, int restoredHp, int restoredFullHp, bool diedInPirateMap, string killerName)
    {
        if (!isLocalPlayer) return;

        // A missing map name, or one equal to "PirateMap", becomes "1/1", so leaving never returns
        // to the pirate map.
        string safeRestoredMap = !string.IsNullOrEmpty(restoredMap) && restoredMap != "PirateMap"
            ? restoredMap
            : "1/1";

        Map = safeRestoredMap;
        Player.NetworkMap = Map;
        if (DatabaseController != null)
        {
            if (DatabaseController.Map != "PirateMap")
                DatabaseController.PreviousMap = DatabaseController.Map;
            DatabaseController.Map = Map;
        }

        CoordinateSystem.UpdateMap(Map);
        CCSetPath(Map);
        SetMinimapCamera(Map);

        AstarPath.active.FlushWorkItems();
        ScanGraphByName(Map);

        MapJumpTextInfoTMP.gameObject.SetActive(false);
        MapJumpTextInfoTMP.text = "MAP - " + Map;
        MapJumpTextInfoTMP.gameObject.SetActive(true);

        CameraController._isLocked = false;
        CameraController.CenterCamera();
        CameraController._isLocked = true;

        // The landing point falls back in order: the given position, then the saved pre-pirate
        // position, then the cell center. Each fallback applies only while the current choice is
        // exactly Vector3.zero.
        Vector3 target = restoredPos;
        if (target == Vector3.zero && DatabaseController != null && DatabaseController.PrePiratePosition != Vector3.zero)
            target = DatabaseController.PrePiratePosition;
        if (target == Vector3.zero && MapPositions.mapPositions.ContainsKey(Map))
            target = MapPositions.mapPositions[Map];

        // Snaps to a node only when a pathfinder is active and GetNearest returns a node;
        // otherwise the raw point is used.
        if (AstarPath.active != null)
        {
            var node = AstarPath.active.GetNearest(target).node;
            if (node != null)
                target = (Vector3)node.position;
        }

        AILerp.Teleport(target, true);
        AILerp.SetPath(null);
        AILerp.destination = target;
        PlayerMovementController.NetworkDestination = target;
        AILerp.SearchPath();

        if (CanvasController != null && CanvasController.PlayerCameraControllerC != null)
            CanvasController.PlayerCameraControllerC.TeleportToTarget(target);

        UpdateMapToDatabase(Map, Map);

        PirateAvatarController pirateAvatar = GetComponent<PirateAvatarController>();
        if (pirateAvatar != null)
        {
            pirateAvatar.ActivatePirateMode(false);
        }

        // Non-positive HP values from the caller are replaced with the player's current full HP
        // before they are applied and saved.
        Player.NetworkFullHp = restoredFullHp > 0 ? restoredFullHp : Player.FullHp;
        Player.NetworkHp = restoredHp > 0 ? restoredHp : Player.FullHp;

        if (DatabaseController != null)
        {
            DatabaseController.Hp = Player.Hp;
            DatabaseController.UpdateValue(ref DatabaseController.Hp, "Hp", "PrivateUpdate");
        }

        if (CanvasController != null && CanvasController.ExitRaidGO != null)
            CanvasController.ExitRaidGO.SetActive(false);

        if (PirateSceneUIManager.Instance != null)
        {
            // Uses the configured kill reward, or 10000 when no config instance exists.
            long reward = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.KillRewardPearl : 10000L;
            PirateSceneUIManager.Instance.ExitPirateScene(diedInPirateMap, killerName, reward);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!isLocalPlayer) return;

        // Entering a corner starts a one-second cooldown. OnTriggerStay2D shows neither the prompt
        // nor the refusal message, and Jump refuses, until Update has brought the timer back to
        // zero.
        if (other.gameObject.tag == "Corner")
        {
            jumpTimer = 1f;
            levelTemp = CanvasController.QuestController.CalculateLevel();
        }
        else if (other.gameObject.tag == "Island")
        {
            // Finds CanvasController if it is missing, since this trigger may fire before Start
            // has assigned it.
            if (CanvasController == null)
                CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();

            if (CanvasController.FleetController.PlayerFleetData != null)
            {
                // Only a fleet leader or co-leader gets a result here; other fleet members get
                // neither the upgrader nor a close.
                if (!CanvasController.FleetController.IsLeader && !CanvasController.FleetController.IsCoLeader) return;

                // Finds the scene object named after the stored map and opens the upgrader only
                // when that object's IslandMap tag equals the fleet's tag.
                if (GameObject.Find(DatabaseController.Map).GetComponent<IslandMap>().Tag == CanvasController.FleetController.PlayerFleetData.Tag)
                {
                    CanvasController.OpenUpgraderUI();
                }
                else
                {
                    CanvasController.CloseUpgraderUI();
                    CanvasController.CloseUpgradePage();
                }
            }
            else
            {
                CanvasController.CloseUpgraderUI();
                CanvasController.CloseUpgradePage();
            }
        }
    }

    /// <summary>
    /// Name of the corner object currently touched, in the form "cell-direction", for example
    /// "1/2-T".
    /// </summary>
    string cornerMap = "";
    private void OnTriggerStay2D(Collider2D other)
    {
        if (!isLocalPlayer) return;

        if (other.gameObject.tag == "Corner")
        {
            cornerMap = other.gameObject.name;
            // Names that start with "1/" are skipped entirely while the repair start cooldown is
            // running, so Map and direction keep their earlier values.
            if (cornerMap[0] == '1' && cornerMap[1] == '/' && AttackSystem.RepairStartCooldown > 0)
            {
                return;
            }

            // Splitting "1/2-T" on '-' gives Map "1/2" and direction "T".
            Map = cornerMap.Split('-')[0];
            direction = cornerMap.Split('-')[1];
            if (DatabaseController.Admin)
            {
                canJump = true;
            }
            else
            {
                // Non-admins can jump only if their level is at least the Level of the first
                // MapInfo object whose name equals the destination cell. If no such object exists,
                // canJump stays false.
                canJump = false;

                // Kullanıcının level bilgisini al
                levelTemp = CanvasController.QuestController.CalculateLevel();

                // Gidilecek haritanın MapInfo verisini al
                foreach (GameObject mapInfoObj in CanvasController.MapInfoList)
                {
                    MapInfo mapInfo = mapInfoObj.GetComponent<MapInfo>();
                    if (mapInfoObj.name == Map)
                    {
                        if (levelTemp >= mapInfo.Level)
                        {
                            canJump = true;
                        }
                        else
                        {
                            canJump = false;
                        }
                        break;
                    }
                }
            }

            // Runs on every stay step once the cooldown is over. The prompt appears only when the
            // JumpButton preference is 1, using the fullscreen or windowed button. When the jump
            // is not allowed, the refusal message is written again on each step.
            if (jumpTimer <= 0f)
            {
                if (canJump)
                {
                    if (PlayerPrefs.GetInt("JumpButton") == 1)
                    {
                        string text = TradeLocalizer.Get("map.jump_to", Map);
                        if (CanvasController.IsFullScreenBool)
                        {
                            MapJumpGO2.SetActive(true);
                            CanvasController.EnsureMapJumpButtonClickable(MapJumpGO2);
                            MapJumpTextTMP2.text = text;
                        }
                        else
                        {
                            MapJumpGO.SetActive(true);
                            CanvasController.EnsureMapJumpButtonClickable(MapJumpGO);
                            MapJumpTextTMP.text = text;
                        }
                    }
                }
                else
                {
                    CanvasController.KillInfoTextWriter(CanvasController.Localize("CantJump"));
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!isLocalPlayer) return;

        if (other.gameObject.tag == "Corner")
        {
            cornerMap = "";
            // Leaving a corner puts Map back to the stored cell, hides both jump prompts and
            // blocks jumping until another corner is touched.
            Map = DatabaseController.Map;
            MapJumpGO.SetActive(false);
            MapJumpGO2.SetActive(false);
            canJump = false;
        }
        else if (other.gameObject.tag == "Island")
        {
            CanvasController.CloseUpgraderUI();
            CanvasController.CloseUpgradePage();
        }
    }
    /// <summary>
    /// Scans only the first graph whose name equals the argument; if no graph matches, nothing
    /// happens.
    /// </summary>
    private void ScanGraphByName(string graphName)
    {
        var graphs = AstarPath.active.data.graphs;
        foreach (var graph in graphs)
        {
            if (graph != null && graph.name == graphName)
            {
                AstarPath.active.Scan(graph);
                return;
            }
        }
    }

    /// <summary>
    /// Sets path 0 of the camera collider to a fixed four-point outline, about 1.3 wide and 1.08
    /// tall, moved to the cell center. For a center at (2, 3), the first point is (2.607, 3.601).
    /// </summary>
    private void CCSetPath(string map)
    {
        Vector2[] points = new Vector2[]
        {
            new Vector2(0.6074949f + MapPositions.mapPositions[map].x, 0.6014078f + MapPositions.mapPositions[map].y),
            new Vector2(-0.6980714f + MapPositions.mapPositions[map].x, 0.6052767f + MapPositions.mapPositions[map].y),
            new Vector2(-0.6978307f + MapPositions.mapPositions[map].x, -0.4802225f + MapPositions.mapPositions[map].y),
            new Vector2(0.6061874f + MapPositions.mapPositions[map].x, -0.4787424f + MapPositions.mapPositions[map].y)
        };

        CameraCollider.SetPath(0, points);
    }

    private void SetMinimapCamera(string map)
    {
        // Moves the minimap camera to the cell center at z = -5. Every child camera, active or
        // not, whose near clip plane is above -10 gets a near clip plane of -15.
        if (MinimapCamera == null) return;

        MinimapCamera.transform.localPosition = new Vector3(
            MapPositions.mapPositions[map].x,
            MapPositions.mapPositions[map].y,
            -5f
        );

        foreach (var cam in MinimapCamera.GetComponentsInChildren<Camera>(true))
        {
            if (cam != null && cam.nearClipPlane > -10f)
                cam.nearClipPlane = -15f;
        }
    }

    /// <summary>
    /// Assigns both fields first, then saves Map and then PreviousMap through UpdateValue.
    /// </summary>
    private void UpdateMapToDatabase(string previousMap, string map)
    {
        DatabaseController.PreviousMap = previousMap;
        DatabaseController.Map = map;
        DatabaseController.UpdateValue(ref DatabaseController.Map, "Map", "PrivateUpdate");
        DatabaseController.UpdateValue(ref DatabaseController.PreviousMap, "PreviousMap", "PrivateUpdate");
    }
}
