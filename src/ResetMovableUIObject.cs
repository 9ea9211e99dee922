/*
 * A click puts the target back at DefaultPosition. It also deletes the saved PlayerPrefs keys
 * saveKey + "_X" and saveKey + "_Y" and writes prefs to disk.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ResetMovableUIObject : MonoBehaviour, IPointerClickHandler
{
    public RectTransform targetRectTransform;
    public Vector2 DefaultPosition;
    public string saveKey;
    public void OnPointerClick(PointerEventData eventData)
    {
        ResetPosition();
    }
    public void ResetPosition()
    {
        // With no target, the saved keys are left as they are.
        if (targetRectTransform != null)
        {
            targetRectTransform.anchoredPosition = DefaultPosition;
            PlayerPrefs.DeleteKey(saveKey + "_X");
            PlayerPrefs.DeleteKey(saveKey + "_Y");
            PlayerPrefs.Save();
        }
    }
}
