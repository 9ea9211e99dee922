/*
 * Runs the game end to end against a Backend that is created per test and disposed by its using
 * block, and checks chat, whispers, reports, admin lines and fleets. Each test starts the game,
 * logs in through Enter, then acts through controller fields and button handlers. It waits with
 * Game.Until for UI state or for lines in the backend's log. Register and Ask act as other
 * players' clients, posting a registration over HTTP or sending one WebSocket request straight to
 * the backend, so fleets and applications can exist beside or before the logged-in player. Relog
 * starts the game again as an existing account.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Chat, whisper, report, fleets, admin lines.
    public class SocialTests
    {
        /// <summary>
        /// Expression-bodied, so every use calls Game.Get again instead of keeping an instance;
        /// after Relog's Game.Start the tests reach whatever Game.Get returns then.
        /// </summary>
        static ChatController Chat => Game.Get<ChatController>();
        static FleetController Fleet => Game.Get<FleetController>();

        // Typed in the chat's field and submitted with Enter.
        static void Say(string text)
        {
            Chat.MessageInput.text = text;
            // Invoking onSubmit runs the handlers Enter would trigger, and the following frame
            // lets work done on the next update finish before the caller asserts.
            Chat.MessageInput.onSubmit.Invoke(text);
            EngineLoop.Frame();
        }

        // Logs in and waits for the fleet page's data, which Player.Start asks for.
        static Player Enter(string name = "alice")
        {
            Player player = AccountTests.LogIn(name);
            // One of the two fleet panels turns active only once the fleet data has arrived;
            // waiting for it keeps later fleet actions from racing that first load.
            Game.Until(() => Fleet.NoFleetGO.activeSelf || Fleet.InFleetGO.activeSelf, what: "the fleet data");
            return player;
        }

        /// <summary>
        /// The log is enumerated into a new list before searching; any entry that contains text as
        /// a substring counts as a match.
        /// </summary>
        static bool Logged(Backend backend, string text) => backend.Log.ToList().Any(l => l.Contains(text));

        // The WebSocketController's socket to the backend, which the game server opens at its start (-batchmode).
        static void OpenAdminSocket()
        {
            var ws = Game.Get<WebSocketController>();
            // Tests that send admin lines with backend.Type call this first, so those lines have
            // an open socket to travel over.
            Game.Until(() => ws.WebSocket.State == NativeWebSocket.WebSocketState.Open, what: "the admin socket");
        }

        [Fact]
        public void ChatMessagesReachTheirChatAndTheBackendWithoutRichText()
        {
            using var backend = new Backend();
            Game.Start();
            Enter();

            // Without a fleet, the fleet chat refuses.
            Chat.SwitchToFleetChat();
            Say("ahoy");
            Assert.DoesNotContain("ahoy", Chat.FleetChatINP.text);
            Chat.SwitchToGlobalChat();
            // The bold tags typed here are expected to be gone both on screen and in the backend's
            // log, leaving only the chat's own color tag around the words.
            Say("hello <b>sea</b>");

            Assert.Contains("alice: <color=white>hello sea</color>", Chat.GlobalChatINP.text);
            // The message is expected to be logged twice: through HTTP with the sender as
            // "1:alice", and over the WebSocket with an empty part before ":alice". The brackets
            // hold the fleet tag, which is empty here and "SW" for the fleet line below.
            Game.Until(() => Logged(backend, "http [global] 1:alice [] hello sea") && Logged(backend, "ws [global] :alice [] hello sea"), what: "the backend's chat log");

            Fleet.CreateFleetFleetNameInputField.text = "Sea Wolves";
            Fleet.CreateFleetFleetTagInputField.text = "SW";
            Fleet.CreateFleetVoid();
            // The chat's player object takes the new fleet's tag, and the fleet chat is open only
            // after that.
            Game.Until(() => Chat.CanvasController.PPlayerC.Fleet == "SW", what: "the fleet");
            Chat.SwitchToFleetChat();
            Say("ahoy");

            // Fleet lines carry the tag prefix and a link on the sender's name, which is what the
            // click handler in the report test reads.
            Assert.Contains("[SW] </color><link=\"alice\">alice: <color=white>ahoy</color>", Chat.FleetChatINP.text);
            Assert.DoesNotContain("ahoy", Chat.GlobalChatINP.text);
            Game.Until(() => Logged(backend, "http [fleet] 1:alice [SW] ahoy"), what: "the backend's fleet chat log");
        }

        [Fact]
        public void WhisperReachesTheNamedPlayerOnly()
        {
            using var backend = new Backend();
            Game.Start();
            Enter();
            Game.JoinSecondPlayer(2, "bob", Vector3.zero);

            Say("/w bob: meet at the island");
            // Carol never joined, so the whisper comes back as a NotOnline notice in the message
            // list instead of a delivered line.
            Say("/w carol: hi");

            // In one process bob's target RPC lands on the same chat; no global line is sent.
            Assert.Contains("You to bob:</color> <color=white>meet at the island", Chat.GlobalChatINP.text);
            Assert.Contains("From alice to you:</color> <color=white>meet at the island", Chat.GlobalChatINP.text);
            Assert.DoesNotContain("alice: <color=white>/w", Chat.GlobalChatINP.text);
            Assert.Contains(Chat.GlobalChatMessages, m => m.Contains("NotOnline"));
            // No whisper reaches the web chat: the next global line does, alone.
            Say("bye");
            Game.Until(() => Logged(backend, "http [global] 1:alice [] bye") && Logged(backend, "ws [global] :alice [] bye"), what: "the backend's chat log");
            // This is checked only after "bye" is logged, so the log has caught up with everything
            // said before it.
            Assert.False(Logged(backend, "meet at the island"));
        }

        [Fact]
        public void ReportingAChatLineSendsItToTheBackendOnce()
        {
            using var backend = new Backend();
            Game.Start();
            Enter();
            Say("buy cheap gold here");
            // The handler sits on a child of the global chat's text and resolves clicks to the
            // link under the pointer.
            var click = Chat.GlobalChatINP.GetComponentInChildren<ChatClickController>();

            // A left click on the line's name prefills a whisper; a right click opens the page with Report.
            click.OnPointerClick(new PointerEventData(null) { position = At(click.TmpText, "alice:") });
            Assert.Equal("/w alice: ", Chat.MessageInput.text);
            var right = new PointerEventData(null) { position = At(click.TmpText, "alice:"), button = PointerEventData.InputButton.Right };
            click.OnPointerClick(right);
            Assert.True(Chat.ChatClickPageGO.activeSelf);
            var report = Chat.ChatClickPageGO.transform.GetChild(0).Find("Report").GetComponent<Button>();
            report.onClick.Invoke();

            Assert.False(Chat.ChatClickPageGO.activeSelf);
            Game.Until(() => Logged(backend, "report_player -> success"), what: "the report");
            // A second report of the same line is made here; after half a second of frames the log
            // must still hold exactly one report_player line.
            click.OnPointerClick(right);
            report.onClick.Invoke();
            EngineLoop.Run(0.5f);
            Assert.Single(backend.Log.ToList(), l => l.Contains("report_player"));
        }

        // The screen point of a shown text's first character, laid out as the TMP stand-in does (no wrap in the wide rect).
        static Vector2 At(TMPro.TMP_Text text, string shown)
        {
            // Tags are stripped so that indexes count only the characters that are displayed.
            string plain = Regex.Replace(text.text, "<[^>]*>", "");
            // shown must occur in the text: IndexOf returns -1 otherwise. The line number is the
            // count of newlines before the match.
            int index = plain.IndexOf(shown), line = plain.Take(index).Count(c => c == '\n');
            // Characters since the last newline before the match; with no earlier newline,
            // LastIndexOf gives -1 and the column equals index. For "x\nalice:" and "alice:",
            // index 2, the newline is at 1, so the column is 0 and the line is 1.
            int column = index - plain.LastIndexOf('\n', index) - 1;
            Rect r = text.rectTransform.rect;
            Vector3 p = text.rectTransform.position;
            return new Vector2(p.x + r.xMin + (column + 0.5f) * text.fontSize * 0.5f, p.y + r.yMax - (line + 0.5f) * text.fontSize * 1.2f);
        }

        [Fact]
        public void AdminLinesDriveTheChatAndThePlayers()
        {
            using var backend = new Backend();
            Game.Start();
            Enter();
            OpenAdminSocket();

            // Lines with the "[CM]:" prefix reach the chat; the text after the prefix is shown in
            // yellow.
            backend.Type("[CM]:hello sailors");
            Game.Until(() => Chat.GlobalChatINP.text.Contains("<color=#FFFF00>[CM]:hello sailors</color>"), what: "the admin chat");
            backend.Type("[CM]:/CLOSECHAT");
            Game.Until(() => !Chat.ChatActivity, what: "the closed chat");
            // While ChatActivity is off, typed lines are not added to the chat.
            Say("anyone?");
            Assert.DoesNotContain("anyone?", Chat.GlobalChatINP.text);
            backend.Type("[CM]:/OPENCHAT");
            Game.Until(() => Chat.ChatActivity, what: "the open chat");
            backend.Type("[CM]:/CLEARCHAT");
            Game.Until(() => !Chat.GlobalChatINP.text.Contains("hello sailors"), what: "the cleared chat");

            // "[GAME]" lines are game commands; this one shows the server announcement with its
            // raw text.
            backend.Type("[GAME]reset5");
            Game.Until(() => Chat.AnnouncementServerGO.activeSelf, what: "the announcement");
            Assert.Contains("reset5", Chat.AnnouncementServerTMP.text);

            // The "ID:1:" part targets player 1, which is alice, and is dropped from the shown
            // line, which gets a "!" added.
            backend.Type("[CM]:Mod: ID:1: alice banned");
            Game.Until(() => Chat.CanvasController.isBanned, what: "the chat ban");
            Assert.Contains("Mod: alice banned!", Chat.GlobalChatINP.text);
            // A banned player's lines are not shown.
            Say("let me talk");
            Assert.DoesNotContain("let me talk", Chat.GlobalChatINP.text);
            backend.Type("[CM]:Mod: ID:1: alice kicked");
            Game.Until(() => Chat.CanvasController.isKicked, what: "the chat kick");

            backend.Type("[GAME]kick:1");
            // 5f is passed as a longer wait limit than the default, for the quit request that
            // follows the game kick.
            Game.Until(() => EngineLoop.QuitRequested, 5f, "the game kick");
        }

        [Fact]
        public void AdminResetClosesTheServer()
        {
            using var backend = new Backend();
            Game.Start();
            Enter();
            OpenAdminSocket();

            backend.Type("[GAME]reset0");
            // The local player object goes away once the server drops the connection.
            Game.Until(() => NetworkClient.localPlayer == null, what: "the disconnect");
            Assert.False(Host.Scene.NetworkManager.AllowNewConnections);
            // The 660-frame bound ends the loop even if no quit comes, and the assertion below
            // then fails.
            for (int i = 0; i < 660 && !EngineLoop.QuitRequested; i++) EngineLoop.Frame(); // quits after 10 s
            Assert.True(EngineLoop.QuitRequested);
        }

        // ---------------- Fleets ----------------

        // What another player's client sends to the backend: its registration, then one socket request.
        static void Register(Backend backend, string name)
        {
            using var http = new System.Net.Http.HttpClient();
            // The password matches the one Relog types, so any account made here can be logged
            // into later.
            var body = new System.Net.Http.StringContent(JsonConvert.SerializeObject(new { username = name, password = "secret1", email = name + "@example.com" }));
            Assert.True(http.PostAsync(backend.Url + "api/player/register", body).Result.IsSuccessStatusCode);
        }

        static void Ask(Backend backend, string action, object data)
        {
            using var ws = new System.Net.WebSockets.ClientWebSocket();
            // Replacing "http" also turns an https URL into wss. Each call opens its own socket
            // for one request.
            ws.ConnectAsync(new System.Uri(backend.Url.Replace("http", "ws")), default).Wait();
            var frame = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { action, data }));
            ws.SendAsync(frame, System.Net.WebSockets.WebSocketMessageType.Text, true, default).Wait();
            var buffer = new byte[65536];
            // Only the first ReceiveAsync result is decoded, up to the 65536 bytes of the buffer;
            // the reply must report "success":true.
            var reply = System.Text.Encoding.UTF8.GetString(buffer, 0, ws.ReceiveAsync(buffer, default).Result.Count);
            Assert.Contains("\"success\":true", reply);
        }

        // Logs an existing account in again, in a new start of the game.
        static void Relog(string name)
        {
            Game.Start();
            var client = Game.Get<ClientManager>();
            // A non-empty online text means the version check has answered, and the login form is
            // used only after that.
            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");
            client.LoginUsernameINP.text = name;
            client.LoginPasswordINP.text = "secret1";
            client.LoginButton.onClick.Invoke();
            // 15f is a longer wait limit, because login, scene load and player spawn all happen
            // before the name matches.
            Game.Until(() => NetworkClient.localPlayer != null && NetworkClient.localPlayer.GetComponent<Player>().Name == name, 15f, "the game page");
            Game.Until(() => Fleet.NoFleetGO.activeSelf || Fleet.InFleetGO.activeSelf, what: "the fleet data");
        }

        /// <summary>
        /// Member and application rows are named "id:name", so a direct child lookup finds a
        /// player's row.
        /// </summary>
        static Transform Row(GameObject list, string name) => list.transform.Find(name);
        /// <summary>
        /// A missing row gives false, but an existing row must have a child named part, or Find
        /// returns null and this throws.
        /// </summary>
        static bool Shown(GameObject list, string name, string part) => Row(list, name) != null && Row(list, name).Find(part).gameObject.activeSelf;

        static void Edit(int field, string value)
        {
            // Field 1 is the name, 2 the tag and 3 the description, as the checks in the fleet
            // test show.
            Fleet.INF_OpenEditPage(field);
            Fleet.INF_EditInputField.text = value;
            Fleet.INF_EditButton.onClick.Invoke();
        }

        [Fact]
        public void ALeaderCreatesEditsAndFundsAFleet()
        {
            // The backend starts with a gift code that the test redeems later for 5000 gold.
            using var backend = new Backend("--code", "GIFT=Gold:5000,Pearl:50");
            Game.Start();
            Player alice = Enter();

            Fleet.CreateFleet();
            Fleet.CreateFleetFleetNameInputField.text = "Sea Wolves";
            Fleet.CreateFleetFleetTagInputField.text = "SW";
            Fleet.CreateFleetVoid();

            Game.Until(() => Fleet.INF_FleetName.text == "Sea Wolves", what: "the fleet page");
            Assert.True(Fleet.InFleetGO.activeSelf);
            Assert.Equal("SW", Fleet.INF_FleetTag.text);
            Assert.Equal("alice", Fleet.INF_FleetLeader.text);
            // Members over the maximum, which the full-fleet test fills up to 75.
            Assert.Equal("1 / 75", Fleet.INF_FleetMembers.text);
            Assert.True(Shown(Fleet.MEM_MemberParentGO, "1:alice", "RoleLeader"));
            Assert.True(Shown(Fleet.MEM_MemberParentGO, "1:alice", "Online"));
            Assert.Equal("SW", alice.Fleet);

            Edit(1, "Sea Dogs");
            Edit(2, "SD");
            Edit(3, "We sail at dawn");
            Game.Until(() => Fleet.INF_FleetName.text == "Sea Dogs" && Fleet.INF_FleetTag.text == "SD", what: "the edits");
            Assert.Equal("We sail at dawn", Fleet.INF_Description.text);
            Assert.Equal("SD", alice.Fleet);

            // Donations: refused without the gold, then made after a gift code.
            var gold = new GameObject("GoldInput").AddComponent<TMPro.TMP_InputField>();
            var pearl = new GameObject("PearlInput").AddComponent<TMPro.TMP_InputField>();
            gold.text = "1000";
            Fleet.DON_SendGoldDonation(gold);
            // A donation beyond the player's gold resets the input to "0".
            Assert.Equal("0", gold.text);
            var market = Game.Get<CanvasControllerNetwork>();
            market.EnterCodeINP.text = "GIFT";
            market.EnterCode();
            Game.Until(() => (long)Game.Get<DatabaseController>().Gold == 5000, what: "the gift");
            gold.text = "1000";
            Fleet.DON_SendGoldDonation(gold);
            pearl.text = "20";
            Fleet.DON_SendPearlDonation(pearl);
            // The donated gold is shown with a dot as the thousands separator; the pearl amount is
            // shown plain.
            Assert.Equal("1.000", Fleet.DON_GoldText.text);
            Assert.Equal("20", Fleet.DON_PearlText.text);
            // 5000 from the gift minus the 1000 donated.
            Assert.Equal(4000, (long)Game.Get<DatabaseController>().Gold);
            Game.Until(() => Logged(backend, "donate_gold -> success") && Logged(backend, "donate_pearl -> success"), what: "the donations");

            // Friendly fleets: another player's fleet is added and removed; an unknown tag is refused.
            Register(backend, "bob");
            // Bob is account 2 because alice registered first as 1, so his fleet gets ID 2.
            Ask(backend, "create_fleet", new { name = "Crabs", tag = "CR", leader = "2:bob" });
            Fleet.AddFriendlyFleetInputField.text = "XX";
            Fleet.AddFriendlyFleetUI();
            Game.Until(() => Logged(backend, "add_friendly_fleet -> failed"), what: "the refusal");
            Fleet.AddFriendlyFleetInputField.text = "CR";
            Fleet.AddFriendlyFleetUI();
            Game.Until(() => Row(Fleet.FF_ParentGO, "Draft(Clone)") != null, what: "the friendly fleet");
            // The friendly list holds two children once the new row is in; after removal one is
            // left.
            Assert.Equal(2, Fleet.FF_ParentGO.transform.childCount);
            Row(Fleet.FF_ParentGO, "Draft(Clone)").Find("RemoveFriendlyFleet").GetComponent<Button>().onClick.Invoke();
            Game.Until(() => Fleet.FF_ParentGO.transform.childCount == 1, what: "the removal");
            Assert.Equal("", Fleet.PlayerFleetData.FriendlyFleets);
            // This gives fleet 2 one friendly entry from the backend's side, which is counted once
            // after alice joins it.
            Ask(backend, "add_friendly_fleet", new { fleetID = 2, tag = "SD" });

            // The announcement goes to the other members; its maker sees only the confirmation.
            Fleet.OpenAnnouncementPage();
            Fleet.AnnouncementINP.text = "Meet at 1/2";
            Fleet.MakeAnnouncementVoid();
            Assert.False(Fleet.AnnouncementGO.activeSelf);
            Assert.False(Fleet.AnnouncementMadeGO.activeSelf);

            // The last member leaves and the fleet is gone.
            Fleet.OpenLeaveControlVoid();
            Assert.True(Fleet.LeaveControlGO.activeSelf);
            // The page switches to the no-fleet panel and the tag is cleared before the backend's
            // leave reply is awaited.
            Fleet.MEM_LeaveFleet();
            Assert.True(Fleet.NoFleetGO.activeSelf);
            Assert.Equal("", alice.Fleet);
            Game.Until(() => Logged(backend, "leave_fleet -> success"), what: "the leave");

            // Bob's fleet takes her in while she plays: there she is a plain member, and a second load (his co-leader's accept) lists the same rows.
            Ask(backend, "apply_fleet", new { fleetID = 2, nickname = "1:alice" });
            Ask(backend, "accept_fleet", new { fleetID = 2, nickname = "1:alice" });
            Game.JoinSecondPlayer(2, "bob", Vector3.zero);
            // The non-public command is called through reflection, with the same arguments a
            // co-leader's accept would send.
            var accept = typeof(FleetController).GetMethod("APP_AcceptPlayerCMD", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            accept.Invoke(Fleet, new object[] { 2, "1:alice" });
            Game.Until(() => Fleet.INF_FleetTag.text == "CR", what: "the new fleet");
            Assert.False(Fleet.VisiblityApplicationGO.activeSelf);
            // Successful loads are counted before the second accept, so the wait below can tell
            // when a new load has finished.
            int loads = backend.Log.ToList().Count(l => l.Contains("fleet_user_data -> success"));
            accept.Invoke(Fleet, new object[] { 2, "1:alice" });
            Game.Until(() => backend.Log.ToList().Count(l => l.Contains("fleet_user_data -> success")) > loads, what: "the second load");
            // One more frame lets the rebuilt lists settle before their children are counted.
            EngineLoop.Frame();
            Assert.Equal("2 / 75", Fleet.INF_FleetMembers.text);
            Assert.True(Shown(Fleet.MEM_MemberParentGO, "1:alice", "RoleUser"));
            // Only this fleet's rows: none of the old fleet's donations, and its one friendly fleet once.
            Assert.Equal(1, Fleet.DON_MemberParentGO.transform.childCount);
            Assert.Equal(2, Fleet.FF_ParentGO.transform.childCount);
        }

        [Fact]
        public void PlayersApplyAndTheLeaderManagesThem()
        {
            using var backend = new Backend();
            // Bob, carol and dave become accounts 1 to 3, so alice, who logs in later, is 4.
            foreach (var name in new[] { "bob", "carol", "dave" }) Register(backend, name);
            Ask(backend, "create_fleet", new { name = "Crabs", tag = "CR", leader = "1:bob" });
            Ask(backend, "apply_fleet", new { fleetID = 1, nickname = "2:carol" });
            Ask(backend, "apply_fleet", new { fleetID = 1, nickname = "3:dave" });
            Game.Start();
            Enter();

            // A player without a fleet finds one by its tag and applies; an unknown tag and a role change are refused.
            Fleet.SearchFleet();
            Fleet.SearchFleetInputField.text = "ZZ";
            Fleet.SearchFleetVoid();
            // An unknown tag shows the result panel with no found fleet.
            Game.Until(() => Fleet.ResultGO.activeSelf, what: "the search's refusal");
            Assert.False(Fleet.FleetFoundGO.activeSelf);
            Fleet.SearchFleetInputField.text = "CR";
            Fleet.SearchFleetVoid();
            Game.Until(() => Fleet.FleetFoundGO.activeSelf, what: "the found fleet");
            Fleet.MEM_ApplyFleet();
            Game.Until(() => !Fleet.FleetFoundGO.activeSelf, what: "the application");
            // Without a fleet, a role change sends nothing to the backend.
            Fleet.MEM_ChangeRoleVoid();
            Assert.False(Logged(backend, "change_role"));

            // The leader sees the applications, accepts two and rejects one.
            Relog("bob");
            GameObject members = Fleet.MEM_MemberParentGO, applied = Fleet.APP_MemberParentGO;
            Assert.NotNull(Row(applied, "2:carol"));
            Assert.NotNull(Row(applied, "3:dave"));
            // Alice applied through the search above, so her row is listed beside the two made
            // through Ask.
            Row(applied, "4:alice").Find("Accept").GetComponent<Button>().onClick.Invoke();
            Row(applied, "2:carol").Find("Accept").GetComponent<Button>().onClick.Invoke();
            Row(applied, "3:dave").Find("Reject").GetComponent<Button>().onClick.Invoke();
            EngineLoop.Frame();
            // After the three rows are answered, the list holds a single child.
            Assert.Equal(1, applied.transform.childCount);
            // Bob, carol and alice.
            Assert.Equal("3 / 75", Fleet.INF_FleetMembers.text);
            // Alice's account is accepted but she is not in the game, so her mark stays off.
            Assert.True(Shown(members, "1:bob", "Online"));
            Assert.False(Shown(members, "4:alice", "Online"));
            Game.Until(() => Logged(backend, "reject_fleet -> success") && backend.Log.ToList().Count(l => l.Contains("accept_fleet -> success")) == 2, what: "the answers");

            // The leader can't leave a fleet with members; he makes alice co-leader, kicks carol, then hands alice the lead.
            Fleet.OpenLeaveControlVoid();
            // A leader with other members gets no leave page.
            Assert.False(Fleet.LeaveControlGO.activeSelf);
            // The role button opens the edit page for that row's player, with the name shown.
            Row(members, "4:alice").Find("Role").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("alice", Fleet.MEM_EditNicknameTMP.text);
            // The role is picked first and then confirmed; the confirm button carries the
            // handler's name.
            Fleet.MEM_EditGO.transform.Find("CoLeader").GetComponent<Button>().onClick.Invoke();
            Fleet.MEM_EditGO.transform.Find("MEM_ChangeRoleVoid").GetComponent<Button>().onClick.Invoke();
            Assert.True(Shown(members, "4:alice", "RoleCoLeader"));
            Row(members, "2:carol").Find("Exit").GetComponent<Button>().onClick.Invoke();
            EngineLoop.Frame();
            Assert.Null(Row(members, "2:carol"));
            Assert.Equal("2 / 75", Fleet.INF_FleetMembers.text);
            Row(members, "4:alice").Find("Role").GetComponent<Button>().onClick.Invoke();
            Fleet.MEM_EditGO.transform.Find("Leader").GetComponent<Button>().onClick.Invoke();
            Fleet.MEM_EditGO.transform.Find("MEM_ChangeRoleVoid").GetComponent<Button>().onClick.Invoke();
            Assert.True(Shown(members, "4:alice", "RoleLeader"));
            // Handing over the lead shows the restart panel.
            Assert.True(Fleet.RestartGO.activeSelf);
            Game.Until(() => Logged(backend, "change_role -> success") && Logged(backend, "kick_fleet -> success") && Logged(backend, "change_fleet_leader -> success"), what: "the changes");

            // Alice's mark goes on when she joins the game and off when she leaves it.
            var alice = Game.JoinSecondPlayer(4, "alice", Vector3.zero);
            Assert.True(Shown(members, "4:alice", "Online"));
            alice.connectionToClient.Disconnect();
            // The mark is checked right after the disconnect, with no frame in between.
            Assert.False(Shown(members, "4:alice", "Online"));
        }

        [Fact]
        public void AFullFleetAcceptsNoOne()
        {
            using var backend = new Backend();
            Register(backend, "bob");
            Ask(backend, "create_fleet", new { name = "Crabs", tag = "CR", leader = "1:bob" });
            // IDs 2 to 75 are accepted, 74 members besides bob, which fills the fleet to 75;
            // sailor76 only applies.
            for (int id = 2; id <= 76; id++)
            {
                Register(backend, "sailor" + id);
                Ask(backend, "apply_fleet", new { fleetID = 1, nickname = id + ":sailor" + id });
                if (id < 76) Ask(backend, "accept_fleet", new { fleetID = 1, nickname = id + ":sailor" + id });
            }
            Relog("bob");

            Assert.Equal("75 / 75", Fleet.INF_FleetMembers.text);
            Row(Fleet.APP_MemberParentGO, "76:sailor76").Find("Accept").GetComponent<Button>().onClick.Invoke();
            EngineLoop.Run(0.5f);
            Assert.NotNull(Row(Fleet.APP_MemberParentGO, "76:sailor76"));
            // All 74 accept lines come from the Ask calls above, so the refused UI accept sent no
            // request.
            Assert.Equal(74, backend.Log.ToList().Count(l => l.Contains("accept_fleet")));
        }
    }
}
