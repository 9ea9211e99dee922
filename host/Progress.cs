// The scene's objects and prefabs for the progress jobs.
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Progress
    {
        public static void Setup()
        {
            var canvas = Scene.Get<CanvasController>();

            // Leaderboards: a row has Place, Name and Point; the page dropdown lists the ten boards.
            var boards = Scene.Get<LeaderboardController>();
            canvas.IsLeaderboardFirst = true;
            foreach (var row in new[] { boards.LeaderboardOBJPrefabGO, boards.Bottom3_1GO, boards.Bottom3_2GO, boards.Bottom3_3GO })
                Texts(row, "Place", "Name", "Point");
            foreach (var page in new[] { "Rank", "ExperiencePointLeaderboard", "ElitePointLeaderboard", "BattlePointLeaderboard",
                         "PlayerSunkLeaderboard", "NpcSunkLeaderboard", "DamageDealtToPlayersLeaderboard",
                         "DamageDealtToTowersLeaderboard", "TotalDeadLeaderboard", "EventPointLeaderboard" })
                boards.PageDropdown.options.Add(new TMP_Dropdown.OptionData(page));
            boards.PageDropdown.onValueChanged.AddListener(_ => boards.DropdownChanged());
            Scene.Page(canvas.LeaderboardGO, boards.LeaderboardOBJParentGO, boards.Bottom3_1GO, boards.Bottom3_2GO, boards.Bottom3_3GO);
            Scene.Buttons(canvas.LeaderboardGO, boards.FirstPage, boards.PreviousPage, boards.NextPage, boards.LastPage);
            Scene.Buttons(Scene.Shared("GamePage"), canvas.OpenQuest, canvas.OpenLogbook, canvas.OpenLeaderboard, canvas.OpenAnnouncementGameGO);
            Scene.Page(Scene.Shared("GamePage"), canvas.KillInfoParent);

            // Logbook and kill info (the first spawn writes the welcome line): a kill-info line is a text; a logbook entry has its time and its text.
            canvas.WelcomeToSeaFirst = true;
            if (canvas.KillInfoPrefab.GetComponent<TextMeshProUGUI>() == null) canvas.KillInfoPrefab.AddComponent<TextMeshProUGUI>();
            if (canvas.UILogbookDraft.transform.childCount == 0)
            {
                Texts(canvas.UILogbookDraft, "Date");
                Child(canvas.UILogbookDraft, "Text").AddComponent<TMP_InputField>();
            }
            Scene.Page(canvas.LogbookUI, canvas.UILogbookParent);

            // Announcements: an entry has its content and date.
            Texts(canvas.AnnouncementGameDraftGO, "Content", "Date");
            Scene.Page(canvas.AnnouncementGameGO, canvas.AnnouncementGameParentGO);
            Scene.Buttons(canvas.AnnouncementGameGO, canvas.CloseAnnouncementGameGO);

            // Quests: a quest entry has its name, the daily and exam marks and its id; the side lists are texts.
            var quests = Scene.Get<QuestController>();
            Texts(quests.QuestUIDraft, "QuestName");
            Child(quests.QuestUIDraft, "DailyInfo").SetActive(false);
            Child(quests.QuestUIDraft, "ExamInfo").SetActive(false);
            quests.QuestUIDraft.AddComponent<QuestInfoUI>();
            quests.LastQuestInfo = null; // no quest is picked until one is clicked
            foreach (var draft in new[] { quests.QuestInfoSideDraft, quests.QuestCountSideDraft, quests.QuestPrizeInfoSideDraft, quests.QuestPrizeCountSideDraft })
                draft.AddComponent<TextMeshProUGUI>();
            Texts(quests.MiniQuestUIDraft, "Name", "Count");
            // A quest row's click picks its quest; the page's lists, its take and abandon buttons with their
            // confirmations, and the mini quest panel.
            Scene.Button(quests.QuestUIDraft, quests.SwitchQuest, quests.QuestUIDraft.GetComponent<QuestInfoUI>());
            Scene.Page(canvas.QuestGO, quests.QuestUIParent, quests.QuestInfoSideParent, quests.QuestCountSideParent, quests.QuestPrizeInfoSideParent, quests.QuestPrizeCountSideParent);
            Scene.Nest(canvas.QuestGO, quests.Sure1TopLeftGO, quests.Sure2TopLeftGO, quests.Sure1, quests.Sure2, quests.YouCannotTakeExamGO);
            Scene.Buttons(quests.Sure1TopLeftGO, quests.OpenSure1);
            Scene.Buttons(quests.Sure2TopLeftGO, quests.OpenSure2);
            Scene.Buttons(quests.Sure1, quests.Sure1Void, quests.CloseSure1);
            Scene.Buttons(quests.Sure2, quests.Sure2Void, quests.CloseSure2);
            Scene.Buttons(quests.YouCannotTakeExamGO, quests.CloseYouCannotTakeExamGO);
            Scene.Page(quests.MiniQuestGO, quests.MiniQuestUIParent);
            Scene.Buttons(quests.MiniQuestGO, quests.CloseMiniQuestSystem);

            // Tutorial: it sits on the game page, so it starts with the game; its second page writes its text.
            var tutorial = Scene.Get<TutorialController>();
            tutorial.transform.SetParent(Scene.Shared("GamePage").transform, false);
            tutorial.LeagueOfSeaTutorialUI.SetActive(true);
            Texts(tutorial.SecondTutorialUI, "Title", "Text");
            var writing = tutorial.SecondTutorialUI.transform.GetChild(1).gameObject.AddComponent<WritingEffect>();
            writing.textMeshPro = writing.GetComponent<TextMeshProUGUI>();
            writing.fullText = "Click on the sea to sail there!";
            // The tutorial's buttons: fire at the target, then the ship and code buttons it points at, then the code.
            Scene.Buttons(tutorial.FireTutorial, tutorial.TutorialFire);
            Scene.Buttons(tutorial.ShipTutorialHoverGO, tutorial.OpenShip);
            Scene.Buttons(tutorial.EnterCodeTutorialHoverGO, tutorial.OpenEnterCode);
            Scene.Buttons(tutorial.FourthPage, tutorial.FinishTutorial);

            Islands();
        }

        // Islands: one IslandMap a map (island_data's maps, MapPositions' keys), found by GameObject.Find(map) as the
        // path region/number; its twelve tower places on a ring round the map's centre. A tower shows its HP bar and
        // name under its first child, and finds the ships in range on every layer.
        static void Islands()
        {
            var islands = Scene.Get<IslandController>();
            var tower = EngineLoop.MakePrefab(new GameObject("Tower"));
            tower.tag = "Tower";
            var bar = Child(tower, "Hp");
            tower.AddComponent<NetworkIdentity>();
            tower.AddComponent<SpriteRenderer>();
            tower.AddComponent<CapsuleCollider2D>().size = new Vector2(0.04f, 0.08f);
            var towerController = tower.AddComponent<TowerController>();
            towerController.TowerSprite = tower.GetComponent<SpriteRenderer>();
            towerController.TowerHpIMG = Child(bar, "HpBar").AddComponent<Image>();
            towerController.TowerNameTMP = Child(bar, "Name").AddComponent<TextMeshProUGUI>();
            towerController.FireEffect = Child(tower, "FireEffect");
            towerController.UpgradeAnim = Child(tower, "UpgradeAnim");
            towerController.ProjectilePrefab = Combat.Hollowball;
            towerController.Layer = ~0;
            Scene.Wire(towerController);
            islands.TowerPrefab = tower;
            var canvas = Scene.Get<CanvasController>();
            canvas.FleetUpdatePageGO = canvas.FleetUpgradePage.gameObject;
            canvas.FleetUpdatePageGO.SetActive(false);
            canvas.FleetUpgradePageRightSide = canvas.FleetUpgradePage.FleetUpgradeRightSide;
            // The island's upgrade button, and the upgrade page: a button a tower, the level dropdown of three levels,
            // the upgrade, its results and the info page.
            var page = canvas.FleetUpgradePage;
            Scene.Buttons(canvas.UpgraderUI, canvas.OpenUpgradePage);
            Scene.Buttons(page.gameObject, canvas.CloseUpgradePage, canvas.OpenFleetUpgradeInfoPage);
            for (int n = 1; n <= 12; n++) Scene.Button(page.gameObject, page.ChangeTowerPage, n.ToString(), "ChangeTowerPage" + n);
            for (int level = 1; level <= 3; level++) page.UpgradeLevelDropdown.options.Add(new TMP_Dropdown.OptionData(level.ToString()));
            page.UpgradeLevelDropdown.onValueChanged.AddListener(_ => page.OnUpgradeLevelDropdownChanged());
            Scene.Buttons(page.FleetUpgradeRightSide, page.UpgradeVoid);
            Scene.Buttons(page.SuccessfulResult, page.CloseSuccessfulResult);
            Scene.Buttons(page.FaillResult, page.CloseFaillResult);
            Scene.Buttons(canvas.FleetUpgradeInfoPage, canvas.CloseFleetUpgradeInfoPage);

            var maps = new List<IslandMap>();
            var regions = new Dictionary<string, GameObject>();
            foreach (var (map, centre) in Scene.Get<MapPositions>().mapPositions)
            {
                string[] path = map.Split('/');
                GameObject go;
                if (path.Length == 1) go = new GameObject(map);
                else
                {
                    if (!regions.TryGetValue(path[0], out var region)) regions[path[0]] = region = new GameObject(path[0]);
                    go = Child(region, path[1]);
                }
                go.transform.position = centre;
                go.AddComponent<NetworkIdentity>();
                go.AddComponent<MinimapFleetSetter>();
                var places = go.AddComponent<TowerSpawnPositions>();
                places.Positions = new List<Vector3> { centre };
                for (int n = 1; n <= 12; n++)
                    places.Positions.Add(centre + 0.35f * new Vector3(Mathf.Cos(n * Mathf.PI / 6f), Mathf.Sin(n * Mathf.PI / 6f), 0f));
                // The island's trigger round its tower places, where a fleet's leader reaches the upgrade page. It is kept
                // out of the clicks' raycasts (layer Ignore Raycast), so a click inside finds the ship or tower there.
                var area = Child(go, "Island");
                area.tag = "Island";
                area.layer = 2;
                var ring = area.AddComponent<CircleCollider2D>();
                ring.isTrigger = true;
                ring.radius = places.Positions.Max(p => Vector3.Distance(p, centre)) + 0.05f;
                var island = go.AddComponent<IslandMap>();
                island.Map = map;
                Scene.Wire(island);
                maps.Add(island);
            }
            islands.IslandMaps = maps.ToArray();
            Scene.Get<FleetController>().IslandMaps.AddRange(maps);
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static void Texts(GameObject parent, params string[] names)
        {
            foreach (var name in names) Child(parent, name).AddComponent<TextMeshProUGUI>();
        }
    }
}
