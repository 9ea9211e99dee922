/*
 * Stores the quest id that a quest UI element refers to.
 */
using UnityEngine;

public class QuestInfoUI : MonoBehaviour
{
    public int QuestId;
}
