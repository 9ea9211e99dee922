/*
 * Fills and shows a cannon tooltip while the pointer is over a ball slot, reading the name and
 * count from the BallInfo on the parent object and mapping the name to a fixed damage value. The
 * tooltip is hidden again on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class BallHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] public GameObject BallHoverGO;
    [SerializeField] public TextMeshProUGUI CannonName;
    [SerializeField] public TextMeshProUGUI Count;
    [SerializeField] public TextMeshProUGUI Damage;

    public void OnPointerEnter(PointerEventData eventData)
    {
        int damage = 0;
        // BallInfo must sit on the parent object, not on this one.
        BallInfo ballInfo = transform.parent.GetComponent<BallInfo>();

        CannonName.text = "Cannon - " + ballInfo.Name;
        Count.text = ballInfo.Count.ToString();

        // Names "15" to "90" go up in steps of 15, and damage rises by 15 from 90. Any other name
        // matches no case and shows a damage of 0.
        switch (ballInfo.Name)
        {
            case "15":
                damage = 90;
                break;
            case "30":
                damage = 105;
                break;
            case "45":
                damage = 120;
                break;
            case "60":
                damage = 135;
                break;
            case "75":
                damage = 150;
                break;
            case "90":
                damage = 165;
                break;
        }
        Damage.text = damage.ToString();
        BallHoverGO.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        BallHoverGO.SetActive(false);
    }
}
