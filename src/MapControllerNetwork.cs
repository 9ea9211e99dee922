/*
 * Carries a player's map jumps and pirate-arena mode between a Mirror server and its clients: the
 * owning client calls Commands, the server checks each request against its own state and the
 * Player component, changes that state, and answers with TargetRpcs to the owner and ClientRpcs to
 * every client. Entering the arena stores the player's sea map, position and HP in SyncVars,
 * builds the arena and moves the player to its spawn; leaving, or dying there, reads those saved
 * values back. Attacks pass server cooldown and range checks, take their damage from the stored
 * hollowball damage and the victim's shield, and a kill moves pearls between the two players'
 * server balances before the victim is sent back to sea.
 */
using Mirror;
using UnityEngine;
using System.Collections;
using TMPro;
using System;

public class MapControllerNetwork : NetworkBehaviour
{
    #region Server-Authoritative Pirate Mode State
    [Header("Server-Authoritative Pirate Mode State")]
    [SyncVar] public string ServerSavedSeaMap = "1/1";
    [SyncVar] public Vector3 ServerSavedSeaPosition = Vector3.zero;
    /// <summary>
    /// Saved at entry from the server's Player, clamped into 1..ServerSavedSeaFullHp, and restored
    /// on exit.
    /// </summary>
    [SyncVar] public int ServerSavedSeaHp = 10000;
    [SyncVar] public int ServerSavedSeaFullHp = 10000;
    /// <summary>
    /// Base damage of every player attack, stored at entry as at least 100 and scaled per slot in
    /// CmdPirateExecuteAttack.
    /// </summary>
    [SyncVar] public int ServerPirateHollowballDamage = 1000;
    /// <summary>
    /// The server's pearl figure for this player, taken from client-reported values at entry, in
    /// CmdSyncPiratePearlBalance and on each attack; it is what a kill deducts from.
    /// </summary>
    [SyncVar] public long ServerVerifiedPearlBalance = 0;
    [SyncVar] public bool ServerShieldActive = false;
    /// <summary>
    /// Time.time when the shield ends; attacks test this together with ServerShieldActive, so a
    /// flag left set past this time does not reduce damage.
    /// </summary>
    private float _serverShieldUntilTime = 0f;
    /// <summary>
    /// Set on a fatal hit so later attacks on this victim are dropped; only the next arena entry
    /// clears it.
    /// </summary>
    private bool _serverProcessingPirateDeath = false;

    // Server tarafı skill cooldown takibi
    private readonly float[] _serverLastAttackTimes = new float[] { -99f, -99f, -99f, -99f, -99f };
    #endregion

    #region Legacy Existing System Sync
    /// <summary>
    /// Runs only on the local player and only when direction equals one fixed string; it then calls
    /// the Command with a second fixed string, which JumpCMD checks in turn.
    /// </summary>
    public void JumpNetwork(Vector3 position, string map, String direction)
    {
        if (!isLocalPlayer) return;
        if (direction != "ABCDEFGHIJKLMOPRS") return;
        JumpCMD(gameObject, position, map, "ABCDEFGHIJKLMOPRST");
    }

    /// <summary>
    /// Server side of a normal jump: it rejects requests for any object but this one and any jump
    /// to the arena map, then sets Map, teleports the path follower and tells every client through
    /// JumpRPC.
    /// </summary>
    [Command]
    private void JumpCMD(GameObject player, Vector3 position, string map, string direction)
    {
        if (direction != "ABCDEFGHIJKLMOPRST") return;
        if (player == null || player != gameObject) return;
        // The raid map is entered only through RequestEnterPirateMapCMD, which checks the ticket and the pearls.
        if (map == (PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap")) return;
        player.GetComponent<Player>().Map = map;
        player.GetComponent<Pathfinding.AILerp>().Teleport(position, true);
        
        var moveCtrl = player.GetComponent<PlayerMovementController2>();
        if (moveCtrl != null) moveCtrl.ServerNotifyTeleport(position);

        JumpRPC(player, position);
    }

    /// <summary>
    /// Runs on every client, host included: it teleports the object and re-plans its path, and only
    /// the client that owns the object also snaps its camera.
    /// </summary>
    [ClientRpc]
    private void JumpRPC(GameObject player, Vector3 position)
    {
        if (player == null) return;
        player.GetComponent<Pathfinding.AILerp>().Teleport(position, true);
        player.GetComponent<Pathfinding.AILerp>().SearchPath();
        if (NetworkClient.localPlayer != null && player == NetworkClient.localPlayer.gameObject)
        {
            GameObject canvasObj = GameObject.Find("CanvasController");
            if (canvasObj != null)
            {
                CanvasController cc = canvasObj.GetComponent<CanvasController>();
                if (cc != null && cc.PlayerCameraControllerC != null)
                {
                    cc.PlayerCameraControllerC.TeleportToTarget(position);
                }
            }
        }
    }
    #endregion

    #region Korsan Odası Entry (Client -> Server Command)
    /// <summary>
    /// Checks run in a set order (dead, already in the arena, no ticket, too few pearls); the first
    /// that fails sends one rejection message and returns before any state is saved. With the
    /// default minimum of 10,000, a clientPearl of 9,999 is rejected.
    /// </summary>
    [Command]
    public void RequestEnterPirateMapCMD(GameObject playerGO, long clientPearl, long clientTicket, string seaMap, Vector3 seaPos, int seaHp, int seaFullHp, int hollowballDamage)
    {
        if (playerGO == null || playerGO != gameObject) return;
        Player player = playerGO.GetComponent<Player>();
        NetworkIdentity identity = playerGO.GetComponent<NetworkIdentity>();
        if (player == null || identity == null || identity.connectionToClient == null) return;

        // Server-side doğrulama: Minimum 10.000 inci şartı
        long minRequirement = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.MinEntryPearlRequirement : 10000L;
        string pirateMapNameConst = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap";

        // Ölü olan oyuncular Korsan Odası'na ışınlanamaz
        if (player.Hp <= 0 || seaHp <= 0)
        {
            TargetRejectPirateMapEntryRPC(identity.connectionToClient, "Batmış durumdayken Korsan Adası'na giremezsiniz!");
            return;
        }

        // Already pirate durumunda olanlar tekrar giremez
        if (player.Map == pirateMapNameConst)
        {
            TargetRejectPirateMapEntryRPC(identity.connectionToClient, "Zaten Korsan Adası'ndasınız!");
            return;
        }

        // Server bilet kontrolü
        if (clientTicket <= 0)
        {
            TargetRejectPirateMapEntryRPC(identity.connectionToClient, "Korsan Adası Biletiniz yok! Markette 1.000 inciye satın alabilirsiniz.");
            return;
        }

        if (clientPearl < minRequirement)
        {
            // Under a culture that groups digits with commas, 10000 formats as "10,000" and the
            // Replace turns it into "10.000".
            TargetRejectPirateMapEntryRPC(identity.connectionToClient, $"Girmek için en az {minRequirement:N0} incin olmalı!".Replace(',', '.'));
            return;
        }

        // Server tarafı denizdeki veriyi mühürler
        ServerSavedSeaMap = !string.IsNullOrEmpty(seaMap) && seaMap != pirateMapNameConst ? seaMap : "1/1";
        ServerSavedSeaPosition = seaPos;
        // Full HP comes from the server Player, not from seaHp, and is at least 1: a FullHp of 0
        // is saved as 1.
        ServerSavedSeaFullHp = Mathf.Max(1, player.FullHp);
        // Hp is clamped into 1..full: an Hp of 15,000 with a full HP of 12,000 is saved as 12,000.
        ServerSavedSeaHp = Mathf.Clamp(player.Hp, 1, ServerSavedSeaFullHp);
        
        // A reported hollowball damage of 40 is stored as 100.
        ServerPirateHollowballDamage = Mathf.Max(100, hollowballDamage);
        ServerVerifiedPearlBalance = clientPearl;
        // Clears the death flag and shield left over from an earlier stay in the arena.
        _serverProcessingPirateDeath = false;
        ServerShieldActive = false;
        _serverShieldUntilTime = 0f;

        // Ada labirentini build et ve objeleri spawn et
        if (PirateMapArena.Instance != null)
        {
            // Builds the arena again on every entry; without a static instance, a new GameObject
            // carrying PirateMapArena is created and built instead.
            PirateMapArena.Instance.BuildArena();
        }
        else
        {
            GameObject arenaObj = new GameObject("PirateMapArenaController");
            PirateMapArena arena = arenaObj.AddComponent<PirateMapArena>();
            arena.BuildArena();
        }

        // Uses the configured arena spawn, or (-12, 12, 0) when no config exists.
        Vector3 spawnPos = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapWorldPosition : new Vector3(-12f, 12f, 0f);
        // Küçük bir başlangıç jitter'ı ekle
        Vector3 initialJitter = new Vector3(UnityEngine.Random.Range(-0.22f, 0.22f), UnityEngine.Random.Range(-0.2f, 0.2f), 0f);
        Vector3 rawSeaPos = spawnPos + initialJitter;

        // Walkable kontrolü yap — duvar/maske piksellerine spawn ettirme!
        if (AstarPath.active != null)
        {
            var nearest = AstarPath.active.GetNearest(rawSeaPos);
            var node = nearest.node;
            // The jittered point snaps to the nearest graph node only when that node is walkable
            // and lies within 2 units of the configured spawn; otherwise the jittered point is
            // used as is.
            if (node != null && node.Walkable && Vector3.Distance((Vector3)node.position, spawnPos) < 2.0f)
            {
                rawSeaPos = (Vector3)node.position;
            }
        }
        Vector3 randomSeaPos = rawSeaPos;

        // Runs after the saving above, so the saved values describe the player before entry.
        player.Map = pirateMapNameConst;
        player.FullHp = ServerSavedSeaFullHp;
        player.Hp = ServerSavedSeaHp;

        // Karakteri mapte başlat ve bütün clientlara teleport RPC gönder
        Pathfinding.AILerp pathLerp = playerGO.GetComponent<Pathfinding.AILerp>();
        if (pathLerp != null) pathLerp.Teleport(randomSeaPos, true);
        var moveCtrl = playerGO.GetComponent<PlayerMovementController2>();
        if (moveCtrl != null) moveCtrl.ServerNotifyTeleport(randomSeaPos);

        // Hedef hp dizilerini al
        int[] hps = PirateMapArena.Instance != null ? PirateMapArena.Instance.GetAllEntityHps() : new int[0];

        // Owner'a approval rpc gönder
        TargetApprovePirateMapEntryRPC(identity.connectionToClient, randomSeaPos, ServerSavedSeaHp, ServerSavedSeaFullHp, ServerPirateHollowballDamage, hps);
        // Tells all clients about the move, so other players see the teleport too.
        JumpRPC(playerGO, randomSeaPos);
    }

    /// <summary>
    /// Clears the client's entering flag and hides the quit timer before showing the reason, so the
    /// client stops waiting for an answer.
    /// </summary>
    [TargetRpc]
    private void TargetRejectPirateMapEntryRPC(NetworkConnectionToClient conn, string reason)
    {
        GameObject canvasObj = GameObject.Find("CanvasController");
        if (canvasObj != null)
        {
            CanvasController cc = canvasObj.GetComponent<CanvasController>();
            if (cc != null)
            {
                cc.isEnteringPirateMap = false;
                if (cc.QuitTimerTMP != null) cc.QuitTimerTMP.gameObject.SetActive(false);
                cc.KillInfoTextWriter(reason);
            }
        }
    }

    /// <summary>
    /// Passes the spawn and stats to MapController, then copies entity HPs into the arena, looking
    /// the arena up in the scene when this client has no static instance yet.
    /// </summary>
    [TargetRpc]
    private void TargetApprovePirateMapEntryRPC(NetworkConnectionToClient conn, Vector3 spawnPos, int startingHp, int startingFullHp, int hollowballDamage, int[] entityHps)
    {
        MapController mc = GetComponent<MapController>();
        if (mc != null)
        {
            mc.OnServerApprovedEnterPirateMap(spawnPos, startingHp, startingFullHp, hollowballDamage);
        }

        // HP senkronizasyonu
        if (entityHps != null && entityHps.Length > 0)
        {
            if (PirateMapArena.Instance == null)
            {
                PirateMapArena arenaInScene = UnityEngine.Object.FindFirstObjectByType<PirateMapArena>();
                if (arenaInScene != null) PirateMapArena.Instance = arenaInScene;
            }

            if (PirateMapArena.Instance != null)
            {
                PirateMapArena.Instance.SyncEntityHps(entityHps);
            }
        }
    }

    /// <summary>
    /// A negative balance is stored as 0.
    /// </summary>
    [Command]
    public void CmdSyncPiratePearlBalance(long currentPearl)
    {
        ServerVerifiedPearlBalance = Math.Max(0, currentPearl);
    }

    /// <summary>
    /// Uses timestamp slot 4 and accepts a new shield after 85% of the cooldown: with the default
    /// 14 s, 11.9 s must pass. The duration is clamped to 1..6 seconds.
    /// </summary>
    [Command]
    public void CmdPirateActivateShield(GameObject playerGO, float duration, GameObject counterTargetGO)
    {
        if (playerGO == null || playerGO != gameObject) return;
        Player player = playerGO.GetComponent<Player>();
        // Compares Map with the literal "PirateMap", not with the configured arena name.
        if (player == null || player.Hp <= 0 || player.Map != "PirateMap") return;

        float cd = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.Skill3Cooldown : 14f;
        if (Time.time < _serverLastAttackTimes[4] + cd * 0.85f) return;

        _serverLastAttackTimes[4] = Time.time;

        float dur = Mathf.Clamp(duration, 1.0f, 6.0f);
        _serverShieldUntilTime = Time.time + dur;
        ServerShieldActive = true;

        // The coroutine turns the flag off only when no later activation has moved the end time
        // past now.
        StartCoroutine(ServerClearShieldRoutine(dur));

        // Slot 4 with 0 damage plays only the attacker's animation in RpcPlayPirateAttackVisuals;
        // no hit effect is shown.
        RpcPlayPirateAttackVisuals(playerGO, counterTargetGO, 4, 0, false);
    }

    private System.Collections.IEnumerator ServerClearShieldRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (Time.time >= _serverShieldUntilTime)
        {
            ServerShieldActive = false;
        }
    }

    /// <summary>
    /// Server checks for a player-on-player hit: this object must be the attacker, the two must
    /// differ, both must be alive in the arena, and the victim must not already be dying.
    /// </summary>
    [Command]
    public void CmdPirateExecuteAttack(GameObject attackerGO, GameObject targetGO, int slotIndex, long attackerCurrentPearl)
    {
        if (attackerGO == null || targetGO == null || attackerGO == targetGO) return;
        if (attackerGO != gameObject) return;
        if (slotIndex < 0 || slotIndex > 9) return;

        Player attackerPlayer = attackerGO.GetComponent<Player>();
        Player victimPlayer = targetGO.GetComponent<Player>();
        MapControllerNetwork victimNet = targetGO.GetComponent<MapControllerNetwork>();

        if (attackerPlayer == null || victimPlayer == null || victimNet == null) return;

        string pirateMapNameConst = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap";
        if (attackerPlayer.Map != pirateMapNameConst || victimPlayer.Map != pirateMapNameConst) return;
        if (attackerPlayer.Hp <= 0 || victimPlayer.Hp <= 0 || victimNet._serverProcessingPirateDeath) return;

        // A negative value leaves the stored balance unchanged.
        if (attackerCurrentPearl >= 0) ServerVerifiedPearlBalance = attackerCurrentPearl;

        // 1. Server cooldown cross-check
        PirateCombatController combatCtrl = attackerGO.GetComponent<PirateCombatController>();
        float totalCd = combatCtrl != null ? combatCtrl.GetTotalCooldown(slotIndex) : 0.8f;
        // The server accepts a hit after 80% of the slot's total cooldown; with the 0.8 s default
        // that is 0.64 s.
        if (Time.time < _serverLastAttackTimes[slotIndex] + totalCd * 0.80f) return;

        // 2. Server menzil cross-check
        float maxRange = combatCtrl != null ? combatCtrl.GetAttackRange(slotIndex) : 0.15f;
        float currentDist = Vector2.Distance(attackerGO.transform.position, targetGO.transform.position);
        // Allows 0.06 beyond the slot's range: the 0.15 default accepts distances up to 0.21.
        if (currentDist > maxRange + 0.06f) return;

        // Cooldown Start
        _serverLastAttackTimes[slotIndex] = Time.time;

        // Slot 3 (Swap) serverde sunucu taraflı ışınlanır
        if (slotIndex == 3 && currentDist > 0.045f)
        {
            // For slot 3, when farther than 0.045 from the target, the attacker is placed 0.04
            // short of the target along the line between them and all clients are told through
            // JumpRPC.
            Vector3 dirToTarget = (targetGO.transform.position - attackerGO.transform.position).normalized;
            Vector3 swapPos = targetGO.transform.position - dirToTarget * 0.04f;
            Pathfinding.AILerp attLerp = attackerGO.GetComponent<Pathfinding.AILerp>();
            if (attLerp != null) attLerp.Teleport(swapPos, true);
            JumpRPC(attackerGO, swapPos);
        }

        // Hasar Hesaplama
        float mult = combatCtrl != null ? combatCtrl.GetDamageMultiplier(slotIndex) : 1.0f;
        int baseHollowDmg = Mathf.Max(100, ServerPirateHollowballDamage);
        int hollowDmg = Mathf.Max(50, Mathf.RoundToInt(baseHollowDmg * mult));

        if (victimNet.ServerShieldActive && Time.time < victimNet._serverShieldUntilTime)
        {
            float reduce = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.Skill3DamageReduction : 0.5f;
            hollowDmg = Mathf.Max(25, Mathf.RoundToInt(hollowDmg * (1.0f - reduce)));
        }

        // A fatal hit is clamped to the victim's remaining HP and sets the death flag before the
        // pearl transfer, so the damage shown equals the HP actually lost.
        bool isFatal = (victimPlayer.Hp - hollowDmg) <= 0;
        if (isFatal)
        {
            hollowDmg = victimPlayer.Hp;
            victimNet._serverProcessingPirateDeath = true;
            victimPlayer.Hp = 0;
        }
        else
        {
            victimPlayer.Hp = victimPlayer.Hp - hollowDmg;
        }

        // Rpc ile saldırı ve efekt oynatma yayını
        RpcPlayPirateAttackVisuals(attackerGO, targetGO, slotIndex, hollowDmg, isFatal);

        // Sadece Hasar alan oyuncuya HP senkronizasyonu
        NetworkIdentity victimIdentity = targetGO.GetComponent<NetworkIdentity>();
        // Only the victim's own client is sent its new HP.
        if (victimIdentity != null && victimIdentity.connectionToClient != null)
        {
            TargetOnPirateDamageTakenRPC(victimIdentity.connectionToClient, attackerGO, hollowDmg, victimPlayer.Hp);
        }

        // Ölüm Varsa
        if (isFatal)
        {
            HandleServerPirateKillAndPearlTransfer(attackerGO, targetGO, attackerPlayer, victimPlayer, victimNet);
        }
    }

    /// <summary>
    /// Runs on the attacker's component, so ServerVerifiedPearlBalance here is the killer's. The
    /// amount moved is the kill reward capped by the victim's balance: a victim holding 4,000
    /// against the default 10,000 reward loses 4,000 and the killer gains 4,000.
    /// </summary>
    [Server]
    private void HandleServerPirateKillAndPearlTransfer(GameObject attackerGO, GameObject victimGO, Player attackerPlayer, Player victimPlayer, MapControllerNetwork victimNet)
    {
        long stealAmount = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.KillRewardPearl : 10000L;

        // Kurbandan inci seçilen miktar kadar server-side düşüyoruz
        long originalVictimPearl = Math.Max(0, victimNet.ServerVerifiedPearlBalance);
        long lostPearls = Math.Min(stealAmount, originalVictimPearl);
        victimNet.ServerVerifiedPearlBalance = originalVictimPearl - lostPearls;

        // Katilin (Attacker) envanterine server-side ekleme
        ServerVerifiedPearlBalance = ServerVerifiedPearlBalance + lostPearls;

        // Victim ve attackeri Owner'larına spesifik TargetRPC'ler gönder
        NetworkIdentity victimIdentity = victimGO.GetComponent<NetworkIdentity>();
        NetworkIdentity attackerIdentity = attackerGO.GetComponent<NetworkIdentity>();

        // Each side is sent its own message only when it has a client connection.
        if (victimIdentity != null && victimIdentity.connectionToClient != null)
        {
            TargetDeductVictimPearlsRPC(victimIdentity.connectionToClient, lostPearls, attackerPlayer.Name);
        }

        if (attackerIdentity != null && attackerIdentity.connectionToClient != null)
        {
            TargetAwardKillerPearlsRPC(attackerIdentity.connectionToClient, lostPearls, victimPlayer.Name, victimPlayer.Id);
        }

        // Global Kill Feed
        RpcBroadcastPirateKillFeed(attackerPlayer.Name, victimPlayer.Name, lostPearls);

        // Adada boğdurmuyoruz, sunucu tarafında eski yerine geri teleporetuyoruz
        victimNet.RestorePlayerToSeaOnServer(victimGO, true, attackerPlayer.Name);
    }

    /// <summary>
    /// Clears the quitting, entering and exiting flags on the victim's client, then stores the new
    /// HP floored at 1, so a fatal hit still writes 1 here.
    /// </summary>
    [TargetRpc]
    private void TargetOnPirateDamageTakenRPC(NetworkConnectionToClient conn, GameObject attackerGO, int damage, int newHp)
    {
        if (NetworkClient.localPlayer == null) return;
        Player localP = NetworkClient.localPlayer.GetComponent<Player>();
        if (localP == null || localP.CanvasController == null) return;

        localP.CanvasController.isQuitting = false;
        localP.CanvasController.isEnteringPirateMap = false;
        localP.CanvasController.isExittingPirateMap = false;

        if (localP.CanvasController.DatabaseController != null)
        {
            localP.CanvasController.DatabaseController.Hp = (SecureInt)Mathf.Max(1, newHp);
            localP.CanvasController.DatabaseController.UpdateValue(ref localP.CanvasController.DatabaseController.Hp, "Hp", "PrivateUpdate");
        }
    }

    /// <summary>
    /// The local deduction is capped by the client's own pearl count and never negative, so the
    /// client total cannot go below zero; the death counter goes up by one on every call.
    /// </summary>
    [TargetRpc]
    private void TargetDeductVictimPearlsRPC(NetworkConnectionToClient conn, long lostPearls, string killerName)
    {
        if (NetworkClient.localPlayer == null) return;
        Player localP = NetworkClient.localPlayer.GetComponent<Player>();
        if (localP == null || localP.CanvasController == null || localP.CanvasController.DatabaseController == null) return;

        DatabaseController db = localP.CanvasController.DatabaseController;
        long deduction = Math.Min((long)db.Pearl, lostPearls);
        if (deduction < 0) deduction = 0;

        db.Pearl = (SecureLong)((long)db.Pearl - deduction);
        db.TotalDead = (SecureLong)((long)db.TotalDead + 1L);

        db.UpdateValue(ref db.Pearl, "Pearl", "PrivateUpdate");
        db.UpdateValue(ref db.TotalDead, "TotalDead", "PrivateUpdate");

        // Both pearl labels are refreshed, with digit grouping turned into dots as in the other
        // messages.
        if (localP.CanvasController.PearlValueTMP != null)
            localP.CanvasController.PearlValueTMP.text = db.Pearl.Value.ToString("#,0").Replace(',', '.');
        
        if (localP.CanvasController.PearlValueTMP2 != null)
            localP.CanvasController.PearlValueTMP2.text = db.Pearl.Value.ToString("#,0").Replace(',', '.');

        localP.CanvasController.KillInfoTextWriter($"☠️ {killerName} tarafından öldürüldün! (-{deduction:N0} İnci)".Replace(',', '.'));
    }

    /// <summary>
    /// Pearls are added only when something was won, while the kill counter goes up on every call;
    /// the message goes both to the kill-info text and to the pirate UI notification.
    /// </summary>
    [TargetRpc]
    private void TargetAwardKillerPearlsRPC(NetworkConnectionToClient conn, long wonPearls, string victimName, int victimId)
    {
        if (NetworkClient.localPlayer == null) return;
        Player localP = NetworkClient.localPlayer.GetComponent<Player>();
        if (localP == null || localP.CanvasController == null || localP.CanvasController.DatabaseController == null) return;

        DatabaseController db = localP.CanvasController.DatabaseController;
        if (wonPearls > 0)
        {
            db.Pearl = (SecureLong)((long)db.Pearl + wonPearls);
            db.UpdateValue(ref db.Pearl, "Pearl", "PrivateUpdate");
        }

        db.KilledPlayer = (SecureLong)((long)db.KilledPlayer + 1L);
        db.UpdateValue(ref db.KilledPlayer, "KilledPlayer", "PrivateUpdate");

        if (localP.CanvasController.PearlValueTMP != null)
            localP.CanvasController.PearlValueTMP.text = db.Pearl.Value.ToString("#,0").Replace(',', '.');
            
        if (localP.CanvasController.PearlValueTMP2 != null)
            localP.CanvasController.PearlValueTMP2.text = db.Pearl.Value.ToString("#,0").Replace(',', '.');

        string info = $"🏴‍☠️ {victimName} korsanını mağlup ettin! +{wonPearls:N0} İnci kazandın!".Replace(',', '.');
        localP.CanvasController.KillInfoTextWriter(info);

        if (PirateSceneUIManager.Instance != null)
        {
            PirateSceneUIManager.Instance.ShowNotification(info, 5f);
        }
    }

    /// <summary>
    /// Sent to all clients; the pirate UI shows the notification only when it is open, while the
    /// kill-info text is written in either case.
    /// </summary>
    [ClientRpc]
    private void RpcBroadcastPirateKillFeed(string killerName, string victimName, long pearlAmount)
    {
        string feed = $"⚔️ {killerName}, {victimName}'yi öldürdü! (+{pearlAmount:N0} İnci)".Replace(',', '.');
        
        if (PirateSceneUIManager.Instance != null && PirateSceneUIManager.Instance.IsPirateUIOpen)
        {
            PirateSceneUIManager.Instance.ShowNotification(feed, 5f);
        }

        GameObject canvasObj = GameObject.Find("CanvasController");
        if (canvasObj != null)
        {
            CanvasController cc = canvasObj.GetComponent<CanvasController>();
            if (cc != null) cc.KillInfoTextWriter(feed);
        }
    }

    /// <summary>
    /// On the server, the entity takes damage only when this object is not the server's own local
    /// player; every client is then told through RpcPlayPirateAttackOnDestructible.
    /// </summary>
    [Command]
    public void CmdPirateExecuteAttackOnDestructible(GameObject attackerGO, int entityId, int slotIndex, int damage)
    {
        if (attackerGO == null || attackerGO != gameObject) return;

        PirateDestructible entity = PirateMapArena.Instance != null ? PirateMapArena.Instance.GetEntityById(entityId) : null;
        if (entity != null && !isLocalPlayer)
        {
            entity.ApplyNetworkDamage(attackerGO, damage, slotIndex);
        }

        RpcPlayPirateAttackOnDestructible(attackerGO, entityId, slotIndex, damage);
    }

    /// <summary>
    /// Resets an arena entity to maxHp on each client, finding the arena in the scene first when
    /// this client has no static instance.
    /// </summary>
    [ClientRpc]
    public void RpcBroadcastEntityRespawn(int entityId, int maxHp)
    {
        if (PirateMapArena.Instance == null)
        {
            PirateMapArena arenaInScene = UnityEngine.Object.FindFirstObjectByType<PirateMapArena>();
            if (arenaInScene != null) PirateMapArena.Instance = arenaInScene;
        }

        if (PirateMapArena.Instance != null)
        {
            PirateDestructible entity = PirateMapArena.Instance.GetEntityById(entityId);
            if (entity != null)
            {
                entity.SetHpDirectly(maxHp);
            }
        }
    }

    /// <summary>
    /// Every client plays the attacker's animation facing the entity; the damage is applied on
    /// every client except the one whose local player is the attacker.
    /// </summary>
    [ClientRpc]
    private void RpcPlayPirateAttackOnDestructible(GameObject attackerGO, int entityId, int slotIndex, int damage)
    {
        PirateDestructible entity = PirateMapArena.Instance != null ? PirateMapArena.Instance.GetEntityById(entityId) : null;

        if (attackerGO != null)
        {
            PirateAvatarController animCtrl = attackerGO.GetComponent<PirateAvatarController>();
            if (animCtrl != null)
            {
                if (entity != null) animCtrl.FaceTowards(entity.transform.position);
                animCtrl.TriggerAttackAnimation(slotIndex);
            }
        }

        if (entity != null)
        {
            bool isLocalAttacker = attackerGO != null && attackerGO.GetComponent<NetworkIdentity>() != null && attackerGO.GetComponent<NetworkIdentity>().isLocalPlayer;
            if (!isLocalAttacker)
            {
                entity.ApplyNetworkDamage(attackerGO, damage, slotIndex);
            }
        }
    }

    /// <summary>
    /// The attacker animation always plays; the hit impact and floating number appear only when
    /// damage is above 0, with an extra spark and damage text when the target is a destructible.
    /// </summary>
    [ClientRpc]
    private void RpcPlayPirateAttackVisuals(GameObject attackerGO, GameObject targetGO, int slotIndex, int damage, bool isFatal)
    {
        if (attackerGO != null)
        {
            PirateAvatarController animCtrl = attackerGO.GetComponent<PirateAvatarController>();
            if (animCtrl != null)
            {
                if (targetGO != null) animCtrl.FaceTowards(targetGO.transform.position);
                animCtrl.TriggerAttackAnimation(slotIndex);
            }
        }

        if (targetGO != null && damage > 0)
        {
            PirateAvatarController targetAnim = targetGO.GetComponent<PirateAvatarController>();
            if (targetAnim != null)
            {
                targetAnim.PlayHitImpactAndFloatingDamage(damage, slotIndex, isFatal);
            }
            // Yok edilebilir engel veya Sandık ise vuruş efekti ve hasar yazısı
            if (targetGO.GetComponent<PirateDestructible>() != null)
            {
                PirateAvatarController.SpawnHitSparkEffect(targetGO.transform.position);
                PirateAvatarController.SpawnFloatingDamageText(targetGO.transform.position, damage, slotIndex > 0);
            }
        }
    }
    #endregion

    #region Korsan Odasından Denize Dönüş (Exit to Sea)
    /// <summary>
    /// A mismatched or null argument is replaced by this object; the request does nothing unless
    /// the player is on the configured arena map.
    /// </summary>
    [Command]
    public void RequestExitPirateMapCMD(GameObject playerGO)
    {
        if (playerGO == null || playerGO != gameObject) playerGO = gameObject;
        if (playerGO.GetComponent<Player>().Map != (PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap")) return;
        RestorePlayerToSeaOnServer(playerGO, false, "");
    }

    /// <summary>
    /// Restores the sea state saved at entry. The map test here uses the literal "PirateMap", and a
    /// saved HP of 0 or less gives back full HP.
    /// </summary>
    [Server]
    public void RestorePlayerToSeaOnServer(GameObject playerGO, bool diedInPirateMap, string killerName)
    {
        if (playerGO == null) return;
        Player player = playerGO.GetComponent<Player>();
        NetworkIdentity identity = playerGO.GetComponent<NetworkIdentity>();
        if (player == null) return;

        // Server sunucudaki denizden kaydedilmiş verileri geri al
        string targetMap = !string.IsNullOrEmpty(ServerSavedSeaMap) && ServerSavedSeaMap != "PirateMap" ? ServerSavedSeaMap : "1/1";
        Vector3 targetPos = ServerSavedSeaPosition;
        int restoredFullHp = ServerSavedSeaFullHp > 0 ? ServerSavedSeaFullHp : Mathf.Max(1, player.FullHp);
        int restoredHp = ServerSavedSeaHp > 0 ? Mathf.Clamp(ServerSavedSeaHp, 1, restoredFullHp) : restoredFullHp;

        player.Map = targetMap;
        player.FullHp = restoredFullHp;
        player.Hp = restoredHp;
        // Clears the shield flag only; the death flag stays set until the next entry.
        ServerShieldActive = false;

        // Karakteri denizdeki konuma teleport et
        Pathfinding.AILerp pathLerp = playerGO.GetComponent<Pathfinding.AILerp>();
        if (pathLerp != null) pathLerp.Teleport(targetPos, true);
        
        var moveCtrl = playerGO.GetComponent<PlayerMovementController2>();
        if (moveCtrl != null) moveCtrl.ServerNotifyTeleport(targetPos);

        // Uses the player's own connection, falling back to this component's connection; when
        // neither exists, MapController is called directly on the server.
        NetworkConnectionToClient targetConn = (identity != null && identity.connectionToClient != null) ? identity.connectionToClient : connectionToClient;
        if (targetConn != null)
        {
            TargetApproveExitPirateMapRPC(targetConn, targetMap, targetPos, restoredHp, restoredFullHp, diedInPirateMap, killerName);
        }
        else
        {
            MapController mc = playerGO.GetComponent<MapController>();
            if (mc != null) mc.OnServerApprovedExitPirateMap(targetMap, targetPos, restoredHp, restoredFullHp, diedInPirateMap, killerName);
        }

        // Every client sees the move back to sea.
        JumpRPC(playerGO, targetPos);
    }

    /// <summary>
    /// Hands the restored map, position, HP and death details to the owning client's MapController.
    /// </summary>
    [TargetRpc]
    private void TargetApproveExitPirateMapRPC(NetworkConnectionToClient conn, string restoredMap, Vector3 restoredPos, int restoredHp, int restoredFullHp, bool diedInPirateMap, string killerName)
    {
        MapController mc = GetComponent<MapController>();
        if (mc != null)
        {
            mc.OnServerApprovedExitPirateMap(restoredMap, restoredPos, restoredHp, restoredFullHp, diedInPirateMap, killerName);
        }
    }
    #endregion
}
