/*
 * Keeps a kill info text fully visible for two seconds, then fades its alpha to zero over one
 * second. Afterwards it removes the text from CanvasController._killInfoTexts and destroys the
 * object.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class DestroyKillInfoText : MonoBehaviour
{
    [SerializeField] public CanvasController CanvasController;

    private TextMeshProUGUI textMesh;

    void Start()
    {
        textMesh = GetComponent<TextMeshProUGUI>();
        StartCoroutine(HandleTextLifeCycle());
    }

    private IEnumerator HandleTextLifeCycle()
    {
        yield return new WaitForSeconds(2f); // 2 saniye boyunca sabit tut

        float duration = 1f; // 1 saniye burada geçir
        float currentTime = 0f;
        Color startColor = textMesh.color;

        while (currentTime < duration)
        {
            currentTime += Time.deltaTime;
            // currentTime / duration can pass 1 on the last frame, but Mathf.Lerp clamps t, so
            // alpha ends at exactly 0.
            float alpha = Mathf.Lerp(1, 0, currentTime / duration);
            textMesh.color = new Color(startColor.r, startColor.g, startColor.b, alpha);
            yield return null;
        }

        // Removal matches by text, so the string must still equal what was added to
        // _killInfoTexts.
        this.CanvasController._killInfoTexts.Remove(textMesh.text);
        Destroy(this.gameObject); // Efekt bittikten sonra objeyi yok et
    }
}
