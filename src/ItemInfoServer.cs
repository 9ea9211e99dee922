/*
 * Plain data holder pairing a player's id and name with item id, name, payment, gold, pearl and
 * discount.
 */
using UnityEngine;

public class ItemInfoServer
{


    [Header("Player")]
    public string PlayerId;
    public string PlayerName;

    [Header("Item")]
    public int Id;
    public string Name;

    public int PaymentAmount;
    public long Gold;
    public long Pearl;
    public int Discount;

}
