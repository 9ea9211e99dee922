/*
 * Runs player-to-player trading over Mirror: one component holds both the client-side trade state
 * that drives the UI and the server-side sessions that validate and carry out swaps. The client
 * path runs from an invitation through offer edits and ready toggles, each sent as a command on
 * the local Player, and the server answers through the Player's target RPCs, which land in the
 * ClientHandle methods. Before most commands the client uploads a JSON inventory snapshot, and the
 * server reads balances from that snapshot first. When both sides are ready, a coroutine locks the
 * session, waits one second, rechecks distance, health and balances, and only then moves gold,
 * pearls, items and one ticket. Update, disconnects and explicit cancels all end sessions through
 * ServerCancelSessionById, which tells both players and clears both lookup tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LeagueOfSea.Trade
{
    /// <summary>
    /// Lives as a single persistent instance, reached through Instance; server and client code
    /// share the same object, so in host mode both halves of the state below are populated.
    /// </summary>
    public class TradeManager : MonoBehaviour
    {
        private static TradeManager _instance;
        /// <summary>
        /// Lazily finds a scene instance or creates a new GameObject for one, so callers never get
        /// null. DontDestroyOnLoad is only valid in play mode, hence the isPlaying guard.
        /// </summary>
        public static TradeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = UnityEngine.Object.FindObjectOfType<TradeManager>();
                    if (_instance == null)
                    {
                        GameObject go = new GameObject("TradeManager");
                        _instance = go.AddComponent<TradeManager>();
                        if (UnityEngine.Application.isPlaying)
                            UnityEngine.Object.DontDestroyOnLoad(go);
                    }
                }
                return _instance;
            }
        }

        // Mesafe Sınırı (Karakterlerin etrafındaki bloğun yarıçapı)
        public const float MaxTradeDistance = 0.08f;
        public const float InvitationTimeout = 20f;

        // --- SUNUCU TARAFI (SERVER STATE) ---
        private readonly Dictionary<uint, TradeSession> _serverSessions = new Dictionary<uint, TradeSession>();
        /// <summary>
        /// Maps each client connection to its open session so commands that carry only the sender
        /// can find their session; both players of a session point at the same id until it ends.
        /// </summary>
        private readonly Dictionary<NetworkConnectionToClient, uint> _playerToSession = new Dictionary<NetworkConnectionToClient, uint>();
        /// <summary>
        /// Latest inventory snapshot uploaded by each client, keyed by the player's netId; balance
        /// checks prefer these over the server-side DatabaseController.
        /// </summary>
        private readonly Dictionary<uint, TradeInventorySnapshot> _serverInventories = new Dictionary<uint, TradeInventorySnapshot>();
        
        // Bekleyen Davetler (TargetNetId -> SenderNetId)
        private readonly Dictionary<uint, uint> _pendingInvitations = new Dictionary<uint, uint>();
        /// <summary>
        /// Pre-incremented before use, so the first session gets id 1.
        /// </summary>
        private uint _sessionCounter = 0;

        // --- İSTEMCİ TARAFI (CLIENT STATE) ---
        public uint CurrentPartnerNetId { get; private set; }
        /// <summary>
        /// These client-side fields describe the one trade the local player can be in;
        /// ClientResetTradeState returns them all to defaults.
        /// </summary>
        public string CurrentPartnerName { get; private set; }
        public bool IsTradeActive { get; private set; } = false;
        
        /// <summary>
        /// Both ready flags fall back to false whenever either offer changes, on both the client
        /// and the server.
        /// </summary>
        public bool IsLocalReady { get; private set; }
        public bool IsPartnerReady { get; private set; }
        /// <summary>
        /// Replaced with a clone on each local edit, so later changes by the caller to the passed
        /// offer do not alter what was sent.
        /// </summary>
        public TradeOffer LocalOffer { get; private set; } = new TradeOffer();
        public TradeOffer PartnerOffer { get; private set; } = new TradeOffer();
        /// <summary>
        /// Decides on the client whether a completed trade also removes one ticket from the local
        /// database; it is set true only when sending an invitation and false when responding or
        /// resetting.
        /// </summary>
        public bool IsInitiator { get; set; } // Takası başlatan oyuncu mü?

        /// <summary>
        /// Enforces one instance when a second copy is loaded, for example by a scene containing
        /// its own TradeManager.
        /// </summary>
        private void Awake()
        {
            // Destroy is not allowed outside play mode, so edit-mode duplicates are removed with
            // DestroyImmediate instead.
            if (_instance != null && _instance != this)
            {
                if (UnityEngine.Application.isPlaying) UnityEngine.Object.Destroy(gameObject);
                else UnityEngine.Object.DestroyImmediate(gameObject);
                return;
            }
            _instance = this;
            if (UnityEngine.Application.isPlaying)
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Server-only watchdog that ends any open session whose players vanished, moved apart or
        /// sank, checked every frame.
        /// </summary>
        private void Update()
        {
            if (!NetworkServer.active) return;

            if (_serverSessions.Count > 0)
            {
                // Ids are gathered first and cancelled after the loop, because
                // ServerCancelSessionById removes entries from _serverSessions and modifying a
                // Dictionary during its own foreach throws.
                List<uint> sessionsToCancel = null;
                foreach (var kvp in _serverSessions)
                {
                    var s = kvp.Value;
                    // Sessions in the swap countdown are left to the coroutine, which repeats
                    // these same checks itself after its wait.
                    if (s.IsSwapping) continue; // Atomik takas sürüyorsa dokunma

                    // Denetim: Mesafe ve Ölüm Kontrolü
                    if (s.PlayerA == null || s.PlayerB == null || s.PlayerA.gameObject == null || s.PlayerB.gameObject == null)
                    {
                        if (sessionsToCancel == null) sessionsToCancel = new List<uint>();
                        sessionsToCancel.Add(s.SessionId);
                        continue;
                    }

                    // Positions are compared in 2D, so the z coordinate is ignored; a session
                    // survives while the gap is at most MaxTradeDistance.
                    float dist = Vector2.Distance(s.PlayerA.transform.position, s.PlayerB.transform.position);
                    if (dist > MaxTradeDistance)
                    {
                        if (sessionsToCancel == null) sessionsToCancel = new List<uint>();
                        sessionsToCancel.Add(s.SessionId);
                        continue;
                    }

                    // Oyunculardan biri veya her ikisi öldüyse anında iptal et (Gemi battığı için dolabı kapat)
                    if (s.PlayerA.Hp <= 0 || s.PlayerB.Hp <= 0)
                    {
                        if (sessionsToCancel == null) sessionsToCancel = new List<uint>();
                        sessionsToCancel.Add(s.SessionId);
                    }
                }

                // The list stays null when nothing needs cancelling, so a quiet frame allocates
                // nothing.
                if (sessionsToCancel != null)
                {
                    foreach (var sid in sessionsToCancel)
                    {
                        ServerCancelSessionById(sid, "Mesafe sınırı aşıldığı veya oyuncu ayrıldığı için ticaret iptal edildi.");
                    }
                }
            }
        }

        // ==========================================================
        // GELİŞTİRİLMİŞ İSTEMCİ-TARAFI ARAYÜZ KONTROLLERİ
        // ==========================================================

        /// <summary>
        /// Sağ Tık veya Target butonlarından çağrılır. Hedef oyuncuya takas daveti gönderir.
        /// </summary>
        public void SendTradeInvitation(Player targetPlayer)
        {
            // Client-side checks here only spare a round trip; the server repeats the ticket,
            // target and distance checks in ServerHandleSendTradeInvite.
            if (targetPlayer == null)
            {
                ShowClientNotice(TradeLocalizer.Get("trade.select_target"));
                return;
            }

            Player localPlayer = GetLocalPlayer();
            if (localPlayer == null)
            {
                ShowClientNotice(TradeLocalizer.Get("trade.select_target"));
                return;
            }

            // Ticaret Bileti kontrolü
            DatabaseController db = TradeItemHelper.GetClientDatabase(localPlayer);
            // A missing client database is treated the same as holding zero tickets.
            if (db == null || (long)db.TradeItem <= 0)
            {
                ShowClientNotice(TradeLocalizer.Get("trade.no_ticket"));
                return;
            }

            // İstemci tarafında mesafe kontrolü
            float dist = Vector2.Distance(localPlayer.transform.position, targetPlayer.transform.position);
            if (dist > MaxTradeDistance)
            {
                ShowClientNotice(TradeLocalizer.Get("trade.too_far"));
                return;
            }

            // Marks this client as the initiator; the server in turn makes the sender PlayerA, the
            // side whose ticket is consumed.
            IsInitiator = true;
            // The snapshot command goes out before the invite command so the server's ticket check
            // can read a current balance.
            SyncLocalInventoryToServer(localPlayer);
            localPlayer.CmdSendTradeInvite(targetPlayer.netId);
            
            ShowClientNotice(TradeLocalizer.Get("trade.invite_sent", targetPlayer.Name));
        }

        public void RespondInvitation(uint senderNetId, bool accept)
        {
            // The responder is never the initiator, and this also runs for declines, including
            // automatic ones.
            IsInitiator = false;
            Player localPlayer = GetLocalPlayer();
            if (localPlayer != null)
            {
                SyncLocalInventoryToServer(localPlayer);
                localPlayer.CmdRespondTradeInvite(senderNetId, accept);
            }
        }

        /// <summary>
        /// Edits only the local player's half; the server stores it as OfferA or OfferB by sender
        /// and resets both ready flags.
        /// </summary>
        public void UpdateLocalOffer(TradeOffer offer)
        {
            LocalOffer = offer.Clone();
            IsLocalReady = false; // Teklif değiştiğinde onay sıfırlanır
            
            Player localPlayer = GetLocalPlayer();
            if (localPlayer != null)
            {
                SyncLocalInventoryToServer(localPlayer);
                string json = JsonUtility.ToJson(LocalOffer);
                localPlayer.CmdUpdateTradeOffer(json);
            }
        }

        /// <summary>
        /// Sets the local flag at once, before the server confirms it; the server starts the swap
        /// when it sees both flags true.
        /// </summary>
        public void SetLocalReadyState(bool ready)
        {
            IsLocalReady = ready;
            Player localPlayer = GetLocalPlayer();
            if (localPlayer != null)
            {
                SyncLocalInventoryToServer(localPlayer);
                localPlayer.CmdSetTradeReady(ready);
            }
        }

        /// <summary>
        /// Clears local state and closes the window without waiting for the server; the server's
        /// later TargetTradeCancelled then runs the same reset again.
        /// </summary>
        public void CancelTradeSession()
        {
            Player localPlayer = GetLocalPlayer();
            if (localPlayer != null)
            {
                localPlayer.CmdCancelTradeSession();
            }
            // Runs even when no local player is found, so the UI still closes.
            ClientResetTradeState();
            TradeUIController.Instance.CloseTradeWindow();
        }

        // --- ENVANTER VE VERİ EŞLEŞTİRME FONKSİYONLARI ---
        public void ServerSyncPlayerInventory(Player player, string snapshotJson)
        {
            // Bad or empty JSON is dropped silently and the player's previous snapshot, if any,
            // stays in use.
            if (!NetworkServer.active || player == null || string.IsNullOrEmpty(snapshotJson)) return;
            try
            {
                TradeInventorySnapshot snapshot = JsonUtility.FromJson<TradeInventorySnapshot>(snapshotJson);
                if (snapshot != null)
                {
                    // Overwrites any earlier snapshot, so the last upload wins.
                    _serverInventories[player.netId] = snapshot;
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a snapshot from the client's database and uploads it; does nothing when no client
        /// database is found.
        /// </summary>
        private void SyncLocalInventoryToServer(Player localPlayer)
        {
            if (localPlayer == null) return;
            DatabaseController db = TradeItemHelper.GetClientDatabase(localPlayer);
            if (db != null)
            {
                string json = TradeItemHelper.CreateSnapshotJson(db);
                localPlayer.CmdSyncTradeInventory(json);
            }
        }

        private bool ServerHasPlayerInventory(Player player)
        {
            // True when either a snapshot or a server-side DatabaseController exists; it does not
            // check that any balance is positive.
            return player != null && (_serverInventories.ContainsKey(player.netId) || player.DatabaseController != null);
        }

        private long ServerGetPlayerBalance(Player player, string itemKey)
        {
            if (player == null) return 0;
            // Snapshot first, then the DatabaseController, then 0, so a player with neither looks
            // like one holding nothing.
            if (_serverInventories.TryGetValue(player.netId, out TradeInventorySnapshot snapshot) && snapshot != null)
            {
                return snapshot.GetBalance(itemKey);
            }
            if (player.DatabaseController != null)
            {
                return TradeItemHelper.GetItemBalance(player.DatabaseController, itemKey);
            }
            return 0;
        }

        /// <summary>
        /// Applies a signed change to the server's view of a player's balance; a negative delta
        /// removes, a positive one adds.
        /// </summary>
        private void ServerModifyPlayerBalance(Player player, string itemKey, long delta)
        {
            if (player == null) return;
            
            // Sunucudaki envanter görüntüsünü güncelle
            if (_serverInventories.TryGetValue(player.netId, out TradeInventorySnapshot snapshot) && snapshot != null)
            {
                snapshot.ModifyBalance(itemKey, delta);
            }

            // İstemci aktif değilse (yalnızca sunucu) veritabanını da anında güncelle
            if (player.DatabaseController != null && !NetworkClient.active)
            {
                // Writes through to the database only when no client runs in this process; with a
                // local client active, the database change is made by ClientHandleTradeCompleted
                // on each client instead.
                TradeItemHelper.ModifyItemBalance(player.DatabaseController, itemKey, delta);
            }
        }

        // ==========================================================
        // SUNUCU TARAFI (SERVER HANDLERS)
        // ==========================================================

        public void ServerHandleSendTradeInvite(Player sender, uint targetNetId)
        {
            if (!NetworkServer.active || sender == null) return;

            // Envanter kontrolü
            if (ServerHasPlayerInventory(sender) && ServerGetPlayerBalance(sender, "TradeItem") <= 0)
            {
                // The ticket check only rejects when an inventory is known; with no snapshot and
                // no database, the invite is allowed to proceed.
                sender.TargetTradeCancelled(sender.connectionToClient, "Ticaret Biletiniz bulunmuyor!");
                return;
            }

            // The target must be a spawned identity with a living Player component other than the
            // sender.
            if (!NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity targetIdentity) || targetIdentity == null)
            {
                sender.TargetTradeCancelled(sender.connectionToClient, "Hedef oyuncu bulunamadı.");
                return;
            }
            Player targetPlayer = targetIdentity.GetComponent<Player>();
            if (targetPlayer == null || targetPlayer == sender || targetPlayer.Hp <= 0)
            {
                sender.TargetTradeCancelled(sender.connectionToClient, "Geçersiz hedef oyuncu.");
                return;
            }

            float dist = Vector2.Distance(sender.transform.position, targetPlayer.transform.position);
            if (dist > MaxTradeDistance)
            {
                sender.TargetTradeCancelled(sender.connectionToClient, "Hedef oyuncu çok uzakta.");
                return;
            }

            // Keyed by target, so a newer invitation to the same player replaces the older one and
            // only the latest sender can be accepted.
            _pendingInvitations[targetPlayer.netId] = sender.netId;
            targetPlayer.TargetReceiveTradeInvite(targetPlayer.connectionToClient, sender.Name, sender.netId);
        }

        public void ServerHandleRespondTradeInvite(Player responder, uint senderNetId, bool accept)
        {
            if (!NetworkServer.active || responder == null) return;

            // The response must name the sender stored for this responder; a replaced or already
            // answered invitation fails here.
            if (!_pendingInvitations.TryGetValue(responder.netId, out uint validSenderId) || validSenderId != senderNetId)
            {
                responder.TargetTradeCancelled(responder.connectionToClient, "Geçersiz veya süresi dolmuş ticaret daveti.");
                return;
            }

            // Removed before the remaining checks, so each invitation can be answered only once
            // even if a later check fails.
            _pendingInvitations.Remove(responder.netId);

            if (!NetworkServer.spawned.TryGetValue(senderNetId, out NetworkIdentity senderIdentity) || senderIdentity == null)
            {
                responder.TargetTradeCancelled(responder.connectionToClient, "Davet gönderen oyuncu oyundan ayrıldı.");
                return;
            }
            Player sender = senderIdentity.GetComponent<Player>();
            // A spawned identity without a Player component ends the response silently; the
            // invitation has already been consumed.
            if (sender == null) return;

            if (!accept)
            {
                sender.TargetTradeCancelled(sender.connectionToClient, responder.Name + " ticaret teklifini reddetti.");
                return;
            }

            float dist = Vector2.Distance(sender.transform.position, responder.transform.position);
            if (dist > MaxTradeDistance)
            {
                sender.TargetTradeCancelled(sender.connectionToClient, "Oyuncular çok uzakta, ticaret başlatılamadı.");
                responder.TargetTradeCancelled(responder.connectionToClient, "Oyuncular çok uzakta, ticaret başlatılamadı.");
                return;
            }

            // Envanter kontrolü
            if (ServerHasPlayerInventory(sender) && ServerGetPlayerBalance(sender, "TradeItem") <= 0)
            {
                sender.TargetTradeCancelled(sender.connectionToClient, "Ticaret biletiniz yok.");
                responder.TargetTradeCancelled(responder.connectionToClient, "Teklif sahibi ticaret biletine sahip değil.");
                return;
            }

            // Example: with _sessionCounter at 4, this session gets id 5 and the counter is left
            // at 5.
            uint sessionId = ++_sessionCounter;
            TradeSession session = new TradeSession
            {
                SessionId = sessionId,
                PlayerA = sender,
                PlayerB = responder,
                OfferA = new TradeOffer(),
                OfferB = new TradeOffer(),
                StartTime = UnityEngine.Time.time,
                ReadyA = false,
                ReadyB = false,
                IsSwapping = false
            };

            // Players without a connection are still stored in the session but cannot be found
            // through _playerToSession, so their commands never reach this session.
            _serverSessions[sessionId] = session;
            if (sender.connectionToClient != null) _playerToSession[sender.connectionToClient] = sessionId;
            if (responder.connectionToClient != null) _playerToSession[responder.connectionToClient] = sessionId;

            // Each side receives the other's netId and name, which ClientHandleOpenTradeWindow
            // stores as the current partner.
            sender.TargetOpenTradeWindow(sender.connectionToClient, responder.netId, responder.Name);
            responder.TargetOpenTradeWindow(responder.connectionToClient, sender.netId, sender.Name);
        }

        public void ServerHandleUpdateTradeOffer(Player sender, string offerJson)
        {
            if (!NetworkServer.active || sender == null) return;
            // Commands from players outside a session, or during the swap countdown, are ignored
            // without any reply.
            if (!TryGetSessionForPlayer(sender, out TradeSession session)) return;
            // Offers are frozen while the swap runs, so the coroutine moves exactly what both
            // players agreed to.
            if (session.IsSwapping) return;

            TradeOffer newOffer;
            try
            {
                newOffer = JsonUtility.FromJson<TradeOffer>(offerJson);
            }
            catch
            {
                return;
            }

            if (sender == session.PlayerA)
            {
                // A JSON "null" or empty result becomes an empty offer rather than a null that the
                // swap would later iterate.
                session.OfferA = newOffer ?? new TradeOffer();
            }
            else
            {
                session.OfferB = newOffer ?? new TradeOffer();
            }

            // Any change to either offer withdraws both approvals, so neither player can be held
            // to terms they did not see.
            session.ReadyA = false;
            session.ReadyB = false;

            Player partner = (sender == session.PlayerA) ? session.PlayerB : session.PlayerA;
            if (partner != null && partner.connectionToClient != null)
            {
                // The partner receives the sender's raw JSON rather than a re-serialized copy, and
                // both clients are told that readiness has been cleared.
                partner.TargetUpdatePartnerOffer(partner.connectionToClient, offerJson);
                partner.TargetPartnerTradeReady(partner.connectionToClient, false);
            }
            if (sender.connectionToClient != null)
            {
                sender.TargetPartnerTradeReady(sender.connectionToClient, false);
            }
        }

        public void ServerHandleSetTradeReady(Player sender, bool isReady)
        {
            if (!NetworkServer.active || sender == null) return;
            // Same session and countdown guards as offer updates, so a ready toggle during the
            // swap cannot undo it.
            if (!TryGetSessionForPlayer(sender, out TradeSession session)) return;
            if (session.IsSwapping) return;

            if (sender == session.PlayerA)
            {
                session.ReadyA = isReady;
            }
            else
            {
                session.ReadyB = isReady;
            }

            Player partner = (sender == session.PlayerA) ? session.PlayerB : session.PlayerA;
            if (partner != null && partner.connectionToClient != null)
            {
                partner.TargetPartnerTradeReady(partner.connectionToClient, isReady);
            }

            // --- ATOMİK TAKAS TETİĞİ ---
            if (session.ReadyA && session.ReadyB)
            {
                // Starting the coroutine sets IsSwapping, and the guard above then rejects further
                // ready toggles, so one session starts the swap only once.
                StartCoroutine(ServerExecuteAtomicSwapRoutine(session));
            }
        }

        /// <summary>
        /// Takası kilitler, 1 sn sonra sunucu verilerini kontrol edip
        /// takası gerçekleştirir.
        /// </summary>
        private IEnumerator ServerExecuteAtomicSwapRoutine(TradeSession session)
        {
            // Update and the offer and ready handlers skip the session from here on, while
            // explicit cancels and disconnects can still remove it.
            session.IsSwapping = true;

            // The one-second pause gives either player a last chance to cancel before anything
            // moves.
            yield return new UnityEngine.WaitForSeconds(1f); // Geri sayım kilidi

            // A session cancelled during the wait is no longer in the dictionary, so nothing is
            // transferred.
            if (!_serverSessions.ContainsKey(session.SessionId)) yield break; // İptal edildiyse çık

            // 1. Son Durum Denetimleri
            if (session.PlayerA == null || session.PlayerB == null || session.PlayerA.gameObject == null || session.PlayerB.gameObject == null ||
                session.PlayerA.connectionToClient == null || session.PlayerB.connectionToClient == null)
            {
                ServerCancelSessionById(session.SessionId, "Takas anında bir oyuncu oyundan ayrıldı.");
                yield break;
            }

            if (session.PlayerA.Hp <= 0 || session.PlayerB.Hp <= 0)
            {
                ServerCancelSessionById(session.SessionId, "Gemi battığı için takas iptal edildi.");
                yield break;
            }

            float distance = Vector2.Distance(session.PlayerA.transform.position, session.PlayerB.transform.position);
            if (distance > MaxTradeDistance)
            {
                ServerCancelSessionById(session.SessionId, "Mesafe sınırı aşıldığı için takas iptal edildi.");
                yield break;
            }

            // 2. Bakiye ve Eşya Kontrolleri
            if (!ServerHasPlayerInventory(session.PlayerA) || !ServerHasPlayerInventory(session.PlayerB))
            {
                // Both players need some inventory source, otherwise every balance would read as 0
                // without this distinct message.
                ServerCancelSessionById(session.SessionId, "Envanter verisi okunamadı.");
                yield break;
            }

            // Quick check of PlayerA's currencies and ticket; the per-key totals built next repeat
            // it together with the items.
            if (ServerGetPlayerBalance(session.PlayerA, "Gold") < session.OfferA.Gold ||
                ServerGetPlayerBalance(session.PlayerA, "Pearl") < session.OfferA.Pearl ||
                ServerGetPlayerBalance(session.PlayerA, "TradeItem") < 1)
            {
                ServerCancelSessionById(session.SessionId, session.PlayerA.Name + " envanterinde gerekli para veya Ticaret Bileti bulunamadı.");
                yield break;
            }

            // Eşya miktarı kontrolü
            Dictionary<string, long> reqA = new Dictionary<string, long>
            {
                { "Gold", Math.Max(0L, session.OfferA.Gold) },
                { "Pearl", Math.Max(0L, session.OfferA.Pearl) },
                { "TradeItem", 1 }
            };
            // Entries are summed per key so duplicates cannot each pass alone; example: OfferA
            // with Gold 100 and items Rope x3 and Rope x2 gives requirements Gold 100, Pearl 0,
            // TradeItem 1, Rope 5, and an item whose key is "Gold" adds to the Gold total.
            foreach (var item in session.OfferA.Items)
            {
                if (item.Quantity > 0)
                {
                    if (!reqA.ContainsKey(item.ItemKey)) reqA[item.ItemKey] = 0;
                    reqA[item.ItemKey] += item.Quantity;
                }
            }
            // Stops at the first key the player is short of and names that item in the cancel
            // message.
            foreach (var req in reqA)
            {
                if (ServerGetPlayerBalance(session.PlayerA, req.Key) < req.Value)
                {
                    ServerCancelSessionById(session.SessionId, session.PlayerA.Name + " oyuncusunda yeterli " + TradeItemHelper.GetItemDisplayName(req.Key) + " bulunamadı.");
                    yield break;
                }
            }

            // PlayerB pays no ticket, so its requirements hold only currencies and items.
            if (ServerGetPlayerBalance(session.PlayerB, "Gold") < session.OfferB.Gold ||
                ServerGetPlayerBalance(session.PlayerB, "Pearl") < session.OfferB.Pearl)
            {
                ServerCancelSessionById(session.SessionId, session.PlayerB.Name + " envanterinde gerekli para bulunamadı.");
                yield break;
            }

            Dictionary<string, long> reqB = new Dictionary<string, long>
            {
                { "Gold", Math.Max(0L, session.OfferB.Gold) },
                { "Pearl", Math.Max(0L, session.OfferB.Pearl) }
            };
            // Same aggregation as for PlayerA; zero or negative quantities add nothing.
            foreach (var item in session.OfferB.Items)
            {
                if (item.Quantity > 0)
                {
                    if (!reqB.ContainsKey(item.ItemKey)) reqB[item.ItemKey] = 0;
                    reqB[item.ItemKey] += item.Quantity;
                }
            }
            foreach (var req in reqB)
            {
                if (ServerGetPlayerBalance(session.PlayerB, req.Key) < req.Value)
                {
                    ServerCancelSessionById(session.SessionId, session.PlayerB.Name + " oyuncusunda yeterli " + TradeItemHelper.GetItemDisplayName(req.Key) + " bulunamadı.");
                    yield break;
                }
            }

            // --- ATOMİK TRANSFERLER ---
            
            // 1. Ticaret Biletini tüket (TradeItem - 1)
            ServerModifyPlayerBalance(session.PlayerA, "TradeItem", -1);

            // Altın ve inci transferleri
            if (session.OfferA.Gold > 0)
            {
                // Transfers run only after every check has passed, with no yield between them, so
                // no other frame can observe half a swap; each amount leaves one side and is added
                // to the other.
                ServerModifyPlayerBalance(session.PlayerA, "Gold", -session.OfferA.Gold);
                ServerModifyPlayerBalance(session.PlayerB, "Gold", session.OfferA.Gold);
            }
            if (session.OfferB.Gold > 0)
            {
                ServerModifyPlayerBalance(session.PlayerB, "Gold", -session.OfferB.Gold);
                ServerModifyPlayerBalance(session.PlayerA, "Gold", session.OfferB.Gold);
            }

            if (session.OfferA.Pearl > 0)
            {
                ServerModifyPlayerBalance(session.PlayerA, "Pearl", -session.OfferA.Pearl);
                ServerModifyPlayerBalance(session.PlayerB, "Pearl", session.OfferA.Pearl);
            }
            if (session.OfferB.Pearl > 0)
            {
                ServerModifyPlayerBalance(session.PlayerB, "Pearl", -session.OfferB.Pearl);
                ServerModifyPlayerBalance(session.PlayerA, "Pearl", session.OfferB.Pearl);
            }

            // Eşyalar A -> B
            foreach (var item in session.OfferA.Items)
            {
                if (item.Quantity > 0)
                {
                    ServerModifyPlayerBalance(session.PlayerA, item.ItemKey, -item.Quantity);
                    ServerModifyPlayerBalance(session.PlayerB, item.ItemKey, item.Quantity);
                }
            }

            // Eşyalar B -> A
            foreach (var item in session.OfferB.Items)
            {
                if (item.Quantity > 0)
                {
                    ServerModifyPlayerBalance(session.PlayerB, item.ItemKey, -item.Quantity);
                    ServerModifyPlayerBalance(session.PlayerA, item.ItemKey, item.Quantity);
                }
            }

            // 5. Her iki oyuncuya sonucu bildir
            string receivedJsonA = JsonUtility.ToJson(session.OfferA); // A'dan B'ye giden
            // Each player receives the other side's offer as what it gained and its own as what it
            // gave, matching ClientHandleTradeCompleted(received, given).
            string receivedJsonB = JsonUtility.ToJson(session.OfferB); // B'den A'ya giden

            // Each client applies these amounts to its own database, and that keeps it in step
            // with the server snapshot changed above.
            if (session.PlayerA.connectionToClient != null)
                session.PlayerA.TargetTradeCompleted(session.PlayerA.connectionToClient, receivedJsonB, receivedJsonA);

            if (session.PlayerB.connectionToClient != null)
                session.PlayerB.TargetTradeCompleted(session.PlayerB.connectionToClient, receivedJsonA, receivedJsonB);

            // 6. Temizlik
            if (session.PlayerA?.connectionToClient != null)
                _playerToSession.Remove(session.PlayerA.connectionToClient);

            if (session.PlayerB?.connectionToClient != null)
                _playerToSession.Remove(session.PlayerB.connectionToClient);

            // The session is removed last, after both lookup entries, which ends the trade without
            // sending a cancel message.
            _serverSessions.Remove(session.SessionId);
        }

        /// <summary>
        /// Unlike offer and ready commands, a cancel is accepted during the swap countdown, and the
        /// coroutine then finds the session gone.
        /// </summary>
        public void ServerHandleCancelTradeSession(Player sender)
        {
            if (!NetworkServer.active || sender == null) return;
            if (!TryGetSessionForPlayer(sender, out TradeSession session)) return;

            string cancelMsg = sender.Name + " ticareti iptal etti.";
            // The cancelling player's name goes into the message that both players receive.
            ServerCancelSessionById(session.SessionId, cancelMsg);
        }

        /// <summary>
        /// Looks the session up by connection, so it works even after the Player object is gone.
        /// </summary>
        public void OnPlayerDisconnected(NetworkConnectionToClient conn)
        {
            if (conn == null) return;
            if (_playerToSession.TryGetValue(conn, out uint sessionId))
            {
                ServerCancelSessionById(sessionId, "Diğer oyuncunun bağlantısı kesildi.");
            }
        }

        /// <summary>
        /// Shared exit for every cancel path; an unknown or already removed id is a no-op, so
        /// overlapping cancels are harmless.
        /// </summary>
        private void ServerCancelSessionById(uint sessionId, string reason)
        {
            // Each player with a live connection is told the reason and unmapped; one without a
            // connection is skipped, and the session is removed either way.
            if (!_serverSessions.TryGetValue(sessionId, out TradeSession session)) return;

            if (session.PlayerA?.connectionToClient != null)
            {
                session.PlayerA.TargetTradeCancelled(session.PlayerA.connectionToClient, reason);
                _playerToSession.Remove(session.PlayerA.connectionToClient);
            }

            if (session.PlayerB?.connectionToClient != null)
            {
                session.PlayerB.TargetTradeCancelled(session.PlayerB.connectionToClient, reason);
                _playerToSession.Remove(session.PlayerB.connectionToClient);
            }

            _serverSessions.Remove(sessionId);
        }

        /// <summary>
        /// Succeeds only when the player's connection maps to an id that still has a session, so a
        /// stale mapping returns false.
        /// </summary>
        private bool TryGetSessionForPlayer(Player player, out TradeSession session)
        {
            session = null;
            if (player == null || player.connectionToClient == null) return false;
            if (_playerToSession.TryGetValue(player.connectionToClient, out uint sid))
            {
                return _serverSessions.TryGetValue(sid, out session);
            }
            return false;
        }

        // ==========================================================
        // İSTEMCİ-TARAFI GELEN RPC İŞLEYİCİLERİ (CLIENT HANDLERS)
        // ==========================================================

        public void ClientHandleReceiveTradeInvite(string inviterName, uint inviterNetId)
        {
            // Ayarlar: Otomatik ticaret reddi aktifse veya ayarlardaki flag true ise
            bool autoDecline = PlayerPrefs.GetInt("AutoDeclineTrade", 0) == 1;
            // Either the stored preference or the live settings flag declines at once, without
            // showing the prompt.
            if (autoDecline || (CanvasController.Instance != null && CanvasController.Instance.SettingsAutoDeclineTrade_bool))
            {
                RespondInvitation(inviterNetId, false);
                return;
            }

            // Any invitation shown marks this client as the non-initiator.
            IsInitiator = false;
            TradeUIController.Instance.ShowInvitationPrompt(inviterName, inviterNetId);
        }

        /// <summary>
        /// Called on both clients when the server creates the session; offers and ready flags start
        /// empty and false for a new trade.
        /// </summary>
        public void ClientHandleOpenTradeWindow(uint partnerNetId, string partnerName)
        {
            CurrentPartnerNetId = partnerNetId;
            CurrentPartnerName = partnerName;
            IsTradeActive = true;

            IsLocalReady = false;
            IsPartnerReady = false;
            LocalOffer = new TradeOffer();
            PartnerOffer = new TradeOffer();

            TradeUIController.Instance.CloseInvitationPrompt();
            TradeUIController.Instance.OpenTradeWindow(partnerNetId, partnerName);
        }

        /// <summary>
        /// An unparsable offer is shown as an empty one instead of leaving the previous one on
        /// screen.
        /// </summary>
        public void ClientHandleUpdatePartnerOffer(string offerJson)
        {
            try
            {
                PartnerOffer = JsonUtility.FromJson<TradeOffer>(offerJson);
            }
            catch
            {
                PartnerOffer = new TradeOffer();
            }

            // Mirrors the server, which clears both ready flags on any offer change.
            IsPartnerReady = false;
            IsLocalReady = false;

            TradeUIController.Instance.UpdatePartnerOfferUI(PartnerOffer);
            TradeUIController.Instance.UpdatePartnerReadyUI(false);
            TradeUIController.Instance.UpdateLocalReadyUI(false);
        }

        public void ClientHandlePartnerTradeReady(bool isReady)
        {
            IsPartnerReady = isReady;
            TradeUIController.Instance.UpdatePartnerReadyUI(isReady);
        }

        /// <summary>
        /// Applies the finished trade to the local database, logs it and closes the window;
        /// receivedJson is what the partner gave, givenJson what this player gave.
        /// </summary>
        public void ClientHandleTradeCompleted(string receivedJson, string givenJson)
        {
            TradeOffer received = null;
            TradeOffer given = null;

            // A missing or unparsable side stays null, so it is neither applied nor described.
            try
            {
                if (!string.IsNullOrEmpty(receivedJson))
                {
                    received = JsonUtility.FromJson<TradeOffer>(receivedJson);
                }
                if (!string.IsNullOrEmpty(givenJson))
                {
                    given = JsonUtility.FromJson<TradeOffer>(givenJson);
                }
            }
            catch { }

            // Without a client database, balances are left untouched, but the notices and reset
            // below still run.
            DatabaseController clientDb = TradeItemHelper.GetClientDatabase(GetLocalPlayer());
            if (clientDb != null)
            {
                // Verilen ve alınanları yerel veritabanına uygula
                if (given != null)
                {
                    if (given.Gold > 0)
                        TradeItemHelper.ModifyItemBalance(clientDb, "Gold", -given.Gold);
                    if (given.Pearl > 0)
                        TradeItemHelper.ModifyItemBalance(clientDb, "Pearl", -given.Pearl);
                    if (given.Items != null)
                    {
                        foreach (var item in given.Items)
                        {
                            if (item != null && item.Quantity > 0)
                                TradeItemHelper.ModifyItemBalance(clientDb, item.ItemKey, -item.Quantity);
                        }
                    }
                }

                if (received != null)
                {
                    if (received.Gold > 0)
                        TradeItemHelper.ModifyItemBalance(clientDb, "Gold", received.Gold);
                    if (received.Pearl > 0)
                        TradeItemHelper.ModifyItemBalance(clientDb, "Pearl", received.Pearl);
                    if (received.Items != null)
                    {
                        foreach (var item in received.Items)
                        {
                            if (item != null && item.Quantity > 0)
                                TradeItemHelper.ModifyItemBalance(clientDb, item.ItemKey, item.Quantity);
                        }
                    }
                }

                // The server deducts the ticket from the sender, so the client that sent the
                // invitation removes one locally, and only if it still holds any.
                if (IsInitiator && (long)clientDb.TradeItem > 0)
                {
                    TradeItemHelper.ModifyItemBalance(clientDb, "TradeItem", -1);
                }

                // Pushes the changed local balances through the database's own client update.
                clientDb.UpdateDataClient();
            }

            // Arayüze bildir & Log kaydı ekle
            string nameStr = !string.IsNullOrEmpty(CurrentPartnerName) ? CurrentPartnerName : "Captain";
            // Partner name falls back to "Captain" when the state was already cleared.
            string giveStr = FormatTradeOfferForLogbook(given);
            string takeStr = FormatTradeOfferForLogbook(received);
            string detailedNotice = TradeLocalizer.Get("trade.logbook_entry", nameStr, giveStr, takeStr);

            ShowClientNotice(TradeLocalizer.Get("trade.completed_msg"));
            ShowClientNotice(detailedNotice);
            ClientResetTradeState();
            TradeUIController.Instance.CloseTradeWindow();
        }

        /// <summary>
        /// Produces a comma-separated summary of an offer for the logbook, or the localized
        /// "nothing" text when nothing positive is offered.
        /// </summary>
        private static string FormatTradeOfferForLogbook(TradeOffer offer)
        {
            if (offer == null) return TradeLocalizer.Get("trade.nothing");

            List<string> parts = new List<string>();
            if (offer.Gold > 0)
            {
                // N0 groups digits by the current culture; where that uses commas, 12345 becomes
                // "12,345" and the Replace turns it into "12.345".
                parts.Add(string.Format("{0:N0} {1}", offer.Gold, TradeItemHelper.GetItemDisplayName("Gold")).Replace(',', '.'));
            }
            if (offer.Pearl > 0)
            {
                parts.Add(string.Format("{0:N0} {1}", offer.Pearl, TradeItemHelper.GetItemDisplayName("Pearl")).Replace(',', '.'));
            }
            if (offer.Items != null && offer.Items.Count > 0)
            {
                // Aggregate identical items to clean log output
                List<string> uniqueKeys = new List<string>();
                // uniqueKeys keeps keys in first-seen order for output, while qtyMap sums them;
                // example: Rope 2, Net 1, Rope 3 gives "5 Rope, 1 Net" with display names.
                Dictionary<string, long> qtyMap = new Dictionary<string, long>();
                foreach (TradeItemEntry item in offer.Items)
                {
                    if (item == null || string.IsNullOrEmpty(item.ItemKey) || item.Quantity <= 0) continue;
                    if (!qtyMap.ContainsKey(item.ItemKey))
                    {
                        qtyMap[item.ItemKey] = 0;
                        uniqueKeys.Add(item.ItemKey);
                    }
                    qtyMap[item.ItemKey] += item.Quantity;
                }

                foreach (string key in uniqueKeys)
                {
                    long qty = qtyMap[key];
                    parts.Add(string.Format("{0:N0} {1}", qty, TradeItemHelper.GetItemDisplayName(key)).Replace(',', '.'));
                }
            }

            // Reached when gold, pearls and every item are zero or invalid.
            if (parts.Count <= 0) return TradeLocalizer.Get("trade.nothing");
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Closes both the window and any pending invitation prompt, since a cancel can arrive
        /// before a session exists, for example after a rejected invite.
        /// </summary>
        public void ClientHandleTradeCancelled(string reason)
        {
            // An empty reason is passed as "" so the localized prefix still gets its argument.
            string msg = string.IsNullOrEmpty(reason) ? TradeLocalizer.Get("trade.cancelled_prefix", "") : TradeLocalizer.Get("trade.cancelled_prefix", reason);
            ShowClientNotice(msg);
            ClientResetTradeState();
            TradeUIController.Instance.CloseTradeWindow();
            TradeUIController.Instance.CloseInvitationPrompt();
        }

        /// <summary>
        /// Restores every client-side field to its starting value, including IsInitiator, so the
        /// next trade starts clean.
        /// </summary>
        private void ClientResetTradeState()
        {
            IsTradeActive = false;
            CurrentPartnerNetId = 0;
            CurrentPartnerName = "";
            IsLocalReady = false;
            IsPartnerReady = false;
            IsInitiator = false;
            LocalOffer = new TradeOffer();
            PartnerOffer = new TradeOffer();
        }

        /// <summary>
        /// Looks for the local player in order: Mirror's localPlayer, the canvas references, then a
        /// scene search for isLocalPlayer, and lastly the first Player found, or null when there is
        /// none.
        /// </summary>
        private Player GetLocalPlayer()
        {
            if (NetworkClient.localPlayer != null)
            {
                return NetworkClient.localPlayer.GetComponent<Player>();
            }
            if (CanvasController.Instance != null)
            {
                // PPlayerC is tried before the Player GameObject reference.
                if (CanvasController.Instance.PPlayerC != null) return CanvasController.Instance.PPlayerC;
                if (CanvasController.Instance.Player != null)
                {
                    return CanvasController.Instance.Player.GetComponent<Player>();
                }
            }
            // FindObjectsOfType scans the whole scene, so this fallback is the slow path.
            Player[] all = UnityEngine.Object.FindObjectsOfType<Player>();
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i] != null && all[i].isLocalPlayer) return all[i];
            }
            // With no local player flagged, the first Player in the search result is returned.
            if (all.Length == 0) return null;
            return all[0];
        }
 
        /// <summary>
        /// Bilgilendirme mesajlarını CanvasController.KillInfoTextWriter ile gösterir.
        /// </summary>
        private void ShowClientNotice(string message)
        {
            // Without a canvas the message goes only to the Unity log with a prefix.
            if (CanvasController.Instance != null)
            {
                // Tekrar eden mesajların önüne geçmek için önceki mesajı temizle
                if (CanvasController.Instance._killInfoTexts != null)
                {
                    // Removing an identical earlier entry first means repeating a message shows it
                    // once, not twice.
                    CanvasController.Instance._killInfoTexts.Remove(message);
                }
                CanvasController.Instance.KillInfoTextWriter(message);
            }
            else
            {
                UnityEngine.Debug.Log("[TradeManager] " + message);
            }
        }
    }
}
