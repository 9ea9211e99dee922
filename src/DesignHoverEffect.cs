/*
 * Fills a design tooltip on pointer enter and hides it on exit. The values come from
 * DesignController.DesignFeaturesDict, keyed by the Name of the DesignInfo found on a sibling
 * named "Button" of the hovered object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class DesignHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] public GameObject DesignHoverGO;
    [SerializeField] public TextMeshProUGUI Ep;
    [SerializeField] public TextMeshProUGUI DesignName;
    [SerializeField] public TextMeshProUGUI Hp;
    [SerializeField] public TextMeshProUGUI Speed;
    [SerializeField] public TextMeshProUGUI Cannon;
    [SerializeField] public DesignController DesignController;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // pointerEnter is the object actually under the pointer. Its parent must have a child
        // named "Button" with DesignInfo, and that name must be a dictionary key, otherwise the
        // lookup throws.
        DesignInfo designInfo = eventData.pointerEnter.transform.parent.Find("Button").GetComponent<DesignInfo>();
        var selectedDesignFeatures = DesignController.DesignFeaturesDict[designInfo.Name];

        Ep.text = (selectedDesignFeatures.Ep).ToString();
        DesignName.text = selectedDesignFeatures.Name;
        Hp.text = selectedDesignFeatures.Hp.ToString();
        // Speed is shown scaled by 1000, so a stored 0.005 displays as 5.
        Speed.text = (selectedDesignFeatures.Speed * 1000).ToString();
        Cannon.text = selectedDesignFeatures.Cannon.ToString();
        DesignHoverGO.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        DesignHoverGO.SetActive(false);
    }
}
