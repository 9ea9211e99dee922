/*
 * ShipVisibility only carries a visibility flag. TakeDamageInfo turns a double click on an object
 * into attack targeting for the local player. It points the local AttackSystem at Target, fills
 * the fields that match Target's tag, shows a marker on the new target and fires.
 */
using UnityEngine;
using Mirror;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShipVisibility : MonoBehaviour
{
    public bool Visible;
}


public class TakeDamageInfo : MonoBehaviour, IPointerClickHandler
{
    public GameObject Target;
    /// <summary>
    /// Starts at 0, so a click within the first 0.3 s of play already counts as a double click.
    /// </summary>
    float lastClickTime;
    float doubleClickThreshold = 0.3f; // çift týklama eþiði (saniye)
    AttackSystem attackSystem;
    void Start()
    {
        // Needs the local player to exist when this component starts.
        attackSystem = NetworkClient.localPlayer.GetComponent<AttackSystem>();
    }
    public void OnPointerClick(PointerEventData eventData)
    {   
        // Clicks at 10.0 s and 10.2 s differ by 0.2 s, which is under 0.3, so they count as a
        // double click.
        if (Time.time - lastClickTime < doubleClickThreshold)
        {
            if (Target == null)
            {
                return;
            }
            
            // Hides the marker child on the previous target before switching, if a
            // previous target exists.
            if (attackSystem.Target != null)
                attackSystem.Target.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);

            // TargetType is 0 for an enemy player, 1 for an NPC and 2 for a monster. Any other tag
            // keeps the previous target fields, yet the marker is still shown and Fire is still
            // called.
            switch (Target.tag)
            {
                case "Enemy":
                    attackSystem.TargetType = 0;
                    attackSystem.Target = Target;
                    attackSystem.TargetPlayer = Target.GetComponent<Player>();
                    attackSystem.TargetAttackSystem = Target.GetComponent<AttackSystem>();
                break;
                case "Npc":
                    attackSystem.TargetType = 1;
                    attackSystem.Target = Target;
                    attackSystem.TargetNpcController = Target.GetComponent<NpcController>();
                    attackSystem.TargetNpcData = attackSystem.TargetNpcController.NpcData;
                break;
                case "Monster":
                    attackSystem.TargetType = 2;
                    attackSystem.Target = Target;
                    attackSystem.TargetMonsterController = Target.GetComponent<MonsterController>();
                    attackSystem.TargetNpcData = attackSystem.TargetMonsterController.NpcData;
                break;
            }

            // The marker is the second child of the target's first child, the same path used to
            // hide it on the old target.
            Target.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
            attackSystem.Fire("PrivateKeyForFunction");
        }

        // Updated on every click, so a triple click within the threshold fires twice.
        lastClickTime = Time.time;
    }
}
