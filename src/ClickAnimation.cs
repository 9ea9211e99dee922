/*
 * Fades a click marker's sprite from its current alpha to fully transparent over 0.4 seconds, then
 * destroys the object.
 */
using System.Collections;
using UnityEngine;

public class ClickAnimation : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    private float fadeDuration = 0.4f;

    private void Start()
    {
        StartCoroutine(FadeOutCoroutine());
    }

    private IEnumerator FadeOutCoroutine()
    {
        float startAlpha = spriteRenderer.color.a;
        float timeElapsed = 0;

        while (timeElapsed < fadeDuration)
        {
            timeElapsed += Time.deltaTime;

            // Example: 0.2 seconds in, with a start alpha of 1, this gives 0.5. Lerp clamps past
            // 0.4 seconds, and the loop exit then sets alpha to exactly 0.
            float newAlpha = Mathf.Lerp(startAlpha, 0.0f, timeElapsed / fadeDuration);

            Color newColor = spriteRenderer.color;
            newColor.a = newAlpha;
            spriteRenderer.color = newColor;

            yield return null;
        }

        Color finalColor = spriteRenderer.color;
        finalColor.a = 0.0f;
        spriteRenderer.color = finalColor;

        Destroy(gameObject);
    }
}
