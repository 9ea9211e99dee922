using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades two images to transparent and then deactivates DisableObject.
/// </summary>
public class FadeOutEffect : MonoBehaviour
{
    public GameObject DisableObject;

    public Image TargetImage;
    public Image TargetImage2;


    // Call this method to start the fade out
    public void StartFadeOut()
    {
        // Coroutines cannot start on an inactive object, so calls while inactive do nothing.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(FadeOutCoroutine());
        }
    }

    private IEnumerator FadeOutCoroutine()
    {
        yield return new WaitForSeconds(0.2f);


        float duration = 1.0f;
        float elapsedTime = 0f;

        // Initial colors
        Color originalColor = TargetImage.color;
        // Only alpha changes; each image keeps its own RGB. Alpha starts at 1 whatever it was
        // before.
        Color originalColor2 = TargetImage2.color;


        // Gradually decrease the alpha value
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float alpha = Mathf.Lerp(1.0f, 0f, elapsedTime / duration);

            // Update the alpha value of both images
            TargetImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
            TargetImage2.color = new Color(originalColor2.r, originalColor2.g, originalColor2.b, alpha);


            yield return null; // Wait until the next frame
        }

        // Ensure the alpha values are exactly 0 at the end of the fade
        TargetImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0f);
        TargetImage2.color = new Color(originalColor2.r, originalColor2.g, originalColor2.b, 0f);

        // If DisableObject is this object or its parent, the coroutine stops here as well.
        DisableObject.gameObject.SetActive(false);
    }
}
