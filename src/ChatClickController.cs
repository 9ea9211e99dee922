/*
 * Handles clicks on links inside a chat text. It tries up to three hit tests to find the link
 * under the pointer. A right click opens a context panel near the pointer and stores the link's ID
 * and text. Any other click puts a whisper prefix for that ID into the input field. The panel's
 * Report button sends the stored ID and text to the network controller once per distinct text; a
 * repeat shows a localized message instead. A null Nickname means no right-click selection is
 * waiting.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ChatClickController : MonoBehaviour, IPointerClickHandler
{
    public CanvasController CanvasController;
    public ChatController ChatController;
    public CanvasControllerNetwork CanvasControllerNetwork;
    public TMP_Text TmpText;
    public TMP_InputField WriteInputField;
    public GameObject ChatClickPageGO;
    /// <summary>
    /// Holds full link texts already reported while this component lives. Because it compares text
    /// and not nickname, the same sender can be reported again for a different message.
    /// </summary>
    List<string> ReportedList = new List<string>();
    void Start()
    {
        // The Report button is found by path: a child named "Report" under the panel's first
        // child.
        ChatClickPageGO.transform.GetChild(0).Find("Report").GetComponent<Button>().onClick.AddListener(OpenReport);
    }
    string Nickname, Text;
    /// <summary>
    /// Holds the link text with every occurrence of the ID and every colon removed, then trimmed.
    /// For example, "Sailor: hello: there" with ID "Sailor" becomes "hello there".
    /// </summary>
    string MessageWithoutNickname;
    public void OnPointerClick(PointerEventData eventData)
    {
        Vector3 worldMousePosition = Vector3.zero;

        // 1. Birinci Deneme: Worldspace Camera Dönüþümü
        RectTransformUtility.ScreenPointToWorldPointInRectangle(TmpText.rectTransform, eventData.position, eventData.pressEventCamera, out worldMousePosition);
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(TmpText, worldMousePosition, eventData.pressEventCamera);

        // 2. Ýkinci Deneme: Ekran Koordinatlarý Üzerinde Hit-Test (Overlay Canvas)
        if (linkIndex == -1)
        {
            // Second attempt: uses the raw screen position.
            linkIndex = TMP_TextUtilities.FindIntersectingLink(TmpText, eventData.position, eventData.pressEventCamera);
        }

        // 3. Üçüncü Deneme: Rect Transform için lokal nokta hesaplama
        if (linkIndex == -1)
        {
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(TmpText.rectTransform, eventData.position, eventData.pressEventCamera, out localPoint);
            // Third attempt: uses a point local to the text's rect, with no camera.
            linkIndex = TMP_TextUtilities.FindIntersectingLink(TmpText, localPoint, null);
        }

        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = TmpText.textInfo.linkInfo[linkIndex];
            string linkID = linkInfo.GetLinkID();

            if (eventData.button == PointerEventData.InputButton.Right)
            {
                // Puts the panel 54 units left of and 30 units above the pointer. For example, a
                // click at (500, 300) places it at (446, 330).
                ChatClickPageGO.transform.position = new Vector3(eventData.position.x - 54f, eventData.position.y + 30f, 0f);
                ChatClickPageGO.SetActive(true);
                Nickname = linkID;
                Text = linkInfo.GetLinkText();
                MessageWithoutNickname = linkInfo.GetLinkText().Replace(linkID, "").Replace(":", "").Trim();
                // Returning here keeps a right click from also filling the whisper prefix.
                return;
            }

            // Týklanan linki iþle
            HandleLinkClicked(linkID);
        }
    }
    void HandleLinkClicked(string linkID)
    {
        // Replaces everything already typed with "/w <id>: ", so the user can type a private
        // message right away.
        WriteInputField.text = "/w " + linkID + ": ";            
    }
    public void OpenReport()
    {
        // Nickname is cleared after every report attempt, so a second press without a new right
        // click does nothing.
        if (Nickname == null)
        {
            return;
        }
        // A text that was already reported is not sent again; the panel just closes with a
        // message.
        if (ReportedList.Contains(Text))
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("ReportedSuccessfuly", Nickname));
            ChatClickPageGO.SetActive(false);
            Nickname = null;
            return;
        }
        CanvasControllerNetwork.ReportPlayer(Nickname, Text);
        ChatClickPageGO.SetActive(false);
        Nickname = null;
        // The text is recorded only after the report call, so the next report of the same text
        // takes the duplicate branch.
        ReportedList.Add(Text);
    }
}
