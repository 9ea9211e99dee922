// The scene's objects and prefabs for the combat jobs: the server's NPC, monster and admiral ships with their spawn
// counts, the shots the ships fire, and the combat buttons.
using System.Collections.Generic;
using Mirror;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Combat
    {
        // QuestController's NPC names, numbered as the backend's quest_data numbers them, with the region they sail in;
        // in each quest the last two it lists are sea monsters (hunted with the harpoon).
        static readonly (int Id, string Name, string Region, bool Monster)[] Ships =
        {
            (1, "Red Korsar", "1", false), (2, "Rat Pack", "1", false), (3, "Azzlan", "1", true), (4, "Wreck", "1", true),
            (5, "Wild 13", "2", false), (6, "Gigantur", "2", true), (7, "Moby Dick", "2", true),
            (8, "Los Renegardos", "3", false), (9, "Orca", "3", true), (10, "Serena", "3", true),
            (11, "Morgan's Buccaneers", "4", false), (12, "Trinidad", "4", false), (13, "Octalus", "4", true), (14, "Trankus", "4", true),
            (15, "Sinclair's Men", "5", false), (16, "Calico's Jack", "5", false), (17, "Big Taipan", "5", true), (18, "Fiery Phoenix", "5", true),
            (19, "Lost Amistodares", "6", false), (20, "Iguana", "6", true),
            (21, "Flying Dutchman", "7", false), (22, "Raskvarik", "7", true), (23, "Zirkzeaa", "7", true),
            (24, "Tortuga Gang", "8", false), (25, "Berenga", "8", true), (26, "Azurenos", "8", true),
        };

        // Every NPC and monster prefab by its NpcData.NpcId; the admirals by region number (AdmiralPrefabList's index).
        public static Dictionary<int, GameObject> Npcs { get; } = new Dictionary<int, GameObject>();
        public static Dictionary<int, GameObject> Admirals { get; } = new Dictionary<int, GameObject>();
        public static GameObject EventShip { get; private set; }
        public static GameObject Hollowball { get; private set; }
        public static GameObject Harpoon { get; private set; }
        public static GameObject Rocket { get; private set; }

        public static void Setup()
        {
            number = null;
            Npcs.Clear();
            Admirals.Clear();
            // The managers the ships' scripts reach through Instance or GameObject.Find.
            new GameObject("NpcMovementManager").AddComponent<NpcMovementManager>();
            new GameObject("PathRequestManager").AddComponent<PathRequestManager>();
            new GameObject("RespawnManager").AddComponent<RespawnManager>();

            Hollowball = Shot("Hollowball", false);
            var firework = Shot("Fireworkball", false);
            var snowball = Shot("Snowball", false);
            var healball = Shot("Healball", false);
            Harpoon = Shot("Harpoon", true);
            Rocket = EngineLoop.MakePrefab(new GameObject("Rocket"));
            Rocket.AddComponent<SpriteRenderer>();
            Scene.Wire(Effects(Rocket.AddComponent<RocketMovement>()));

            var attack = Prefabs.Player.GetComponent<AttackSystem>();
            Set(attack, "HollowballPrefab", Hollowball);
            Set(attack, "FireworkballPrefab", firework);
            Set(attack, "SnowballPrefab", snowball);
            Set(attack, "HealballPrefab", healball);
            Set(attack, "HarpoonPrefab", Harpoon);
            Set(attack, "RocketPrefab", Rocket);
            // No target is chosen in the prefab.
            attack.Target = attack.NewTarget = null;
            attack.TargetNpcData = null;

            foreach (var s in Ships)
            {
                int level = int.Parse(s.Region);
                Npcs[s.Id] = Ship(s.Name, s.Monster ? "Monster" : "Npc", s.Id, s.Region + "/1", (s.Monster ? 100 : 200) * level, 100 * level,
                    new List<string> { "Gold", "Tp", "Ep" }, new List<int> { 100 * level, 50 * level, 20 * level });
            }
            // AdmiralPrefabList is indexed by the region's number, so its first entry stands for no region.
            var spawner = Scene.Get<NpcSpawnSystem>();
            for (int region = 0; region <= 8; region++)
            {
                Admirals[region] = Ship("Admiral " + region, "Admiral", 100 + region, region + "/1", 3000 * (region + 1), 300 * (region + 1),
                    new List<string> { "Gold", "Tp", "Pearl" }, new List<int> { 1000 * (region + 1), 500 * (region + 1), 5 });
                spawner.AdmiralPrefabList.Add(Admirals[region]);
            }
            foreach (var s in Ships) (s.Monster ? spawner.MonsterPrefabList : spawner.NpcPrefabList).Add(Npcs[s.Id]);
            // One of each prefab in each subregion of its region; an admiral after five NPC kills in a region.
            spawner.NpcCount = 1;
            spawner.MonsterCount = 1;
            spawner.AdmiralSpawnCount = 5;
            // The event spawner's ship (an admiral-like boss that respawns); the spawner stays off (Active false), as
            // between events.
            var events = Scene.Get<EventSpawnSystem>();
            EventShip = Ship("Event Ship", "EventNpc", 99, "2/1", 1500, 200, new List<string> { "Gold", "EventPoint" }, new List<int> { 500, 10 });
            events.NpcPrefabList.Add(EventShip);
            events.NpcCount = 1;
            events.AdmiralSpawnCount = 5;

            // The card of a ship that hits the player: frame, ship picture, name, bar frame, HP bar and HP text.
            var canvas = Scene.Get<CanvasController>();
            canvas.isFirstSpawn = true; // the first ship of a session keeps the stored HP; a respawned one starts low
            var card = canvas.DamageInfo2Draft;
            card.AddComponent<TakeDamageInfo>();
            foreach (var (part, type) in new[] { ("Frame", typeof(Image)), ("Ship", typeof(Image)), ("Name", typeof(TextMeshProUGUI)),
                         ("HpFrame", typeof(Image)), ("Hp", typeof(Image)), ("HpText", typeof(TextMeshProUGUI)) })
            {
                var child = new GameObject(part, type);
                child.transform.SetParent(card.transform, false);
            }
            canvas.FireButton.onClick.AddListener(canvas.UIFire);
            canvas.RepairButton.onClick.AddListener(canvas.UIRepair);
            canvas.SeizeButton.onClick.AddListener(() => canvas.UISeize("PrivateKeyForFunction"));
            foreach (var entry in canvas.CannonballList) entry.AddComponent<Button>().onClick.AddListener(() => canvas.ChangeCannon(entry));
            foreach (var entry in canvas.HarpoonList) entry.AddComponent<Button>().onClick.AddListener(() => canvas.ChangeHarpoon(entry));
            var net = Scene.Get<CanvasControllerNetwork>();
            // The death screen shows its respawn button three seconds after it opens.
            RespawnButton = Scene.Button(canvas.DeadParent, net.Respawn, "PKey");
            RespawnButton.gameObject.SetActive(false);
            canvas.DeadParent.AddComponent<RespawnTimer>().RespawnGO = RespawnButton.gameObject;
            // The HUD's menus, the auto-fire switch and the server's kill list.
            Scene.Buttons(Scene.Shared("GamePage"), canvas.OpenCannonMenu, canvas.OpenHarpoonMenu, canvas.OpenItemMenu, net.OpenServerKillList);
            Scene.Buttons(canvas.AutoFireOffUI, canvas.AutoFireOnButton);
            Scene.Buttons(canvas.AutoFireOnUI, canvas.AutoFireOffButton);
            Scene.Buttons(net.ServerKillListGO, net.CloseServerKillList);

            // The item menu's rows (a name and the item's button, which can be dragged onto the hotbar) and the
            // hotbar's slots, keyed 1 to 4.
            var layout = canvas.ItemMenuGO.transform.Find("Layout")?.gameObject ?? Child(canvas.ItemMenuGO, "Layout");
            foreach (var (item, use) in new (string, UnityEngine.Events.UnityAction)[] {
                         ("SpeedStone", () => canvas.Speed("PrivateKeyForFunction")), ("Rocket", () => canvas.UIRocket("PrivateKeyForFunction")),
                         ("Gunpowder", canvas.UIGunpowder), ("Armor", canvas.UIArmor) })
            {
                var row = Child(layout, item);
                Child(row, "HarpoonName").AddComponent<TextMeshProUGUI>();
                var button = Child(row, item);
                button.AddComponent<Image>().sprite = Resources.Load<Sprite>(item);
                button.AddComponent<Button>().onClick.AddListener(use);
                var name = button.AddComponent<ItemName>();
                name.Name = item;
                name.HasTimerItem = item == "Rocket" || item == "SpeedStone";
                // The button's picture, its count (the canvas's count text of the item) and its timer, in that order.
                Child(button, "Image").AddComponent<Image>();
                var count = (Component)typeof(CanvasController).GetField(item + "CountTMP").GetValue(canvas);
                count.name = "HarpoonCount";
                count.transform.SetParent(button.transform, false);
                Child(button, "Time").AddComponent<TextMeshProUGUI>();
                button.AddComponent<ItemDragger>();
                canvas.SlotButtons.Add(name);
            }
            // The hotbar: its four slots side by side at the bottom of the screen.
            var hotbar = Child(canvas.gameObject, "Hotbar");
            hotbar.AddComponent<Canvas>();
            Hotbar = new ItemSlot[4];
            for (int i = 0; i < Hotbar.Length; i++)
            {
                var slot = Child(hotbar, "ItemSlot" + (i + 1));
                slot.AddComponent<Image>();
                slot.AddComponent<Button>();
                slot.transform.position = new Vector3(810f + 100f * i, 60f, 0f);
                Child(slot, "CooldownImage").AddComponent<Image>();
                Child(slot, "ItemCount").AddComponent<TextMeshProUGUI>();
                Child(slot, "TimerTMP").AddComponent<TextMeshProUGUI>();
                Hotbar[i] = slot.AddComponent<ItemSlot>();
                Hotbar[i].Key = KeyCode.Alpha1 + i;
                Scene.Wire(Hotbar[i]);
            }
        }

        public static Button RespawnButton { get; private set; }
        public static ItemSlot[] Hotbar { get; private set; }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // An enemy ship as the scripts read it: a first child holding the turning "TGO" and the target reticle, a hull
        // sprite, a small collider to click, an A* mover the scripts drive themselves, the HP bar, name and minimap mark.
        static GameObject Ship(string name, string tag, int id, string map, int hp, int damage, List<string> prizeKeys, List<int> prizeValues)
        {
            var go = EngineLoop.MakePrefab(new GameObject(name));
            go.tag = tag;
            var body = new GameObject("GameObject");
            body.transform.SetParent(go.transform, false);
            new GameObject("TGO").transform.SetParent(body.transform, false);
            var reticle = new GameObject("TargetPlayerReticle");
            reticle.AddComponent<SpriteRenderer>();
            reticle.transform.SetParent(body.transform, false);
            reticle.SetActive(false);
            var lowHp = new GameObject("BLLowHP");
            lowHp.transform.SetParent(go.transform, false);
            lowHp.SetActive(false);
            var minimap = new GameObject("Minimap");
            minimap.transform.SetParent(go.transform, false);

            Prefabs.Hull(go, 0.02f);
            var data = go.AddComponent<NpcData>();
            data.NpcId = id;
            data.NpcName = name;
            data.NpcHp = hp;
            data.NpcSpeed = 0.03f;
            data.NpcMap = map;
            data.NpcRange = 0.06f;
            data.NpcDamage = damage;
            data.NpcSpriteList = new Sprite[8];
            for (int i = 0; i < 8; i++) data.NpcSpriteList[i] = Resources.Load<Sprite>(name + i);
            data.NpcPrizeKeysList = prizeKeys;
            data.NpcPrizeValuesList = prizeValues;
            data.NpcLastHitPrizeKeysList = new List<string>(prizeKeys);
            data.NpcLastHitPrizeValuesList = new List<int>(prizeValues);

            Scene.Wire(go.AddComponent<NpcMovementController>());
            var visual = go.AddComponent<NpcMovementController2>();
            visual.BLLowHPPrefab = lowHp;
            visual.SpriteList = data.NpcSpriteList;
            visual._isAdmiral = tag == "Admiral" || tag == "EventNpc";
            if (tag == "Npc")
            {
                var npc = go.AddComponent<NpcController>();
                npc.ProjectilePrefab = Hollowball;
                Set(npc, "NpcMinimapSpriteRenderer", minimap.AddComponent<SpriteRenderer>());
                Scene.Wire(npc);
            }
            else if (tag == "Monster")
            {
                var monster = go.AddComponent<MonsterController>();
                monster.DamageInfoSprite = Resources.Load<Sprite>(name);
                Scene.Wire(monster);
            }
            else
            {
                var admiral = go.AddComponent<AdmiralController>();
                admiral.ProjectilePrefab = Hollowball;
                admiral.Layer = ~0;
                admiral.IsEventNpc = tag == "EventNpc";
                Scene.Wire(admiral);
            }
            Scene.Wire(visual);
            return go;
        }

        // A shot's visual: the flying ball and the damage number it leaves (its first child holds the text, with the
        // gunpowder and armor marks under it).
        static GameObject Shot(string name, bool harpoon)
        {
            var go = EngineLoop.MakePrefab(new GameObject(name));
            var ball = go.AddComponent<CannonballMovement>();
            ball.CannonSpriteRenderer = go.AddComponent<SpriteRenderer>();
            ball.IsHarpoon = harpoon;
            Scene.Wire(Effects(ball));
            return go;
        }

        static GameObject number, explosion, fire, fireCrit;

        static Component Effects(Component shot)
        {
            if (number == null)
            {
                number = EngineLoop.MakePrefab(new GameObject("DamageAnimation"));
                number.AddComponent<DamageAnimation>();
                var text = new GameObject("Text");
                text.AddComponent<TextMeshProUGUI>();
                text.transform.SetParent(number.transform, false);
                foreach (var mark in new[] { "Gunpowder", "Armor" })
                {
                    var m = new GameObject(mark);
                    m.transform.SetParent(text.transform, false);
                    m.SetActive(false);
                }
                explosion = EngineLoop.MakePrefab(new GameObject("Explosion"));
                fire = EngineLoop.MakePrefab(new GameObject("FireEffect"));
                fireCrit = EngineLoop.MakePrefab(new GameObject("FireEffectCrit"));
            }
            Set(shot, "DamageAnimationPrefab", number);
            Set(shot, "ExplosionPrefab", explosion);
            Set(shot, "FireEffect", fire);
            Set(shot, "FireEffectCrit", fireCrit);
            return shot;
        }

        // An inspector field the scripts keep private ([SerializeField]).
        static void Set(Component c, string field, object value) =>
            c.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                .SetValue(c, value);
    }
}
