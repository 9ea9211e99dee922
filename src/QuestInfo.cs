/*
 * Plain data holder for one quest's name, text lines, killed NPC ids, prize keys and values, and
 * daily and exam flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestInfo
{
    public int QuestId;
    public string QuestName;
    public List<string> QuestInfoList;
    public List<int> NpcKilledListParsed;
    public List<string> PrizeListKeys;
    public List<int> PrizeListValues;
    public bool isDaily;
    public bool isExam;
}
