/*
 * Replaces Ctrl+C in two TextMeshPro input fields: while one is selected, Update watches for the
 * key pair and copies the selected part of that field's raw text to the system clipboard, with
 * link and color tags removed.
 */
using UnityEngine;
using TMPro;

public class ChatCopy : MonoBehaviour
{
    public TMP_InputField inputField;
    public TMP_InputField inputField2;
    private bool isListening = false;
    private TMP_InputField activeField;

    void Start()
    {
        if (inputField == null) return;

        inputField.onSelect.AddListener((a) => { activeField = inputField; StartListening(); });
        inputField.onDeselect.AddListener((a) => StopListening());
        inputField2.onSelect.AddListener((a) => { activeField = inputField2; StartListening(); });
        inputField2.onDeselect.AddListener((a) => StopListening());
    }

    void StartListening()
    {
        isListening = true;
    }

    void StopListening()
    {
        isListening = false;
    }


    void Update()
    {
        // Sadece inputField odaklıyken ve Ctrl+C basıldığında
        if (!isListening) return;

        if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.C))
        {
            HandleCustomCopy();
        }
    }

    void HandleCustomCopy()
    {
        // Any exception is swallowed, which leaves the clipboard unchanged.
        try
        {
            // Selection indices are read from the field that raised the select event.
            TMP_InputField field = activeField != null ? activeField : inputField;
            int start = field.selectionStringAnchorPosition;
            int end = field.selectionStringFocusPosition;

            // Anchor and focus follow the drag direction, so they are swapped into a forward
            // range: anchor 10 and focus 4 copy the 6 characters starting at 4.
            if (start > end) { int t = start; start = end; end = t; }
            if (start == end || start < 0 || end > field.text.Length) return;

            string selectedText = field.text.Substring(start, end - start);
            if (string.IsNullOrEmpty(selectedText)) return;

            GUIUtility.systemCopyBuffer = CleanTextFromTags(selectedText);
        }
        catch { }
    }

    /// <summary>
    /// Removes &lt;link="..."&gt; openers, &lt;/link&gt;, &lt;color=...&gt; openers and
    /// &lt;/color&gt;; any other tags stay in the copied text.
    /// </summary>
    private string CleanTextFromTags(string text)
    {
        return System.Text.RegularExpressions.Regex.Replace(
            System.Text.RegularExpressions.Regex.Replace(text, @"<link=""[^""]*"">", "").Replace("</link>", ""),
            @"<color=[^>]*>", "").Replace("</color>", "");
    }
}
