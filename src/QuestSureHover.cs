/*
 * Shows a hint object on hover, chosen by this GameObject's own name. "Sure1B" shows accept,
 * "Sure2B" shows cancel, and "DailyInfo" and "ExamInfo" show their own panels. Any other name
 * shows nothing. Exit hides all four, so every field must be assigned even when an object uses
 * only one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class QuestSureHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject AcceptGO;
    public GameObject CancelGO;
    public GameObject DailyGO;
    public GameObject ExamGO;
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (gameObject.name == "Sure1B")
        {
            AcceptGO.SetActive(true);
            CancelGO.SetActive(false);
        }
        else if (gameObject.name == "Sure2B")
        {
            AcceptGO.SetActive(false);
            CancelGO.SetActive(true);
        }
        else if (gameObject.name == "DailyInfo")
        {
            DailyGO.SetActive(true);
        }
        else if (gameObject.name == "ExamInfo")
        {
            ExamGO.SetActive(true);
        }
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        AcceptGO.SetActive(false);
        CancelGO.SetActive(false);
        DailyGO.SetActive(false);
        ExamGO.SetActive(false);
    }
}
