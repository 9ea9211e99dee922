using UnityEngine;
using System.Collections;
using TMPro;

/// <summary>
/// Reveals fullText one character at a time, restarting each time the object is enabled.
/// </summary>
public class WritingEffect : MonoBehaviour
{
    public TextMeshProUGUI textMeshPro; // TextMeshPro bileþeni
    public float delay = 0.05f; // Harfler arasýndaki gecikme süresi
    [TextArea]
    public string fullText;
    void OnEnable()
    {
        StartCoroutine(TypeText());
    }
    IEnumerator TypeText()
    {
        // Clears the text first so re-enabling does not append to the previous run.
        textMeshPro.text = ""; // TextMeshPro bileþenini önce temizle

        foreach (char letter in fullText)
        {
            // Each append rebuilds the string; a 100-character text at 0.05s takes about 5
            // seconds.
            textMeshPro.text += letter; // Bir harf ekle
            yield return new WaitForSeconds(delay); // Gecikme süresi kadar bekle
        }
    }
}
