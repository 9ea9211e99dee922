/*
 * Data holder for an item's name and whether it has a timer item.
 */
using UnityEngine;

public class ItemName : MonoBehaviour
{
    public string Name;
    public bool HasTimerItem;
}
