/*
 * Serializable stats for one tower level: hit points, damage, time, and gold and pearl costs to
 * upgrade and repair.
 */
using UnityEngine;

[System.Serializable]
public class TowerFeatures
{
    public int Level;
    public int Hp;
    public int UpgradeCostGold;
    public int UpgradeCostPearl;
    public int RepairCostGold;
    public int RepairCostPearl;
    public string Name;
    public int Time;
    public int Damage;

}
