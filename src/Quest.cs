/*
 * Holds one quest record whose NPC lists are stored as comma-separated text, and turns that text
 * into integer lists each time they are read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Quest
{
    public int Id { get; set; }
    public int LevelId { get; set; }
    public string NpcIdList { get; set; }
    public string NpcKilledList { get; set; }
    public int PlayerId { get; set; }
    public int QuestId { get; set; }
    public bool IsDaily { get; set; }
    public bool IsExam { get; set; }
    /// <summary>
    /// Splits on commas, drops empty entries and trims each one, so "3, 7," gives [3, 7]. A
    /// non-numeric entry makes int.Parse throw, and a null string throws as well.
    /// </summary>
    public List<int> NpcIdListParsed { get { return NpcIdList.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x.Trim())).ToList(); } }
    public List<int> NpcKilledListParsed {get { return NpcKilledList.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x.Trim())).ToList(); } } 
}
