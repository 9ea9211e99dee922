/*
 * Drives a hosted game against a local backend and checks combat end to end: which NPCs and
 * monsters spawn, the shot, rocket and harpoon rules, toggled items, seizing, repair, death and
 * respawn, and hotbar use. Each test builds a fresh Backend (disposed by using), starts the game,
 * and logs in or arms a player first. The helpers then place the ship next to a target and read
 * the kill-info feed, where refusals and results show up as text. Waits go through Game.Until, and
 * through Game.Fast where a test waits out a timer.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Spawns, combat.
    public class CombatTests
    {
        /// <summary>
        /// Gift-code definition handed to the backend with --code: the code name, then item:count
        /// pairs. The tests count down from these numbers, e.g. 5 rockets become 4 after one hit.
        /// </summary>
        const string Arms = "ARMS=Hollowball:100,Woodharpoon:50,Rocket:5,Gunpowder:3,Armor:3,SpeedStone:2";

        // Logs in and takes the gift code's ammunition through the game's code entry; two 15 mm cannons stand
        // equipped, as BallController leaves them after a transfer.
        static Player Armed()
        {
            // The code can only be entered by a player who is logged in.
            Player me = AccountTests.LogIn();
            Game.EnterCode("ARMS");
            var db = Game.Get<DatabaseController>();
            // Waits for the 100 hollowballs and for a chosen cannonball name, so the later
            // ammunition counts start from known values.
            Game.Until(() => (int)db.Hollowball == 100 && me.GetComponent<AttackSystem>().Cannon != "", what: "the gift code's items and the saved ammunition");
            // Set only after the wait, once the account's data is in.
            db.Cannon15E = 2;
            return me;
        }

        /// <summary>
        /// Finds the first spawned object that carries T and whose NpcData map matches. First
        /// throws if none matches, which fails the test.
        /// </summary>
        static T Spawned<T>(string map) where T : Component =>
            NetworkServer.spawned.Values.Select(i => i.GetComponent<T>()).First(c => c != null && c.GetComponent<NpcData>().NpcMap == map);

        // Puts the ship beside the target, as sailing there would.
        static void Beside(Player me, Component target) => Game.Teleport(me, target.transform.position + new Vector3(0.01f, 0f, 0f));

        /// <summary>
        /// Passing true also collects inactive children, so messages are found even when their
        /// entries are hidden.
        /// </summary>
        static string KillInfo() =>
            string.Join("\n", Game.Get<CanvasController>().KillInfoParent.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Select(t => t.text));

        [Fact]
        public void TheServerSpawnsEveryNpcAndMonsterOnItsMaps()
        {
            using var backend = new Backend();
            Game.Start(batchMode: true);
            // With the event on, the two event NPCs spawn alongside the regular ones. That is why
            // 2 is added to the 66 in the count below.
            Game.Get<EventSpawnSystem>().Active = true; // an event is on
            Game.Until(() => NetworkServer.spawned.Values.Count(i => i.GetComponent<NpcData>() != null) == 66 + 2, what: "the spawns");

            // Event NPCs are left out, so the checks below cover only the 66 regular ships and
            // monsters.
            var ships = NetworkServer.spawned.Values.Select(i => i.GetComponent<NpcData>()).Where(d => d != null && d.tag != "EventNpc").ToList();
            // Exactly two event NPCs are expected, one each on maps 2/1 and 2/2, in sorted order.
            Assert.Equal(new[] { "2/1", "2/2" }, NetworkServer.spawned.Values.Where(i => i.tag == "EventNpc").Select(i => i.GetComponent<NpcData>().NpcMap).OrderBy(m => m));
            // 66 spawns share 26 distinct NpcIds, so most ids are spawned more than once across
            // maps.
            Assert.Equal(26, ships.Select(d => d.NpcId).Distinct().Count());
            Assert.Equal(new[] { "1/1", "1/2", "1/3", "1/4" }, ships.Where(d => d.NpcName == "Red Korsar").Select(d => d.NpcMap).OrderBy(m => m));
            Assert.Equal(3, ships.Single(d => d.NpcName == "Azzlan" && d.NpcMap == "1/1").NpcId);
            Assert.All(ships.Where(d => d.NpcName == "Moby Dick"), d => Assert.Equal("Monster", d.tag));
            var positions = Game.Get<MapPositions>();
            // Each regular spawn must lie within 0.8 units of the map position stored under its
            // NpcMap key.
            Assert.All(ships, d => Assert.True(Vector2.Distance(d.transform.position, positions.mapPositions[d.NpcMap]) < 0.8f, d.NpcName + " off its map"));
            // Monsters have no NpcController and are filtered out. Every NPC that has one must
            // start at full HP.
            Assert.All(ships.Select(d => d.GetComponent<NpcController>()).Where(n => n != null), n => Assert.Equal(n.FullHp, n.Hp));
        }

        [Fact]
        public void FiveNpcKillsInARegionBringItsAdmiral()
        {
            using var backend = new Backend();
            Game.Start();
            Player me = AccountTests.LogIn();
            // Takes the first five spawned NPCs on maps whose key starts with "1/", so all kills
            // fall in one region.
            var npcs = NetworkServer.spawned.Values.Select(i => i.GetComponent<NpcController>()).Where(n => n != null && n.NpcData.NpcMap.StartsWith("1/")).Take(5).ToList();
            var old = npcs[0].transform.position;

            // Damage equal to the current HP sinks each NPC in one call.
            foreach (var npc in npcs) npc.TakeDamage(me.gameObject, npc.Hp);

            AdmiralController admiral = null;
            // SingleOrDefault fails the test if more than one admiral is spawned.
            Game.Until(() => (admiral = NetworkServer.spawned.Values.Select(i => i.GetComponent<AdmiralController>()).SingleOrDefault(a => a != null)) != null, what: "the admiral");
            Assert.Equal("Admiral 1", admiral.NpcData.NpcName);
            Assert.StartsWith("1/", admiral.NpcData.NpcMap);
            // Respawned NPCs are back at full HP. The next check expects the first one to reappear
            // more than 0.35 units from where it sank.
            Game.Until(() => npcs.All(n => n.Hp == n.FullHp), what: "the respawns");
            Assert.True(Vector2.Distance(old, npcs[0].transform.position) > 0.35f);
        }

        [Fact]
        public void FiringAtAnNpcSinksItAndPaysItsPrize()
        {
            using var backend = new Backend("--code", Arms);
            Game.Start();
            Player me = Armed();
            var db = Game.Get<DatabaseController>();
            var quests = Game.Get<QuestController>();
            // The quests must have loaded from the backend before the quest UI can list them.
            Game.Until(() => backend.Log.ToList().Any(l => l.Contains("quest_data -> success")), what: "the quests");
            // One frame passes before the quest entries are built into the UI.
            EngineLoop.Frame();
            quests.AddQuestsToUI();
            // Picks the UI entry for quest 1 and confirms it with Sure1Void, so the kill below can
            // advance the quest.
            quests.SwitchQuest(quests.QuestUIParent.GetComponentsInChildren<QuestInfoUI>(true).First(q => q.QuestId == 1));
            quests.Sure1Void();
            var npc = Spawned<NpcController>("1/1");
            Beside(me, npc);

            // The click selects the NPC as the target that F then fires at.
            Game.Click(npc.transform.position);
            // Fires until the database counts a kill. The 200-shot cap turns a shot that never
            // lands into a failure instead of an endless loop.
            for (int shots = 0; (long)db.KilledNpc == 0; shots++)
            {
                Assert.True(shots < 200, "the NPC was not sunk");
                // Stays next to the target before each shot, so every shot is taken in range.
                Beside(me, npc);
                Game.Press(KeyCode.F);
                // Waits out the firing cooldown, because F pressed while _canFire is false would
                // not fire.
                Game.Fast(() => me.GetComponent<AttackSystem>()._canFire, what: "the cooldown");
            }

            Assert.True((int)db.Hollowball < 100);
            Assert.Equal(1, (long)db.KilledNpc);
            // Expected gold is 100 plus a prize of 5, and the HUD text must show the same 105.
            Assert.Equal(100 + 5, (long)db.Gold);
            Assert.Equal("105", Game.Get<CanvasController>().GoldValueTMP.text);
            // Expected Tp is 50 plus 2.
            Assert.Equal(50 + 2, (long)db.Tp);
            Game.Until(() => backend.Log.ToList().Any(l => l.Contains("update_quest -> success")), what: "the stored quest");
        }

        [Fact]
        public void AShotNeedsCannonsAmmunitionAndRange()
        {
            using var backend = new Backend();
            Game.Start();
            Player me = AccountTests.LogIn();
            var db = Game.Get<DatabaseController>();
            Game.Until(() => me.GetComponent<AttackSystem>().Cannon != "", what: "the saved ammunition");
            var npc = Spawned<NpcController>("1/1");
            Beside(me, npc);
            Game.Click(npc.transform.position);

            // No cannons are equipped yet, so the shot is refused.
            Game.Press(KeyCode.F);
            Assert.Contains("'NoCannon'", KillInfo());
            db.Cannon15E = 2;
            Game.Press(KeyCode.F);
            // With two cannons but no hollowballs, the refusal changes to missing ammunition.
            Assert.Contains("'NotEnoughCannonball'", KillInfo());
            db.Hollowball = 10;
            Beside(me, npc);
            // Moves 0.2 units further along x, so the ship is out of range for the third shot.
            me.transform.position += new Vector3(0.2f, 0f, 0f);
            Game.Press(KeyCode.F);

            // The out-of-range shot neither damages the NPC nor spends any of the 10 hollowballs.
            Assert.Equal(npc.FullHp, npc.Hp);
            Assert.Equal(10, (int)db.Hollowball);
        }

        [Fact]
        public void FiringAtAPlayerIsRefusedOnTheStarterMapsOnly()
        {
            using var backend = new Backend("--code", Arms);
            Game.Start();
            Player me = Armed();
            var attack = me.GetComponent<AttackSystem>();
            // The second player, with id 77, joins 0.02 units away, well inside shot range.
            Player bob = Game.JoinSecondPlayer(77, "bob", me.transform.position + new Vector3(0.02f, 0f, 0f));

            // A player cannot be picked by clicking here, so the target is set directly.
            attack.NewTarget = bob.gameObject;
            Game.Press(KeyCode.F);
            Assert.Equal(bob.FullHp, bob.Hp);
            // On the starter map the shot is refused with the PVE message and the other player
            // keeps full HP.
            Assert.Contains("'PVE'", KillInfo());

            // Only the stored map name changes; the ship does not move.
            Game.Get<DatabaseController>().Map = "2/1"; // as a jump to map 2/1 leaves it
            Game.Press(KeyCode.F);
            Assert.True(bob.Hp < bob.FullHp);
        }

        [Fact]
        public void AHarpoonHuntsAMonster()
        {
            using var backend = new Backend("--code", Arms);
            Game.Start();
            Player me = Armed();
            var db = Game.Get<DatabaseController>();
            var attack = me.GetComponent<AttackSystem>();
            var monster = Spawned<MonsterController>("1/1");

            // The monster wanders; a click that misses it is made again, as a player would.
            for (int clicks = 0; attack.TargetType != 2 && clicks < 5; clicks++)
                Game.Click(monster.transform.position);
            for (int shots = 0; (long)db.KilledNpc == 0; shots++)
            {
                Assert.True(shots < 200, "the monster was not sunk");
                Beside(me, monster);
                Game.Press(KeyCode.F);
                // Each shot must keep the monster as a type-2 target.
                Assert.Equal(2, attack.TargetType);
                // The harpoon has a cooldown of its own, separate from _canFire.
                Game.Fast(() => (float)attack._harpoonCooldown <= 0f, what: "the harpoon's cooldown");
            }

            // Harpoons, not cannonballs, are used up on the monster. The prize again takes gold
            // from 100 to 105.
            Assert.True((int)db.Woodharpoon < 50);
            Assert.Equal(100 + 5, (long)db.Gold);
        }

        [Fact]
        public void ARocketHitsAndWaitsItsTenSeconds()
        {
            using var backend = new Backend("--code", Arms);
            Game.Start();
            Player me = Armed();
            var db = Game.Get<DatabaseController>();
            var npc = Spawned<NpcController>("1/1");
            Beside(me, npc);
            Game.Click(npc.transform.position);

            // The first rocket hits at once: 5 becomes 4 and the NPC loses HP.
            Game.Press(KeyCode.G);
            Assert.Equal(4, (long)db.Rocket);
            Assert.True(npc.Hp < npc.FullHp);

            // A second rocket during the cooldown fires nothing and the count stays at 4.
            Game.Press(KeyCode.G);
            Assert.Equal(4, (long)db.Rocket);
            // Waits up to 11 seconds of game time for the cooldown to end; a third rocket then
            // drops the count to 3.
            Game.Fast(() => (float)me.GetComponent<AttackSystem>()._rocketCooldown <= 0f, 11f, "the rocket's cooldown");
            Beside(me, npc);
            Game.Press(KeyCode.G);
            Assert.Equal(3, (long)db.Rocket);
        }

        [Fact]
        public void SeizingTakesATenthOfAWeakPlayersGoldOnceADay()
        {
            using var backend = new Backend("--code", "GOLD=Gold:1000");
            Game.Start();
            Player me = AccountTests.LogIn();
            Game.EnterCode("GOLD");
            var db = Game.Get<DatabaseController>();
            Game.Until(() => (long)db.Gold == 1000, what: "the gold");
            Player bob = Game.JoinSecondPlayer(77, "bob", me.transform.position + new Vector3(0.02f, 0f, 0f));
            me.GetComponent<AttackSystem>().NewTarget = bob.gameObject;
            // One frame passes before the first Q, with the other player as the target.
            EngineLoop.Frame();

            // At full HP the other player cannot be seized, so no id is recorded.
            Game.Press(KeyCode.Q);
            Assert.Equal("", (string)db.DailySeizedPlayers);
            // A third of full HP makes the target weak enough to seize.
            bob.Hp = bob.FullHp / 3;
            EngineLoop.Frame(); // the seize button lights up
            Game.Press(KeyCode.Q);
            // The seized player's id is recorded as "77/", so the same player can be checked
            // against later that day.
            Assert.Equal("77/", (string)db.DailySeizedPlayers);
            Assert.Contains("You seized 100 gold from the bob.", KillInfo());

            // The button has a cooldown, so it must come back before the third attempt.
            Game.Fast(() => Game.Get<CanvasController>().SeizeButton.interactable, what: "the seize button");
            Game.Press(KeyCode.Q);
            // The second seize on the same day is refused and the record stays unchanged.
            Assert.Contains("You can seize only 1 time in a day!", KillInfo());
            Assert.Equal("77/", (string)db.DailySeizedPlayers);
        }

        [Fact]
        public void RepairTicksTheHpBack()
        {
            using var backend = new Backend();
            Game.Start();
            Player me = AccountTests.LogIn();
            var npc = Spawned<NpcController>("1/1");
            // Takes 9000 HP from the player at once, as if the NPC had hit.
            me.GetComponent<AttackSystem>().TakeDamageServer(me.gameObject, npc.gameObject, 9000);
            Assert.Equal(me.FullHp - 9000, me.Hp);

            Game.Press(KeyCode.R);
            // Repair cannot start right after damage; it waits for RepairStartCooldown to run out.
            Assert.False(me.GetComponent<AttackSystem>()._isRepairing);
            Game.Fast(() => me.GetComponent<AttackSystem>().RepairStartCooldown <= 0f, what: "the repair's cooldown");
            Game.Press(KeyCode.R);
            // Repair restores HP over time; the full bar must return within 10 seconds.
            Game.Fast(() => me.Hp == me.FullHp, 10f, "the repair");
            // The restored HP is also saved to the database.
            Assert.Equal(me.FullHp, (int)Game.Get<DatabaseController>().Hp);

            Game.Press(KeyCode.R);
            // A repair asked for at full HP is refused with a message.
            Assert.Contains("HP Zaten Dolu!", KillInfo());
        }

        [Fact]
        public void TheChosenAmmunitionIsRemembered()
        {
            using var backend = new Backend();
            // A fresh temporary data folder lets the second start see what the first one saved.
            string data = System.IO.Directory.CreateTempSubdirectory("los").FullName;
            Game.Start(dataPath: data);
            Player me = AccountTests.LogIn();
            var canvas = Game.Get<CanvasController>();

            // Index 1 of each list is the second ammunition choice: Eliteball for cannons,
            // Eliteharpoon for harpoons.
            canvas.CannonballList[1].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            canvas.HarpoonList[1].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal("Eliteball", me.GetComponent<AttackSystem>().Cannon);

            // Restarts on the same data folder. The login is done through the login page because
            // the player object is new.
            Game.Start(dataPath: data);
            var client = Game.Get<ClientManager>();
            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");
            client.LoginUsernameINP.text = "alice";
            client.LoginPasswordINP.text = "secret1";
            client.LoginButton.onClick.Invoke();
            Game.Until(() => NetworkClient.localPlayer != null && client.GamePage.activeSelf, 15f, "the game page");
            // The saved harpoon choice can arrive after login, so it is waited for before the
            // cannon is checked.
            Game.Until(() => NetworkClient.localPlayer.GetComponent<AttackSystem>().Harpoon == "Eliteharpoon", what: "the saved choice");
            Assert.Equal("Eliteball", NetworkClient.localPlayer.GetComponent<AttackSystem>().Cannon);
        }

        [Fact]
        public void GunpowderAndArmorAreUsedUpWhileOn()
        {
            using var backend = new Backend("--code", Arms);
            Game.Start();
            Player me = Armed();
            var db = Game.Get<DatabaseController>();
            var attack = me.GetComponent<AttackSystem>();
            var npc = Spawned<NpcController>("1/1");
            Beside(me, npc);
            Game.Click(npc.transform.position);

            // K switches gunpowder on and J switches armor on; each press flips the toggle.
            Game.Press(KeyCode.K);
            Game.Press(KeyCode.J);
            Assert.True(Game.Get<CanvasController>().GunpowderUI.activeSelf);
            Assert.True(attack.isArmor);
            // The NPC fires back, so that hit also uses an armor; the count is read again before
            // the direct hit below.
            Game.Press(KeyCode.F); // the NPC answers: its shot takes an armor too
            // One shot with gunpowder on uses one of the 3 gunpowders.
            Game.Fast(() => (long)db.Gunpowder == 2, what: "the gunpowder");
            long armor = db.Armor;
            attack.TakeDamageServer(me.gameObject, npc.gameObject, 100);
            // While armor is on, each hit taken costs exactly one armor.
            Assert.Equal(armor - 1, (long)db.Armor);

            // The second press switches each toggle off, and later hits no longer use armor.
            Game.Press(KeyCode.K);
            Game.Press(KeyCode.J);
            Assert.False(Game.Get<CanvasController>().GunpowderUI.activeSelf);
            Assert.False(attack.isArmor);
            attack.TakeDamageServer(me.gameObject, npc.gameObject, 100);
            Assert.Equal(armor - 1, (long)db.Armor);
        }

        [Fact]
        public void TogglesNeedTheirItems()
        {
            using var backend = new Backend();
            Game.Start();
            Player me = AccountTests.LogIn();

            // Without any gunpowder or armor in stock, both toggles are refused and stay off.
            Game.Press(KeyCode.K);
            Game.Press(KeyCode.J);

            Assert.False(Game.Get<CanvasController>().GunpowderUI.activeSelf);
            Assert.False(me.GetComponent<AttackSystem>().isArmor);
            Assert.Contains("'NoGunpowder'", KillInfo());
            Assert.Contains("'NoArmor'", KillInfo());
        }

        [Fact]
        public void ASpeedStoneBoostsForFiveSecondsThenCoolsDown()
        {
            using var backend = new Backend("--code", Arms);
            Game.Start();
            Player me = Armed();
            var db = Game.Get<DatabaseController>();
            var move = me.GetComponent<PlayerMovementController>();

            // The first V uses one of the 2 stones and starts the boost.
            Game.Press(KeyCode.V);
            Assert.Equal(1, (long)db.SpeedStone);
            Assert.True(move.OnSpeedUp);
            // The boost ends within 6 seconds. V pressed during the cooldown that follows uses no
            // stone.
            Game.Fast(() => !move.OnSpeedUp, 6f, "the boost's end");
            Game.Press(KeyCode.V);
            Assert.Equal(1, (long)db.SpeedStone);
            // Once the cooldown has run out within 11 seconds, V uses the last stone, leaving 0.
            Game.Fast(() => (float)move.speedUpCooldownTimer <= 0f, 11f, "the cooldown");
            Game.Press(KeyCode.V);
            Assert.Equal(0, (long)db.SpeedStone);
        }

        [Fact]
        public void ASunkShipShowsTheDeathScreenAndRespawns()
        {
            using var backend = new Backend("--code", Arms);
            Game.Start();
            Player me = Armed();
            // With one cannon the player's shot leaves the NPC afloat, so the NPC fires back.
            Game.Get<DatabaseController>().Cannon15E = 1; // one cannon: a shot that leaves the NPC afloat
            var canvas = Game.Get<CanvasController>();
            var npc = Spawned<NpcController>("1/1");
            // Leaves the player with 50 HP, low enough for the NPC's answer to sink the ship.
            me.GetComponent<AttackSystem>().TakeDamageServer(me.gameObject, npc.gameObject, me.Hp - 50);
            Beside(me, npc);
            Game.Click(npc.transform.position);

            Game.Press(KeyCode.F); // the NPC answers the shot and sinks the ship
            Game.Fast(() => canvas.DeadParent.activeSelf, 10f, "the death screen");

            // The death is counted once in the saved totals.
            Assert.Equal(1, (long)Game.Get<DatabaseController>().TotalDead);
            // The respawn button appears a few seconds after the death screen.
            Game.Fast(() => Host.Combat.RespawnButton.gameObject.activeInHierarchy, 4f, "the respawn button");
            Host.Combat.RespawnButton.onClick.Invoke();
            Game.Until(() => NetworkClient.localPlayer != null && NetworkClient.localPlayer.GetComponent<Player>().Hp > 0, what: "the new ship");
            Assert.False(canvas.DeadParent.activeSelf);
            // The new ship comes back on map 1/1, where the old one sank.
            Assert.Equal("1/1", NetworkClient.localPlayer.GetComponent<Player>().Map);
        }

        [Fact]
        public void AnItemDraggedOntoTheHotbarIsUsedByTheSlotsKey()
        {
            using var backend = new Backend("--code", Arms);
            Game.Start();
            Armed();
            var db = Game.Get<DatabaseController>();
            Game.Get<CanvasController>().OpenItemMenu();
            var stone = Game.Get<CanvasController>().SlotButtons.Single(s => s.Name == "SpeedStone").gameObject;
            var slot = Host.Combat.Hotbar[0];

            // Drag data naming the stone as the dragged object and the first hotbar slot as the
            // one under the pointer.
            var drag = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pointerDrag = stone, pointerEnter = slot.gameObject };
            // Plays the begin-drag, drop and end-drag calls in the order the event system would
            // make them.
            stone.GetComponent<ItemDragger>().OnBeginDrag(drag);
            slot.OnDrop(drag);
            stone.GetComponent<ItemDragger>().OnEndDrag(drag);
            // Alpha1 uses the item held in the first hotbar slot.
            Game.Press(KeyCode.Alpha1);

            Assert.Equal("SpeedStone", slot.itemName);
            // The slot now holds the stone, and using it took the count from 2 to 1.
            Assert.Equal(1, (long)db.SpeedStone);
        }
    }
}
