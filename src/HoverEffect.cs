/*
 * Shows a hover object while the pointer is over this element and hides it on exit. When a text
 * component is assigned, it is set to HoverText on each enter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class HoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] public GameObject HoverGO;
    [SerializeField] public TextMeshProUGUI HoverTextTMP;
    [SerializeField] public string HoverText;

    public void OnPointerEnter(PointerEventData eventData)
    {
        HoverGO.SetActive(true);
        if (HoverTextTMP != null) {  HoverTextTMP.text = HoverText; }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HoverGO.SetActive(false);
    }
}
