/*
 * Fades the sprite's alpha from 0.1 up to 1 over half a second, using a coroutine that runs once
 * per StartFadeEffect call; disabling the object stops it.
 */
using UnityEngine;

public class PlayerFadeEffect : MonoBehaviour
{
    public SpriteRenderer SpriteRenderer;
    
    public void StartFadeEffect()
    {
        StartCoroutine(Fade());
    }
    
    private System.Collections.IEnumerator Fade()
    {
        float elapsedTime = 0f;
        Color color = SpriteRenderer.color;
        color.a = 0.1f;
        SpriteRenderer.color = color;
        
        while (elapsedTime < 0.5f)
        {
            elapsedTime += Time.deltaTime;
            // Alpha rises linearly with elapsed time. After 0.25 s it is 0.1 + 0.9 × 0.5 = 0.55.
            color.a = Mathf.Lerp(0.1f, 1f, elapsedTime / 0.5f);
            SpriteRenderer.color = color;
            yield return null;
        }
        
        color.a = 1f;
        SpriteRenderer.color = color;
    }
    
    private void OnDisable()
    {
        StopAllCoroutines();
    }
} 
