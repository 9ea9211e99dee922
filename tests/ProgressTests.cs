/*
 * Drives the game against a local backend to check its progress features end to end: leaderboard
 * lists and paging, the logbook's list and cap, announcement badges, quest kills and prizes, tower
 * fire, island capture with a fleet upgrade, pirate-map entry and combat, and the tutorial. The
 * static helpers take the place of other clients and of the server's combat. Register posts
 * accounts over HTTP, SailTo and Sink call server-side methods directly, and Rows, QuestEntries
 * and Towers read the UI and scene back. Game.Until waits on the backend and Game.Fast on game
 * time, while EngineLoop.Frame lets a step settle before the next assertion.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Leaderboards, logbook, announcements, quests, islands and towers, pirate mode, tutorial.
    public class ProgressTests
    {
        /// <summary>
        /// Reads one column of a list: the text under the child named column in each active row
        /// that has one, in hierarchy order, so hidden rows and rows without that column are
        /// skipped.
        /// </summary>
        static string[] Rows(GameObject parent, string column) =>
            parent.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.Find(column) != null)
                .Select(t => t.Find(column).GetComponent<TextMeshProUGUI>().text).ToArray();

        // Accounts registered straight at the backend, as other players' clients would.
        static void Register(Backend backend, params string[] names)
        {
            // Each post blocks on Result, and EnsureSuccessStatusCode throws on a non-success
            // reply, so a failed registration fails the test before the game starts.
            using var http = new System.Net.Http.HttpClient();
            foreach (var name in names)
                http.PostAsync(backend.Url + "api/player/register", new System.Net.Http.StringContent(
                    $"{{\"username\":\"{name}\",\"password\":\"secret1\",\"email\":\"{name}@example.com\"}}")).Result.EnsureSuccessStatusCode();
        }

        // What a client-less player's client sends when its captain clicks the sea.
        static void SailTo(Player player, Vector2 to) =>
            typeof(PlayerMovementController).GetMethod("CmdSetDestination", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(player.GetComponent<PlayerMovementController>(), new object[] { to });

        /// <summary>
        /// The last child of the notice list is read as the newest notice, which the pirate tests
        /// check after each refused or finished action.
        /// </summary>
        static string LastKillInfo() =>
            Game.Get<CanvasController>().KillInfoParent.transform.Cast<Transform>().Last().GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void LeaderboardListsTheStoredPlayersSorted()
        {
            using var backend = new Backend();
            Register(backend, "bob", "carol");
            Game.Start();
            AccountTests.LogIn();
            var db = Game.Get<DatabaseController>();
            // Giving alice 500 Tp while bob and carol stay at 0 fixes the order and points
            // expected below.
            db.Tp = 500;
            db.UpdateValue(ref db.Tp, "Tp", "PrivateUpdate");
            db.UpdateDataClient(); // saved now rather than on its 2.5 s timer, ahead of the look-ups on the same socket
            var boards = Game.Get<LeaderboardController>();

            Game.Get<CanvasController>().OpenLeaderboard();
            // Three rows means all three accounts have come back; PageDropdown value 1 then
            // switches to the experience list, whose first point reads 500 once it has loaded.
            Game.Until(() => Rows(boards.LeaderboardOBJParentGO, "Name").Length == 3, what: "the rank list");
            boards.PageDropdown.value = 1;

            Game.Until(() => Rows(boards.LeaderboardOBJParentGO, "Point").FirstOrDefault() == "500", what: "the experience list");
            Assert.Equal(new[] { "alice", "bob", "carol" }, Rows(boards.LeaderboardOBJParentGO, "Name"));
            Assert.Equal(new[] { "500", "0", "0" }, Rows(boards.LeaderboardOBJParentGO, "Point"));
            // Alice leads with 500, so the Bottom3_1GO slot reads place 1.
            Assert.Equal("1", boards.Bottom3_1GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text);
            Assert.True(Game.Get<CanvasController>().LeaderboardGO.activeSelf);
            // A second OpenLeaderboard toggles the page shut, and the ship page stays closed with
            // it.
            Game.Get<CanvasController>().OpenLeaderboard();
            Assert.False(Game.Get<CanvasController>().LeaderboardGO.activeSelf);
            Assert.False(Game.Get<CanvasController>().ShipGO.activeSelf);
        }

        [Fact]
        public void LeaderboardPagesByAHundred()
        {
            using var backend = new Backend();
            // 101 registered accounts plus the logged-in player make 102: a full first page of 100
            // and a second page of 2.
            Register(backend, Enumerable.Range(0, 101).Select(i => "p" + i).ToArray());
            Game.Start();
            AccountTests.LogIn();
            var boards = Game.Get<LeaderboardController>();
            // Each turn gets one frame to rebuild the rows before the places are read.
            string[] Page(System.Action turn) { turn(); EngineLoop.Frame(); return Rows(boards.LeaderboardOBJParentGO, "Place"); }
            Game.Get<CanvasController>().OpenLeaderboard();
            Game.Until(() => Rows(boards.LeaderboardOBJParentGO, "Place").Length == 100, what: "the first page");

            Assert.Equal(new[] { "101", "102" }, Page(boards.NextPage));
            // Turning past the last page leaves it as it is.
            Assert.Equal(new[] { "101", "102" }, Page(boards.NextPage));
            Assert.Equal("1", Page(boards.PreviousPage).First());
            // LastPage ends at place 102, the last player.
            Assert.Equal("102", Page(boards.LastPage).Last());
        }

        [Fact]
        public void LogbookListsTheMessages()
        {
            using var backend = new Backend();
            Game.Start();
            AccountTests.LogIn();
            var canvas = Game.Get<CanvasController>();

            canvas.OpenLogbook();

            Assert.True(canvas.LogbookUI.activeSelf);
            // The newest entry is the last child: its second child holds the message, and its
            // first starts with a date of two digits, two digits and four digits separated by
            // dots, then a space.
            var entry = canvas.UILogbookParent.transform.Cast<Transform>().Last();
            Assert.Contains("WelcomeToSea", entry.GetChild(1).GetComponent<TMP_InputField>().text);
            Assert.Matches(@"^\d\d\.\d\d\.\d{4} ", entry.GetChild(0).GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void LogbookKeepsTheNewestFiveHundredAndDropsRepeats()
        {
            using var backend = new Backend();
            Game.Start();
            AccountTests.LogIn();
            var canvas = Game.Get<CanvasController>();
            string Text(int i) => canvas.UILogbookParent.transform.GetChild(i).GetChild(1).GetComponent<TMP_InputField>().text;

            // Each written line gets its own frame, so the list is rebuilt one line at a time.
            for (int i = 0; i < 510; i++)
            {
                canvas.KillInfoTextWriter("line " + i);
                EngineLoop.Frame();
            }
            // Writing the newest line again adds no row.
            canvas.KillInfoTextWriter("line 509");
            EngineLoop.Frame();

            Assert.Equal(501, canvas.UILogbookParent.transform.childCount);
            Assert.Equal("line 509", Text(500));
            Assert.Equal("line 9", Text(0));
        }

        [Fact]
        public void AnnouncementsAreListedAndTheBadgeCountsTheUnread()
        {
            // One temporary data path for both runs carries what was read in the first run into
            // the second.
            string data = System.IO.Directory.CreateTempSubdirectory("los").FullName;
            using (var backend = new Backend("--announcement", "First", "--announcement", "Second"))
            {
                Game.Start(dataPath: data);
                AccountTests.LogIn();
                var canvas = Game.Get<CanvasController>();
                var announcements = Game.Get<AnnouncementsGame>();
                Game.Until(() => announcements.NewAnnouncementImage.activeSelf, what: "the badge");
                // Two unread announcements, listed newest first.
                Assert.Equal("2", announcements.NewAnnouncementCountText.text);
                Assert.Equal(new[] { "Second", "First" }, Rows(canvas.AnnouncementGameParentGO, "Content"));

                canvas.OpenAnnouncementGameGO();
                Assert.True(canvas.AnnouncementGameGO.activeSelf);
                // Opening the page marks them read and hides the badge.
                Assert.False(announcements.NewAnnouncementImage.activeSelf);
            }
            // The second backend adds a third announcement; with the first two marked read in the
            // saved data, the badge counts only the new one, and this run needs no login to show
            // it.
            using (var backend = new Backend("--announcement", "First", "--announcement", "Second", "--announcement", "Third"))
            {
                Game.Start(dataPath: data);
                var announcements = Game.Get<AnnouncementsGame>();
                Game.Until(() => Rows(Game.Get<CanvasController>().AnnouncementGameParentGO, "Content").Length == 3, what: "the list");
                Assert.True(announcements.NewAnnouncementImage.activeSelf);
                Assert.Equal("1", announcements.NewAnnouncementCountText.text);
            }
        }

        // The server's kill path: the player has the ship as its target, and the ship takes a sinking hit from it.
        static void Sink(Player player, int npcId)
        {
            // The NPC prefab is placed half a unit to the player's right and spawned on the
            // server; the frame lets it start before it is targeted.
            var ship = Object.Instantiate(Host.Combat.Npcs[npcId], player.transform.position + new Vector3(0.5f, 0, 0), Quaternion.identity);
            NetworkServer.Spawn(ship);
            EngineLoop.Frame();
            player.GetComponent<AttackSystem>().SetTargetComponents(ship);
            // An NpcController sinks at its own Hp; any other prefab is taken as a
            // MonsterController and given int.MaxValue damage. The frame after it runs the
            // sinking.
            if (ship.TryGetComponent(out NpcController npc)) npc.TakeDamage(player.gameObject, npc.Hp);
            else ship.GetComponent<MonsterController>().TakeDamage(player.gameObject, int.MaxValue);
            EngineLoop.Frame();
        }

        static QuestInfoUI[] QuestEntries(QuestController quests) =>
            quests.QuestUIParent.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<QuestInfoUI>()).ToArray();

        // The quest page, once the quests of level 1 have come from the backend.
        static QuestController OpenQuests()
        {
            var quests = Game.Get<QuestController>();
            Game.Get<CanvasController>().OpenQuest();
            // Level 1 offers three quests; waiting for all three keeps the tests from acting on a
            // half-filled list.
            Game.Until(() => QuestEntries(quests).Length == 3, what: "the quests of level 1");
            return quests;
        }

        [Fact]
        public void QuestIsAcceptedCountsKillsAndGivesItsPrize()
        {
            using var backend = new Backend();
            Game.Start();
            var player = AccountTests.LogIn();
            var quests = OpenQuests();
            var db = Game.Get<DatabaseController>();

            // Quest 12's button opens the first confirmation, which Sure1Void accepts.
            QuestEntries(quests).Single(q => q.QuestId == 12).GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(quests.Sure1TopLeftGO.activeSelf);
            quests.OpenSure1();
            quests.Sure1Void();
            Assert.Equal(12, (int)db.ActiveQuestId);
            // Once the quest is active, the second confirmation shows instead, the one used to
            // abandon it.
            Assert.True(quests.Sure2TopLeftGO.activeSelf);

            Sink(player, 24);
            // The first active counter line counts kills against the quest's target of 10.
            Assert.Equal("1 / 10", quests.QuestCountSideParent.transform.Cast<Transform>().First(t => t.gameObject.activeSelf).GetComponent<TextMeshProUGUI>().text);
            long hollowball = db.Hollowball;
            // 39 more sinks pick their ids by (i + 1) / 10: i 0 to 8 gives 24, 9 to 18 gives 21,
            // 19 to 28 gives 25 and 29 to 38 gives 26. Each of the four ids is sunk 10 times, 40
            // in all.
            for (int i = 0; i < 40 - 1; i++) Sink(player, new[] { 24, 21, 25, 26 }[(i + 1) / 10]);

            // Finishing the quest clears it and pays 15000 hollowballs.
            Assert.Equal(0, (int)db.ActiveQuestId);
            Assert.Equal(hollowball + 15000, (long)db.Hollowball);
            // The list is fetched again only after the backend logs the saved quest, so the
            // refetch cannot still return quest 12.
            Game.Until(() => backend.Log.ToList().Any(l => l.Contains("update_quest -> success")), what: "the saved quest");
            quests.GetQuests();
            Game.Until(() => QuestEntries(quests).Length == 2, what: "the list without the finished quest");
            Assert.DoesNotContain(QuestEntries(quests), q => q.QuestId == 12);
        }

        [Fact]
        public void OnlyOneQuestIsActiveAndAbandoningResetsIt()
        {
            using var backend = new Backend();
            Game.Start();
            var player = AccountTests.LogIn();
            var quests = OpenQuests();
            var db = Game.Get<DatabaseController>();
            string FirstCount() => quests.QuestCountSideParent.transform.Cast<Transform>().First(t => t.gameObject.activeSelf).GetComponent<TextMeshProUGUI>().text;
            // Quest 11 is accepted and gets one kill before quest 12 is tried.
            var deadly = QuestEntries(quests).Single(q => q.QuestId == 11);
            quests.SwitchQuest(deadly);
            quests.Sure1Void();
            Sink(player, 24);

            // While quest 11 is active, choosing quest 12 opens neither confirmation, so a second
            // quest cannot start.
            quests.SwitchQuest(QuestEntries(quests).Single(q => q.QuestId == 12));
            Assert.False(quests.Sure1TopLeftGO.activeSelf);
            Assert.False(quests.Sure2TopLeftGO.activeSelf);

            quests.SwitchQuest(deadly);
            EngineLoop.Frame();
            // Back on quest 11, the earlier kill is still counted, out of 20.
            Assert.Equal("1 / 20", FirstCount());
            quests.OpenSure2();
            quests.Sure2Void();
            EngineLoop.Frame();
            // Abandoning through the second confirmation clears the active quest and resets its
            // count to 0.
            Assert.Equal(0, (int)db.ActiveQuestId);
            Assert.Equal("0 / 20", FirstCount());
        }

        /// <summary>
        /// Towers of one island, found by comparing each tower's IslandMap with the named map
        /// object and ordered by Number parsed as an integer, so 10 sorts after 9.
        /// </summary>
        static TowerController[] Towers(string map) => GameObject.FindGameObjectsWithTag("Tower").Select(t => t.GetComponent<TowerController>())
            .Where(t => t.IslandMap == GameObject.Find(map).GetComponent<IslandMap>()).OrderBy(t => int.Parse(t.Number)).ToArray();

        static IslandMap LoggedInWithIslands(out Player player)
        {
            player = AccountTests.LogIn();
            // 264 towers (12 * 22) must exist before any island is acted on; the 1/1 tests below
            // index that island's 12.
            Game.Until(() => GameObject.FindGameObjectsWithTag("Tower").Length == 12 * 22, what: "the islands' towers");
            EngineLoop.Frame(); // their Start, which loads the guns
            return GameObject.Find("1/1").GetComponent<IslandMap>();
        }

        [Fact]
        public void TowersFireOnlyAtShipsOfAnotherFleet()
        {
            using var backend = new Backend();
            Game.Start();
            LoggedInWithIslands(out _);
            var tower = Towers("1/1")[0];
            // Game.Fast waits up to 6 s of game time for the first tower's gun to load, so a
            // missing shot below cannot be put down to reloading.
            Game.Fast(() => tower.fireCooldown <= 0, 6f, "loaded gun");
            // Bob sits 0.05 units from the tower, inside its reach.
            var bob = Game.JoinSecondPlayer(2, "bob", tower.transform.position + new Vector3(0.05f, 0f, 0f));

            foreach (var fleet in new[] { "NOFLEET", "ADM" }) // no fleet, and the island's own
            {
                bob.SetterFleetCMD(fleet);
                // 60 frames with a loaded gun and no damage show that the tower holds its fire.
                for (int i = 0; i < 60; i++) EngineLoop.Frame();
                Assert.Equal(20000, bob.Hp);
            }

            bob.SetterFleetCMD("BLK");
            Game.Fast(() => bob.Hp < 20000, 1f, "shot from the tower");
            // A single shot takes exactly 5000.
            Assert.Equal(20000 - 5000, bob.Hp);
        }

        [Fact]
        public void SinkingAllTowersCapturesTheIslandAndItsLeaderUpgradesATower()
        {
            // The RICH code gives the gold and pearls that pay for the upgrade below.
            using var backend = new Backend("--code", "RICH=Gold:7000000,Pearl:10000");
            Game.Start();
            var island = LoggedInWithIslands(out var player);
            var fleets = Game.Get<FleetController>();
            fleets.CreateFleetFleetNameInputField.text = "Black Sails";
            fleets.CreateFleetFleetTagInputField.text = "BLK";
            fleets.CreateFleetVoid();
            // Creating the fleet makes alice its leader under tag BLK.
            Game.Until(() => player.Fleet == "BLK" && fleets.PlayerFleetData != null, what: "the new fleet");
            // The island's trigger offers its upgrade page only to a leader of the fleet that holds it.
            var canvas = Game.Get<CanvasController>();
            // Sail moves the ship off the island and back on, so the island's trigger fires again
            // at the new spot.
            void Sail(Vector3 offset)
            {
                Game.Teleport(player, island.transform.position + offset);
                EngineLoop.Run(0.1f); // a few physics steps
            }
            Sail(new Vector3(0.55f, 0f, 0f));
            Sail(Vector3.zero);
            // The island is not yet held by alice's fleet, so no upgrade page opens.
            Assert.False(canvas.UpgraderUI.activeSelf);

            // Each live tower is targeted by alice and then takes damage equal to its own Hp from
            // her.
            foreach (var tower in Towers("1/1").Where(t => t.Hp > 0))
            {
                player.GetComponent<AttackSystem>().SetTargetComponents(tower.gameObject);
                tower.TakeDamage(player.gameObject, tower.Hp);
            }
            Game.Fast(() => island.Tag == "BLK", 2f, "capture");
            Game.Until(() => backend.Log.ToList().Any(l => l.Contains("capture_island -> success")), what: "the stored capture");
            // After the capture, the 12 towers alternate level 1 and level 0, and tower 1 has
            // 7500000 / 3 Hp, which is 2500000.
            Assert.Equal(new[] { 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0 }, Towers("1/1").Select(t => t.Level));
            Assert.Equal(7500000 / 3, Towers("1/1")[0].Hp);

            // The treasury pays the upgrade: a gift code's gold and pearls donated to the fleet.
            Game.EnterCode("RICH");
            // Waiting for the pearls shows the gift has arrived before its gold and pearls are
            // donated.
            Game.Until(() => Game.Get<DatabaseController>().Pearl == 10000, what: "the gift");
            // The donation methods read the amount from a TMP_InputField, so a bare one is made to
            // carry it.
            var amount = new GameObject("Amount").AddComponent<TMP_InputField>();
            amount.text = "7000000";
            fleets.DON_SendGoldDonation(amount);
            amount.text = "10000";
            fleets.DON_SendPearlDonation(amount);
            Sail(new Vector3(0.55f, 0f, 0f));
            Sail(Vector3.zero);
            Assert.True(canvas.UpgraderUI.activeSelf);
            canvas.UpgraderUI.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            var page = canvas.FleetUpgradePage;
            // Page 2 is the second tower by Number, which the capture left at level 0.
            page.ChangeTowerPage("2");
            Assert.False(page.CantUpgradeUI.activeSelf);

            page.UpgradeVoid();
            Assert.True(page.SuccessfulResult.activeSelf);
            var upgraded = Towers("1/1")[1];
            Assert.Equal(1, upgraded.UpgradeLevel);
            // The upgrade takes all 7000000 donated gold from the treasury.
            Assert.Equal(0, fleets.PlayerFleetData.Gold);
            // The ten minutes of the level-1 upgrade, in one-second frames and physics steps.
            float step = Time.fixedDeltaTime;
            Time.fixedDeltaTime = 1f;
            // 610 frames of 1 s each, just over ten minutes; fixedDeltaTime is set back afterwards
            // so the physics step returns to normal.
            for (int i = 0; i < 10 * 61; i++) EngineLoop.Frame(1f);
            Time.fixedDeltaTime = step;
            Assert.Equal(1, upgraded.Level);
            // The finished upgrade gives level 1 and the same 2500000 Hp as the other level-1
            // towers.
            Assert.Equal(7500000 / 3, upgraded.Hp);
            Game.Until(() => backend.Log.ToList().Any(l => l.Contains("update_tower_level -> success")), what: "the stored level");
            Sail(new Vector3(0.55f, 0f, 0f));
            // Sailing off the island closes the upgrade page.
            Assert.False(canvas.UpgraderUI.activeSelf);
        }

        // A gift code's pearls and ticket, then the item menu's ticket button and the entry countdown.
        static Player EnterPirateMap(string code)
        {
            var player = AccountTests.LogIn();
            Game.EnterCode(code);
            // The ticket must arrive before UIPirateTicket is called, since it refuses entry
            // without one.
            Game.Until(() => Game.Get<DatabaseController>().PirateTicket == 1, what: "the ticket");
            Game.Get<CanvasController>().UIPirateTicket();
            // Allows up to 12 s of game time for the entry countdown to end on PirateMap.
            Game.Fast(() => player.Map == "PirateMap", 12f, "entry");
            return player;
        }

        [Fact]
        public void PirateModeEntersFightsAndExits()
        {
            using var backend = new Backend("--code", "PIRATE=Pearl:20000,PirateTicket:1");
            Game.Start();
            var alice = EnterPirateMap("PIRATE");
            var canvas = Game.Get<CanvasController>();
            // Entering uses up the ticket.
            Assert.Equal(0, (long)Game.Get<DatabaseController>().PirateTicket);
            Assert.True(PirateSceneUIManager.Instance.IsPirateUIOpen);
            Assert.True(GameObject.Find("PirateHud").activeSelf);
            Assert.NotEmpty(PirateMapArena.Instance.GetAllEntityHps());
            Assert.True(alice.GetComponent<PirateAvatarController>().IsInPirateMode);

            // Bob boards too and sails to alice (what his client sends); alice fights him with a skill key, the sword and the shield.
            var bob = Game.JoinSecondPlayer(2, "bob", Vector3.zero, hp: 300);
            var bobNet = bob.GetComponent<MapControllerNetwork>();
            // Bob's entry request is sent straight to his MapControllerNetwork, as his client
            // would send it.
            bobNet.RequestEnterPirateMapCMD(bob.gameObject, 20000, 1, "1/1", Vector3.zero, 300, 300, 100);
            Game.Teleport(bob, alice.transform.position + new Vector3(0.1f, 0f, 0f)); // out of reach: the key sails alice to him
            SailTo(bob, alice.transform.position);
            alice.GetComponent<AttackSystem>().SetTargetComponents(bob.gameObject);
            EngineLoop.Frame();
            Game.Press(KeyCode.Alpha1);
            // Game.Fast allows up to 20 s of game time for the skill to reach bob.
            Game.Fast(() => bob.Hp < 300, 20f, "hit on bob");
            Game.Press(KeyCode.Alpha5);
            Assert.True(alice.GetComponent<PirateCombatController>().IsShieldActive);
            // With the shield up, bob's attack costs alice only 50 Hp.
            bobNet.CmdPirateExecuteAttack(bob.gameObject, alice.gameObject, 0, 20000);
            Assert.Equal(20000 - 50, alice.Hp);

            // The kill sends bob back to sea and his pearls to alice.
            Game.Fast(() => bob.Map == "1/1", 5f, "kill");
            Assert.Equal(10000, bobNet.ServerVerifiedPearlBalance);
            Assert.Equal(30000, alice.GetComponent<MapControllerNetwork>().ServerVerifiedPearlBalance);
            Assert.Contains(canvas.KillInfoParent.transform.Cast<Transform>(), t => t.GetComponent<TextMeshProUGUI>().text.Contains("bob'yi öldürdü! (+10.000"));

            // An arena chest, picked with a click and sailed to, is fought to its end: its reward, then its respawn.
            var chest = PirateMapArena.Instance.GetEntityById(1);
            Game.Click(chest.transform.position);
            SailTo(alice, chest.transform.position);
            // Arriving within 0.02 units puts the chest in reach before Alpha1 and F are pressed.
            Game.Fast(() => Vector2.Distance(alice.transform.position, chest.transform.position) < 0.02f, 30f, "arrival");
            Game.Press(KeyCode.Alpha1);
            Game.Press(KeyCode.F);
            Game.Fast(() => chest.IsDead, 60f, "the chest's end");
            Assert.StartsWith("👑 Hazine Sandığı açıldı!", LastKillInfo());
            Assert.True(Game.Get<DatabaseController>().Eliteball > 0);
            float end = Time.time;
            Game.Fast(() => !chest.IsDead, 40f, "respawn");
            // The chest respawns no sooner than RespawnSeconds after its end, with its Hp back at
            // 3000.
            Assert.True(Time.time - end >= chest.RespawnSeconds);
            Assert.Equal(3000, chest.CurrentHp);

            // ExitRaidMap is called with its key string; the exit runs on a countdown, which gets
            // up to 11 s.
            canvas.ExitRaidMap("PrivateKeyForFunction");
            Game.Fast(() => alice.Map == "1/1", 11f, "exit");
            Assert.False(PirateSceneUIManager.Instance.IsPirateUIOpen);
            Assert.False(alice.GetComponent<PirateAvatarController>().IsInPirateMode);
        }

        [Fact]
        public void PirateEntryNeedsATicketAndPearlsAndAStillShip()
        {
            using var backend = new Backend("--code", "TICKET=PirateTicket:1", "--code", "PEARLS=Pearl:20000");
            Game.Start();
            var player = AccountTests.LogIn();
            var canvas = Game.Get<CanvasController>();
            var db = Game.Get<DatabaseController>();

            // Three refusals in turn: no ticket, then too few pearls, then moving during the
            // countdown.
            canvas.UIPirateTicket();
            Assert.StartsWith("Korsan Adası Biletiniz yok!", LastKillInfo());
            Game.EnterCode("TICKET");
            Game.Until(() => db.PirateTicket == 1, what: "the ticket");
            canvas.UIPirateTicket();
            Assert.Equal("Girmek için en az 10.000 incin olmalı!", LastKillInfo());
            Game.EnterCode("PEARLS");
            Game.Until(() => db.Pearl == 20000, what: "the pearls");

            canvas.UIPirateTicket();
            // With a ticket and 20000 pearls, the entry countdown starts.
            Assert.True(canvas.QuitTimerTMP.gameObject.activeSelf);
            EngineLoop.Run(1f);
            // Sailing one second into the countdown cancels it: the timer hides, the player stays
            // on 1/1 and the ticket is kept.
            SailTo(player, new Vector2(0.3f, 0.2f));
            Game.Fast(() => !canvas.QuitTimerTMP.gameObject.activeSelf, 3f, "cancel");
            Assert.Equal("Hareket ettiğiniz için ışınlanma iptal edildi!", LastKillInfo());
            Assert.Equal("1/1", player.Map);
            Assert.Equal(1, (long)db.PirateTicket);
        }

        [Fact]
        public void TutorialRunsFromTheSeaClickToTheCode()
        {
            using var backend = new Backend("--code", "WELCOME=Gold:1000");
            // A fresh data path, so no saved data marks the tutorial as passed.
            string data = System.IO.Directory.CreateTempSubdirectory("los").FullName;
            Game.Start(dataPath: data);
            var player = AccountTests.LogIn();
            var tutorial = Game.Get<TutorialController>();
            // Allows up to 12 s of game time for the tutorial to reach its sea-click page.
            Game.Fast(() => tutorial.InSeaClick, 12f, "the sea-click page");
            Assert.True(tutorial.SecondTutorialUI.activeSelf);

            // A click on the sea next to the ship moves the tutorial on to the target-click step.
            Game.Click(player.transform.position + new Vector3(0.1f, 0.1f, 0f));
            Assert.True(tutorial.InTargetClick);
            // The first NPC whose NpcMap starts with 1/1, so it is on the player's map.
            var npc = GameObject.FindGameObjectsWithTag("Npc").First(n => n.GetComponent<NpcData>().NpcMap.StartsWith("1/1"));
            Game.Click(npc.transform.position);
            Assert.True(tutorial.FireTutorial.activeSelf);
            tutorial.TutorialFire();
            Assert.True(tutorial.ThirdTutorialGO.activeSelf);
            tutorial.OpenShip();
            Assert.True(tutorial.ShipMainGO.activeSelf);
            tutorial.OpenEnterCode();
            Assert.True(tutorial.FourthPage.activeSelf);

            var code = Game.Get<CanvasControllerNetwork>().EnterCodeINP;
            code.text = "HELLO";
            // HELLO matches no gift code, so the last page stays open.
            tutorial.FinishTutorial();
            Assert.True(tutorial.FourthPage.activeSelf);
            // The backend's code is WELCOME, and the lowercase entry is still accepted and ends
            // the tutorial.
            code.text = "welcome";
            tutorial.FinishTutorial();

            Assert.False(tutorial.FourthPage.activeSelf);
            Assert.False(tutorial.InTutorial);
            var db = Game.Get<DatabaseController>();
            Assert.True((bool)db.IsTutorialPassed);
            Game.Until(() => db.Gold == 1000, what: "the code's gold");
            db.UpdateDataClient(); // the save it makes every 2.5 s; the look-up below goes after it on the same socket
            string stored = null;
            // Reading player_data straight from the backend shows the passed flag was stored, not
            // just set on the client.
            Game.Get<ClientSocketController>().Send("player_data", "{\"username\":\"alice\",\"password\":\"secret1\"}", r => stored = r);
            Game.Until(() => stored != null, what: "the player_data reply");
            Assert.Contains("\"IsTutorialPassed\":true", stored);

            // The next login of the player who passed it has no tutorial.
            Game.Start(dataPath: data);
            var client = Game.Get<ClientManager>();
            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");
            client.LoginButton.onClick.Invoke();
            Game.Until(() => client.GamePage.activeSelf, 15f, "the game page");
            // One frame lets the game page's components run before the tutorial is checked.
            EngineLoop.Frame();
            Assert.False(Game.Get<TutorialController>().InTutorial);
            Assert.False(Game.Get<TutorialController>().LeagueOfSeaTutorialUI.activeSelf);
        }
    }
}
