/*
 * Each time the object is enabled, the assigned text keeps its colour but fades from invisible to
 * opaque over one second and back to invisible over two seconds. The object then deactivates
 * itself, so enabling it again replays the whole fade.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class MapJumpText : MonoBehaviour
{
    public TextMeshProUGUI MapJumpTextTMP;

    private void OnEnable()
    {
        StartCoroutine(FadeInAndOut());
    }

    private IEnumerator FadeInAndOut()
    {
        float elapsedTime = 0f;
        // Only the RGB channels are reused below, so a partly faded alpha left from an interrupted
        // run does not carry over.
        Color originalColor = MapJumpTextTMP.color;

        // Fade in
        while (elapsedTime < (1))
        {
            float alpha = Mathf.Lerp(0f, 1f, (elapsedTime / (1)));
            MapJumpTextTMP.color = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The loop exits once elapsed time reaches one second, usually before alpha reached
        // exactly 1, so full opacity is set here.
        MapJumpTextTMP.color = new Color(originalColor.r, originalColor.g, originalColor.b, 1f);

        // Fade out over 2 seconds
        elapsedTime = 0f;
        while (elapsedTime < 2)
        {
            float alpha = Mathf.Lerp(1f, 0f, (elapsedTime / 2));
            MapJumpTextTMP.color = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        MapJumpTextTMP.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0f);
        // Deactivating ends this coroutine and lets the next enable fire OnEnable again.
        gameObject.SetActive(false);
    }
}
