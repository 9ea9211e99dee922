/*
 * Holds one NPC's tuning values, sprites and prize lists as inspector-set fields, which the
 * controller, movement and sprite scripts read.
 */
using System.Collections.Generic;
using UnityEngine;

public class NpcData : MonoBehaviour
{
    public int NpcId;
    public string NpcName;
    public int NpcHp;
    public float NpcSpeed;
    public string NpcMap;
    public float NpcRange;
    public int NpcDamage;
    public Sprite[] NpcSpriteList;
    public List<string> NpcPrizeKeysList;
    public List<int> NpcPrizeValuesList;
    public List<string> NpcLastHitPrizeKeysList;
    public List<int> NpcLastHitPrizeValuesList;
}
