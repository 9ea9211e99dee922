/*
 * Holds a fixed table of quest definitions and the player's kill progress per quest, drives the
 * quest list, detail panel and compact tracker UI, and reports progress to a server. Awake fills
 * QuestData with twelve definitions, and the server's encrypted reply to "quest_data" replaces
 * Quests and rebuilds the list. Each kill goes to UpdateQuestsWithNpcId, which advances the active
 * quest, queues an "id:counts" entry in Json, and calls CompletedController to pay prizes once
 * every count is reached. The one-second UpdateDataClient poll encrypts the queued entries and
 * sends them as "update_quest". An ActiveQuestId of 0 means no quest is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using Unity.Mathematics;
using Mirror;
using Newtonsoft.Json;

public class QuestController : NetworkBehaviour
{
    [SerializeField]
    public ServerInfo ServerInfo;
    public ServerRequestSender ServerRequestSender;
    public CanvasController CanvasController;
    public DatabaseController DatabaseController;

    /// <summary>
    /// Static quest definitions keyed by quest id; requirement, label and prize lists are matched
    /// by index with the progress lists in Quests.
    /// </summary>
    private Dictionary<int, QuestInfo> QuestData = new Dictionary<int, QuestInfo>();
    /// <summary>
    /// The player's progress records, empty until GetQuestsFromDBRPC replaces the whole list with
    /// the server's data.
    /// </summary>
    private List<Quest> Quests = new List<Quest>();
    /// <summary>
    /// Pending progress entries, each stored as "questId:c1,c2,...+"; UpdateDataClient empties it
    /// once it has sent them.
    /// </summary>
    private string Json = "";

    public GameObject QuestUIParent;
    public GameObject QuestUIDraft;

    [Header("Quest Info Side UI")]
    public GameObject QuestInfoSideParent;
    public GameObject QuestInfoSideDraft;
    public GameObject QuestCountSideParent;
    public GameObject QuestCountSideDraft;
    public GameObject QuestPrizeInfoSideParent;
    public GameObject QuestPrizeInfoSideDraft;
    public GameObject QuestPrizeCountSideParent;
    public GameObject QuestPrizeCountSideDraft;
    public GameObject Sure1TopLeftGO;
    public GameObject Sure2TopLeftGO;
    public GameObject Sure1;
    public GameObject Sure2;
    /// <summary>
    /// Set by SwitchQuest; Sure1Void, Sure2Void and the refresh after a kill all read it, so a
    /// quest must have been selected before those paths run.
    /// </summary>
    public QuestInfoUI LastQuestInfo;

    [Header("MiniQuest")]
    public bool IsMiniQuestSystemOpen = true;
    public GameObject MiniQuestGO;
    public GameObject MiniQuestUIParent;
    public GameObject MiniQuestUIDraft;

    /// <summary>
    /// While IsCheatDetected is set, UpdateDataClient sends nothing and keeps the queued entries.
    /// </summary>
    public AntiCheat AntiCheat;

    public GameObject YouCannotTakeExamGO;

    /// <summary>
    /// Skipped in batch mode, so a headless process registers no definitions. The last two AddQuest
    /// arguments are isDaily and isExam. Ids 11 and 12 are daily, ids 6, 8 and 10 are neither, and
    /// every other id is an exam. Requirements pair with the target labels by index: quest 1 needs
    /// 20 of the first target, 20 of the second and 10 each of the third and fourth.
    /// </summary>
    void Awake()
    {
        if (Application.isBatchMode) return;

        int levelId1 = 1;
        string questName1 = "Pirate Hunt";
        List<int> npcKilledListParsed1 = new List<int> { 20, 20, 10, 10 };
        List<string> questInfoList1 = new List<string> { "Red Korsar", "Rat Pack", "Azzlan", "Wreck" };
        List<string> PrizeListKeys1 = new List<string> { "Tp", "Hollowball", "Eliteball", "Cannon15I" };
        List<int> PrizeListValues1 = new List<int> { 4100, 10000, 20000, 5 };
        AddQuest(levelId1, questName1, npcKilledListParsed1, questInfoList1, PrizeListKeys1, PrizeListValues1, false, true);

        int levelId2 = 2;
        string questName2 = "Destroy Fleet";
        List<int> npcKilledListParsed2 = new List<int> { 40, 20, 10, 10 };
        List<string> questInfoList2 = new List<string> { "Wild 13", "Rat Pack", "Gigantur", "Moby Dick" };
        List<string> PrizeListKeys2 = new List<string> { "Tp", "Hollowball", "Eliteball", "Cannon15I" };
        List<int> PrizeListValues2 = new List<int> { 13200, 25000, 20000, 20 };
        AddQuest(levelId2, questName2, npcKilledListParsed2, questInfoList2, PrizeListKeys2, PrizeListValues2, false, true);

        int levelId3 = 3;
        string questName3 = "End of War";
        List<int> npcKilledListParsed3 = new List<int> { 50, 50, 15, 15 };
        List<string> questInfoList3 = new List<string> { "Wild 13", "Los Renegardos", "Orca", "Serena" };
        List<string> PrizeListKeys3 = new List<string> { "Tp", "Hollowball", "Eliteball", "Cannon15I" };
        List<int> PrizeListValues3 = new List<int> { 34100, 20000, 20000, 10 };
        AddQuest(levelId3, questName3, npcKilledListParsed3, questInfoList3, PrizeListKeys3, PrizeListValues3, false, true);

        int levelId4 = 4;
        string questName4 = "Siege Fortress";
        List<int> npcKilledListParsed4 = new List<int> { 100, 100, 20, 20 };
        List<string> questInfoList4 = new List<string> { "Morgan's Buccaneers", "Trinidad", "Octalus", "Trankus" };
        List<string> PrizeListKeys4 = new List<string> { "Tp", "Hollowball", "Eliteball", "Cannon15I" };
        List<int> PrizeListValues4 = new List<int> { 140800, 20000, 20000, 10 };
        AddQuest(levelId4, questName4, npcKilledListParsed4, questInfoList4, PrizeListKeys4, PrizeListValues4, false, true);

        int levelId5 = 5;
        string questName5 = "Bloody Raid";
        List<int> npcKilledListParsed5 = new List<int> { 130, 130, 40, 40 };
        List<string> questInfoList5 = new List<string> { "Sinclair's Men", "Calico's Jack", "Big Taipan", "Fiery Phoenix" };
        List<string> PrizeListKeys5 = new List<string> { "Tp", "Hollowball", "Eliteball" };
        List<int> PrizeListValues5 = new List<int> { 230150, 20000, 30000 };
        AddQuest(levelId5, questName5, npcKilledListParsed5, questInfoList5, PrizeListKeys5, PrizeListValues5, false, true);

        // Quest 6 has only two targets, so its progress record needs only two counts.
        int levelId6 = 6;
        string questName6 = "Sea Battle";
        List<int> npcKilledListParsed6 = new List<int> { 15, 15 };
        List<string> questInfoList6 = new List<string> { "Sinclair's Men", "Calico's Jack" };
        List<string> PrizeListKeys6 = new List<string> { "Tp", "Hollowball" };
        List<int> PrizeListValues6 = new List<int> { 30000, 2000 };
        AddQuest(levelId6, questName6, npcKilledListParsed6, questInfoList6, PrizeListKeys6, PrizeListValues6, false, false);

        // Id 7 has the same display name as id 6, but QuestData is keyed by id, so both entries
        // are kept.
        int levelId7 = 7;
        string questName7 = "Sea Battle";
        List<int> npcKilledListParsed7 = new List<int> { 150, 150, 50, 50 };
        List<string> questInfoList7 = new List<string> { "Sinclair's Men", "Lost Amistodares", "Iguana", "Moby Dick" };
        List<string> PrizeListKeys7 = new List<string> { "Tp", "Hollowball", "Eliteball" };
        List<int> PrizeListValues7 = new List<int> { 400000, 20000, 30000 };
        AddQuest(levelId7, questName7, npcKilledListParsed7, questInfoList7, PrizeListKeys7, PrizeListValues7, false, true);

        int levelId8 = 8;
        string questName8 = "Cannon Fire";
        List<int> npcKilledListParsed8 = new List<int> { 20, 20, 10, 10 };
        List<string> questInfoList8 = new List<string> { "Sinclair's Men", "Lost Amistodares", "Iguana", "Moby Dick" };
        List<string> PrizeListKeys8 = new List<string> { "Tp", "Hollowball" };
        List<int> PrizeListValues8 = new List<int> { 47100, 2000 };
        AddQuest(levelId8, questName8, npcKilledListParsed8, questInfoList8, PrizeListKeys8, PrizeListValues8, false, false);

        int levelId9 = 9;
        string questName9 = "Defend Harbor";
        List<int> npcKilledListParsed9 = new List<int> { 250, 250, 50, 50 };
        List<string> questInfoList9 = new List<string> { "Trinidad", "Flying Dutchman", "Raskvarik", "Zirkzeaa" };
        List<string> PrizeListKeys9 = new List<string> { "Tp", "Hollowball", "Eliteball" };
        List<int> PrizeListValues9 = new List<int> { 570000, 20000, 30000 };
        AddQuest(levelId9, questName9, npcKilledListParsed9, questInfoList9, PrizeListKeys9, PrizeListValues9, false, true);

        int levelId10 = 10;
        string questName10 = "Assault Wave";
        List<int> npcKilledListParsed10 = new List<int> { 60, 60, 30, 30 };
        List<string> questInfoList10 = new List<string> { "Trinidad", "Flying Dutchman", "Raskvarik", "Zirkzeaa" };
        List<string> PrizeListKeys10 = new List<string> { "Tp", "Hollowball" };
        List<int> PrizeListValues10 = new List<int> { 49500, 5000 };
        AddQuest(levelId10, questName10, npcKilledListParsed10, questInfoList10, PrizeListKeys10, PrizeListValues10, false, false);

        int levelId11 = 11;
        string questName11 = "Deadly Ambush";
        List<int> npcKilledListParsed11 = new List<int> { 20, 20, 10, 10 };
        List<string> questInfoList11 = new List<string> { "Tortuga Gang", "Flying Dutchman", "Berenga", "Azurenos" };
        List<string> PrizeListKeys11 = new List<string> { "Tp", "Hollowball", "Fireworkball" };
        List<int> PrizeListValues11 = new List<int> { 12000, 25000, 15000 };
        AddQuest(levelId11, questName11, npcKilledListParsed11, questInfoList11, PrizeListKeys11, PrizeListValues11, true, false);

        int levelId12 = 12;
        string questName12 = "Capture Ship";
        List<int> npcKilledListParsed12 = new List<int> { 10, 10, 10, 10 };
        List<string> questInfoList12 = new List<string> { "Tortuga Gang", "Flying Dutchman", "Berenga", "Azurenos" };
        List<string> PrizeListKeys12 = new List<string> { "Tp", "Hollowball" };
        List<int> PrizeListValues12 = new List<int> { 7000, 15000 };
        AddQuest(levelId12, questName12, npcKilledListParsed12, questInfoList12, PrizeListKeys12, PrizeListValues12, true, false);
    }

    /// <summary>
    /// Polls every second after a one-second delay, and never runs in batch mode.
    /// </summary>
    void Start()
    {
        if (Application.isBatchMode) return;

        InvokeRepeating("UpdateDataClient", 1, 1);
    }

    /// <summary>
    /// Rebuilds the quest list for the player's current level and shows only the quests that are
    /// not finished, in three passes: daily, then normal, then exam. Children named "Draft" are
    /// templates, so they are kept while every other child is destroyed. The daily and exam passes
    /// treat a missing progress entry as unmet. The normal pass uses Zip, which stops at the
    /// shorter list. For example, progress [20,20] against [20,20,10,10] hides a normal quest but
    /// still shows a daily or exam one.
    /// </summary>
    public void AddQuestsToUI()
    {
        foreach (Transform child in QuestUIParent.transform)
        {
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        }

        // Uses the same level as ControlOtherQuestsCompleted, so finishing exams can raise the
        // level that filters the list.
        int level = CalculateLevel();

        if (Quests != null)
        {
            foreach (var q in Quests.Where(q => q.IsDaily && q.LevelId == level))
            {
                QuestInfo questInfo = GetQuestById(q.QuestId);

                var currentList = q.NpcKilledListParsed;

                bool allRequirementsMet1 = questInfo.NpcKilledListParsed
                    .Select((required, index) => currentList.Count > index && currentList[index] >= required).All(x => x);

                if (!allRequirementsMet1)
                {
                    GameObject draft = Instantiate(QuestUIDraft, QuestUIParent.transform);
                    draft.transform.Find("QuestName").GetComponent<TextMeshProUGUI>().text = CanvasController.Localize(questInfo.QuestName);
                    draft.transform.Find("DailyInfo").gameObject.SetActive(true);
                    draft.SetActive(true);
                    draft.GetComponent<QuestInfoUI>().QuestId = q.QuestId;
                }
            }

            foreach (var q in Quests.Where(q => !q.IsDaily && !q.IsExam && q.LevelId == level))
            { 
                QuestInfo questInfo = GetQuestById(q.QuestId);

                var currentList = q.NpcKilledListParsed;
                var requiredList = questInfo.NpcKilledListParsed;

                bool allRequirementsMet = currentList.Zip(requiredList, (current, required) => current >= required).All(x => x);

                if (!allRequirementsMet)
                {
                    GameObject draft = Instantiate(QuestUIDraft, QuestUIParent.transform);
                    draft.transform.Find("QuestName").GetComponent<TextMeshProUGUI>().text = CanvasController.Localize(questInfo.QuestName);
                    draft.SetActive(true);
                    draft.GetComponent<QuestInfoUI>().QuestId = q.QuestId;
                }
            }

            foreach (var q in Quests.Where(q => q.IsExam && q.LevelId == level))
            {
                QuestInfo questInfo = GetQuestById(q.QuestId);

                var currentList = q.NpcKilledListParsed;

                bool allRequirementsMet = questInfo.NpcKilledListParsed
                    .Select((required, index) => currentList.Count > index && currentList[index] >= required).All(x => x);

                if (!allRequirementsMet)
                {
                    GameObject draft = Instantiate(QuestUIDraft, QuestUIParent.transform);
                    draft.transform.Find("QuestName").GetComponent<TextMeshProUGUI>().text = CanvasController.Localize(questInfo.QuestName);
                    draft.transform.Find("ExamInfo").gameObject.SetActive(true);
                    draft.SetActive(true);
                    draft.GetComponent<QuestInfoUI>().QuestId = q.QuestId;
                }
            }
        }

        IsMiniQuestSystemOpen = PlayerPrefs.GetInt("MiniQuest") == 1;
        IsMiniQuestSystemOpen = false;

        // Returns early when no quest is active; otherwise it rebuilds the tracker and activates
        // MiniQuestGO.
        OpenMiniQuestSystem();

        // Tracker visibility then follows the "MiniQuest" preference and overrides whatever
        // OpenMiniQuestSystem just set.
        if (PlayerPrefs.GetInt("MiniQuest") == 1)
        {
            MiniQuestGO.SetActive(true);
        }
        else
        {
            MiniQuestGO.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the detail panel for the selected entry and chooses which confirm button to show.
    /// QuestData is read before the progress lookup, so an id that was never registered throws here
    /// even without a progress record.
    /// </summary>
    public void SwitchQuest(QuestInfoUI questInfoUI) 
    { 
        LastQuestInfo = questInfoUI;
        int questId = questInfoUI.QuestId;
        QuestInfo questInfo = GetQuestById(questId);

        var relevantQuest = Quests.FirstOrDefault(q => q.QuestId == questId);

        // With no active quest, the start button (Sure1) shows while any quest in Quests, at any
        // level, is still unfinished. It stays hidden only when all of them are complete.
        if (DatabaseController.ActiveQuestId == 0)
        {
            bool allRequirementsMet = Quests.Count(q =>
            {
                return !GetQuestById(q.QuestId).NpcKilledListParsed
                    .Select((required, index) => q.NpcKilledListParsed.Count > index && q.NpcKilledListParsed[index] >= required).All(x => x);
            }) == 0;

            if (allRequirementsMet)
            {
                Sure1TopLeftGO.SetActive(false);
                Sure2TopLeftGO.SetActive(false);
            }
            else
            {
                Sure1TopLeftGO.SetActive(true);
                Sure2TopLeftGO.SetActive(false);
            }
        }
        else
        {
            // The Sure2 button, whose confirm path Sure2Void resets progress, shows only when the
            // selected quest is the active one.
            if (DatabaseController.ActiveQuestId == questId)
            {
                Sure1TopLeftGO.SetActive(false);
                Sure2TopLeftGO.SetActive(true);
            }
            else
            {
                Sure1TopLeftGO.SetActive(false);
                Sure2TopLeftGO.SetActive(false);
            }
        }

        // All four side lists are cleared before they are refilled, so repeated calls never stack
        // rows.
        foreach (Transform child in QuestInfoSideParent.transform)
        {
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        }

        foreach (Transform child in QuestCountSideParent.transform)
        {
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        }

        foreach (Transform child in QuestPrizeInfoSideParent.transform)
        {
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        }

        foreach (Transform child in QuestPrizeCountSideParent.transform)
        {
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        }

        // With no progress record for this id, the panel stays empty and both buttons are hidden,
        // overriding the choice made above.
        if (relevantQuest == null)
        {
            Sure1TopLeftGO.SetActive(false);
            Sure2TopLeftGO.SetActive(false);
            return;
        }

        foreach (string questInfoString in questInfo.QuestInfoList)
        {
            GameObject draft = Instantiate(QuestInfoSideDraft, QuestInfoSideParent.transform);
            draft.GetComponent<TextMeshProUGUI>().text = questInfoString;
            draft.SetActive(true);
        }

        // One "current / required" row per requirement, for example "7 / 20". Progress is indexed
        // by requirement count, so the record must have at least as many entries.
        for (int i = 0; i < questInfo.NpcKilledListParsed.Count; i++)
        {
            GameObject draft = Instantiate(QuestCountSideDraft, QuestCountSideParent.transform);
            draft.GetComponent<TextMeshProUGUI>().text = $"{relevantQuest.NpcKilledListParsed[i]} / {questInfo.NpcKilledListParsed[i]}";
            draft.SetActive(true);
        }

        // Prize names and amounts fill two separate columns that line up only when PrizeListKeys
        // and PrizeListValues have equal lengths.
        for (int i = 0; i < questInfo.PrizeListKeys.Count; i++)
        {
            GameObject draft = Instantiate(QuestPrizeInfoSideDraft, QuestPrizeInfoSideParent.transform);
            draft.GetComponent<TextMeshProUGUI>().text = questInfo.PrizeListKeys[i] ?? "";
            draft.GetComponent<TextMeshProUGUI>().text = CanvasController.Localize(questInfo.PrizeListKeys[i]) ?? "";
            draft.SetActive(true);
        }

        for (int i = 0; i < questInfo.PrizeListValues.Count; i++)
        {
            GameObject draft = Instantiate(QuestPrizeCountSideDraft, QuestPrizeCountSideParent.transform);
            // An amount of 4100 shows as "4100x".
            draft.GetComponent<TextMeshProUGUI>().text = $"{questInfo.PrizeListValues[i]}x";
            draft.SetActive(true);
        }
    }

    public void CloseMiniQuestSystem()
    {
        IsMiniQuestSystemOpen = false;
        MiniQuestGO.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the compact tracker for the active quest. With no active quest it returns before
    /// touching any UI or the open flag.
    /// </summary>
    public void OpenMiniQuestSystem()
    {
        if (CanvasController.DatabaseController.ActiveQuestId == 0) return;

        foreach (Transform child in MiniQuestUIParent.transform)
        {
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        }

        IsMiniQuestSystemOpen = true;
        MiniQuestGO.SetActive(true);

        foreach (Quest q in Quests)
        {
            if (DatabaseController.ActiveQuestId == q.QuestId)
            {
                QuestInfo questInfo = GetQuestById(q.QuestId);

                // Rows are added from the last target to the first, so the first sibling under the
                // parent is the last target.
                for (int i = questInfo.QuestInfoList.Count - 1; i >= 0; i--)
                {
                    GameObject draft = Instantiate(MiniQuestUIDraft, MiniQuestUIParent.transform);

                    draft.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().text = questInfo.QuestInfoList[i];
                    // The progress entry and the requirement share index i, so the record must be
                    // at least as long as QuestInfoList.
                    draft.transform.GetChild(1).gameObject.GetComponent<TextMeshProUGUI>().text = $"{q.NpcKilledListParsed[i]} / {questInfo.NpcKilledListParsed[i]}";

                    draft.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Checks the active quest with the Zip rule, where extra entries in the longer list are
    /// ignored. When every count is reached, it clears the active quest, announces it, pays the
    /// prizes and clears all quest UI. It returns true only in that case.
    /// </summary>
    bool CompletedController()
    {
        if (CanvasController.DatabaseController.ActiveQuestId == 0) return false;

        bool isQuestCompleted = false;
        foreach (Quest q in Quests)
        {
            if (DatabaseController.ActiveQuestId == q.QuestId)
            {
                var requiredList = GetQuestById(q.QuestId).NpcKilledListParsed;
                var currentList = q.NpcKilledListParsed;

                bool allRequirementsMet = currentList.Zip(requiredList, (current, required) => current >= required).All(x => x);

                if (allRequirementsMet)
                {
                    isQuestCompleted = true;

                    QuestInfo questInfo = GetQuestById(q.QuestId);

                    MiniQuestGO.SetActive(false);

                    IsMiniQuestSystemOpen = false;

                    // The field is zeroed before UpdateValue, which takes it by ref, so 0 is the
                    // value saved.
                    CanvasController.DatabaseController.ActiveQuestId = 0;
                    CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.ActiveQuestId, nameof(DatabaseController.ActiveQuestId), "PrivateUpdate");

                    CanvasController.KillInfoTextWriter(CanvasController.Localize("QuestCompleted") + CanvasController.Localize(questInfo.QuestName) + "!");
                    // Prize names and amounts are passed as parallel lists in definition order.
                    CanvasController.PAttackSystemC.GetNpcPrizeLocal(questInfo.PrizeListKeys, questInfo.PrizeListValues, "PrivateUpdateNpcPrize");

                    foreach (Transform child in MiniQuestUIParent.transform)
                    {
                        if (child.gameObject.name != "Draft") Destroy(child.gameObject);
                    }

                    foreach (Transform child in QuestUIParent.transform)
                    {
                        if (child.gameObject.name != "Draft") Destroy(child.gameObject);
                    }

                    // Runs after the active id is cleared, so the OpenMiniQuestSystem call inside
                    // it returns early and the tracker stays closed. The finished quest drops out
                    // of the list because its counts now meet the requirements.
                    AddQuestsToUI();

                    // Handles only the first progress record with the active id.
                    break;
                }

            }
        }

        // Without this, the detail panel would keep showing the finished quest and its buttons.
        if (isQuestCompleted)
        {
            Sure1TopLeftGO.SetActive(false);
            Sure2TopLeftGO.SetActive(false);

            foreach (Transform child in QuestInfoSideParent.transform)
            {
                if (child.gameObject.name != "Draft") Destroy(child.gameObject);
            }
            foreach (Transform child in QuestCountSideParent.transform)
            {
                if (child.gameObject.name != "Draft") Destroy(child.gameObject);
            }
            foreach (Transform child in QuestPrizeInfoSideParent.transform)
            {
                if (child.gameObject.name != "Draft") Destroy(child.gameObject);
            }
            foreach (Transform child in QuestPrizeCountSideParent.transform)
            {
                if (child.gameObject.name != "Draft") Destroy(child.gameObject);
            }
        }

        if(isQuestCompleted) return true;
        return false;
    }

    /// <summary>
    /// Counts one kill of npcId toward the active quest. Every target slot whose id matches is
    /// raised by one, up to its requirement. With a requirement of 20, a count of 19 becomes 20 and
    /// queues "1:20,..."; further kills at 20 queue nothing. Each raised slot queues its own
    /// snapshot of all counts.
    /// </summary>
    public void UpdateQuestsWithNpcId(int npcId)
    {
        if (CanvasController.DatabaseController.ActiveQuestId == 0) return;

        foreach (Quest q in Quests)
        {
            if (DatabaseController.ActiveQuestId == q.QuestId)
            {
                var currentList = q.NpcKilledListParsed;
                for (int i = 0; i < q.NpcIdListParsed.Count; i++)
                {
                    if (q.NpcIdListParsed[i] == npcId)
                    {
                        if (currentList[i] < GetQuestById(q.QuestId).NpcKilledListParsed[i])
                        {
                            currentList[i]++;

                            q.NpcKilledList = string.Join(",", currentList);

                            string newData = $"{q.QuestId}:{q.NpcKilledList}";

                            UpdateJson(newData, "PrivateUpdate");
                        }
                    }
                }
                currentList.Clear();
            }
        }
        // On a kill that does not finish the quest, the open detail panel and tracker are redrawn
        // with the new counts. When the quest is finished, CompletedController has already rebuilt
        // the UI.
        if (!CompletedController())
        {
            if (CanvasController.IsQuestOpen)
            {
                SwitchQuest(LastQuestInfo);
            }
            if (IsMiniQuestSystemOpen)
            {
                OpenMiniQuestSystem();
            }
        }
    }

    /// <summary>
    /// Queues an entry only when the tag equals "PrivateUpdate"; a call with the default tag "n" is
    /// dropped. Two kills give "1:1,0,0,0+1:2,0,0,0+".
    /// </summary>
    void UpdateJson(string newData, string isVerified = "n")
    {
        if (isVerified != "PrivateUpdate") return;

        Json += (newData + "+");
    }

    /// <summary>
    /// When entries are queued and no cheat is flagged, it prefixes the player id, so "1:3,0,0,0+"
    /// for player 42 becomes "Id:42,1:3,0,0,0+". It then encrypts the text as UTF-8 with AES-CBC
    /// and PKCS7 padding, Base64-encodes it, and sends it inside a JSON object.
    /// </summary>
    public void UpdateDataClient()
    {
        if (Json != "" && !AntiCheat.IsCheatDetected)
        {
            Json = "Id:" + DatabaseController.Id.ToString() + "," + Json;

            // AES takes a 16-, 24- or 32-byte key and a 16-byte IV, so both strings must keep a
            // UTF-8 length that fits those sizes, or the Key or IV setter throws.
            byte[] encryptedBytes = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
            byte[] iv = Encoding.UTF8.GetBytes("1928379475910295");

            byte[] encryptedData;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = encryptedBytes;
                aesAlg.IV = iv;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // Closing the writer closes the CryptoStream, which writes the final
                        // padded block. ToArray must come after these blocks end, or the last
                        // block is missing.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(Json);
                        }
                    }
                    encryptedData = msEncrypt.ToArray();
                }
            }

            string Json_ = Convert.ToBase64String(encryptedData);

            // The reply callback ignores the response.
            CanvasController.ClientSocketController.Send("update_quest", JsonConvert.SerializeObject(new
            {
                Json = Json_,
            }), response =>
            {
                return;
            });

            // Cleared right after Send returns rather than when the server confirms, so entries
            // are not kept for a retry.
            Json = "";
        }
    }

    /// <summary>
    /// Requests the player's progress; the reply arrives in GetQuestsFromDBRPC.
    /// </summary>
    public void GetQuests()
    {
        GetQuestsFromDBCMD(CanvasController.Player, CanvasController.DatabaseController.Id);
    }

    void GetQuestsFromDBCMD(GameObject player, int playerId)
    {
        CanvasController.ClientSocketController.Send("quest_data", JsonConvert.SerializeObject(new
        {
            PlayerId = playerId,
        }), GetQuestsFromDBRPC);
    }

    /// <summary>
    /// Reverses the send path: it parses the wrapper, Base64-decodes the data field and decrypts it
    /// with the same key, IV, mode and padding. It then deserializes a List&lt;Quest&gt; that
    /// replaces Quests. Malformed Base64 or a wrong key throws before Quests changes. The quest
    /// list is rebuilt before the player UI refresh.
    /// </summary>
    public void GetQuestsFromDBRPC(string data)
    {
        string result_data = "";

        WebSocketResponse response = JsonConvert.DeserializeObject<WebSocketResponse>(data);

        byte[] encryptedBytes = Convert.FromBase64String(response.data.ToString());
        byte[] key = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
        byte[] iv = Encoding.UTF8.GetBytes("1928379475910295");

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = key;
            aesAlg.IV = iv;
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;

            using (ICryptoTransform decrypting = aesAlg.CreateDecryptor())
            {
                byte[] decrypted = decrypting.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                result_data = Encoding.UTF8.GetString(decrypted);
            }
        }

        Quests = JsonConvert.DeserializeObject<List<Quest>>(result_data);
        AddQuestsToUI();
        CanvasController.PPlayerC.UpdateUIController();
    }

    /// <summary>
    /// Stores the passed lists by reference, and a repeated id overwrites the earlier definition.
    /// </summary>
    private void AddQuest(
        int id,
        string name,
        List<int> NpcKilledListParsed,
        List<string> QuestInfoList,
        List<string> PrizeListKeys,
        List<int> PrizeListValues,
        bool isDaily,
        bool isExam)
    {
        QuestData[id] = new QuestInfo
        {
            QuestId = id,
            QuestName = name,
            NpcKilledListParsed = NpcKilledListParsed,
            QuestInfoList = QuestInfoList,
            PrizeListKeys = PrizeListKeys,
            PrizeListValues = PrizeListValues,

            isDaily = isDaily,
            isExam = isExam
        };
    }


    /// <summary>
    /// The Dictionary indexer throws KeyNotFoundException for an unknown id, so every QuestId in
    /// Quests must be one of the ids registered in Awake.
    /// </summary>
    public QuestInfo GetQuestById(int id)
    {
        return QuestData[id];
    }

    /// <summary>
    /// The confirm dialogs are opened by these methods and hidden again by the matching Close
    /// method or by Sure1Void or Sure2Void.
    /// </summary>
    public void OpenSure1()
    {
        Sure1.SetActive(true);
    }

    public void OpenSure2()
    {
        Sure2.SetActive(true);
    }

    public void CloseSure1()
    {
        Sure1.SetActive(false);
    }

    public void CloseSure2()
    {
        Sure2.SetActive(false);
    }

    /// <summary>
    /// Makes the last selected quest active and saves it. An exam is refused until every normal
    /// quest at the current level is finished. Refreshing the panel afterwards shows Sure2, because
    /// the active id now matches the selection.
    /// </summary>
    public void Sure1Void()
    {
        Sure1.SetActive(false);

        if (GetQuestById(LastQuestInfo.QuestId).isExam && !ControlOtherQuestsCompleted())
        {
            YouCannotTakeExamGO.SetActive(true);
            return;
        }

        CanvasController.DatabaseController.ActiveQuestId = LastQuestInfo.QuestId;
        CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.ActiveQuestId, nameof(DatabaseController.ActiveQuestId), "PrivateUpdate");

        SwitchQuest(LastQuestInfo);

        if (IsMiniQuestSystemOpen)
        {
            OpenMiniQuestSystem();
        }
    }

    /// <summary>
    /// Resets the active quest: its counts are zeroed and queued, for example "3:0,0,0,0". The
    /// tracker is cleared, the active id is set to 0 and saved, and the list and panel are rebuilt.
    /// The loop is bounded by NpcIdListParsed, so the progress list must be at least that long.
    /// </summary>
    public void Sure2Void()
    {
        Sure2.SetActive(false);

        foreach (Transform child in QuestUIParent.transform)
        {
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        }

        foreach (Quest q in Quests)
        {
            if (q.QuestId == DatabaseController.ActiveQuestId)
            {
                var currentList = q.NpcKilledListParsed;
                for (int i = 0; i < q.NpcIdListParsed.Count; i++)
                {
                    currentList[i] = 0;
                }

                q.NpcKilledList = string.Join(",", currentList);

                string newData = $"{q.QuestId}:{q.NpcKilledList}";

                UpdateJson(newData, "PrivateUpdate");
            }
        }

        foreach (Transform child in MiniQuestUIParent.transform)
        {
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        }

        CanvasController.DatabaseController.ActiveQuestId = 0;
        CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.ActiveQuestId, nameof(DatabaseController.ActiveQuestId), "PrivateUpdate");

        AddQuestsToUI();
        SwitchQuest(LastQuestInfo);
    }

    /// <summary>
    /// Takes the stored level if it is above 1, trying DatabaseController and then
    /// CanvasController's, and otherwise uses 1. It returns the larger of that and one plus the
    /// number of finished exams. A stored level of 1 with exams 1 and 2 finished gives 3.
    /// </summary>
    public int CalculateLevel()
    {
        int level = 1;

        if (DatabaseController != null && DatabaseController.Level > 1)
        {
            level = DatabaseController.Level;
        }
        else if (CanvasController != null && CanvasController.DatabaseController != null && CanvasController.DatabaseController.Level > 1)
        {
            level = CanvasController.DatabaseController.Level;
        }

        int examLevel = 1;

        foreach (var quest in Quests)
        {
            if (quest.IsExam)
            {
                // Requirements are indexed by progress position, so a progress list must not be
                // longer than its definition. An empty progress list counts as finished, because
                // All on no items is true.
                bool allRequirementsMet = quest.NpcKilledListParsed
                    .Select((value, index) => value >= GetQuestById(quest.QuestId).NpcKilledListParsed[index])
                    .All(result => result);

                if (allRequirementsMet)
                {
                    examLevel++;
                }
            }
        }

        return Math.Max(level, examLevel);
    }

    /// <summary>
    /// True when every normal quest at the current level is finished, and also true when the level
    /// has none. Sure1Void uses this to allow an exam.
    /// </summary>
    bool ControlOtherQuestsCompleted()
    {
        int level = CalculateLevel();
        foreach (var quest in Quests)
        {
            if (quest.LevelId == level && !quest.IsExam && !quest.IsDaily)
            {
                var requiredList = GetQuestById(quest.QuestId).NpcKilledListParsed;

                // A missing progress entry counts as unmet here, unlike the Zip check used for
                // completion.
                bool allRequirementsMet = requiredList
                    .Select((required, index) =>
                        quest.NpcKilledListParsed.Count > index &&
                        quest.NpcKilledListParsed[index] >= required)
                    .All(x => x);

                if (!allRequirementsMet)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public void CloseYouCannotTakeExamGO()
    {
        YouCannotTakeExamGO.SetActive(false);
    }
}
