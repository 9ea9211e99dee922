/*
 * Forwards pointer hover on a UI element to a PirateSceneUIManager. Entering shows the tooltip for
 * the stored skill slot, anchored at this element's RectTransform. Leaving the element, or
 * disabling the object, hides it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PirateSkillTooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private int _skillSlotIndex;
    private PirateSceneUIManager _uiManager;
    private RectTransform _rectTransform;

    /// <summary>
    /// Call this before any pointer events arrive; until then the manager is null and every handler
    /// does nothing.
    /// </summary>
    public void Setup(int slotIndex, PirateSceneUIManager uiManager)
    {
        _skillSlotIndex = slotIndex;
        _uiManager = uiManager;
        _rectTransform = GetComponent<RectTransform>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_uiManager != null)
        {
            _uiManager.ShowSkillTooltip(_skillSlotIndex, _rectTransform);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (_uiManager != null)
        {
            _uiManager.HideSkillTooltip();
        }
    }

    private void OnDisable()
    {
        if (_uiManager != null)
        {
            _uiManager.HideSkillTooltip();
        }
    }
}
