/*
 * Cycles ImageUI through loadingSprites in an endless loop while enabled, and puts DefaultSprite
 * back when disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingEffect : MonoBehaviour
{
    public List<Sprite> loadingSprites;
    public Image ImageUI;
    public Sprite DefaultSprite;
    public bool IsLoginSide;

    private void OnEnable()
    {
        StartCoroutine(LoadingAnimation());
    }

    IEnumerator LoadingAnimation()
    {
        while (true)
        {
            foreach (Sprite sprite in loadingSprites)
            {
                if (IsLoginSide)
                {
                    // Each sprite appears after its wait: 0.09 seconds per frame on the login side
                    // and 0.0325 seconds otherwise.
                    yield return new WaitForSeconds(0.09f);
                }
                else
                {
                    yield return new WaitForSeconds(0.0325f);
                }
                
                ImageUI.sprite = sprite;
            }
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        ImageUI.sprite = DefaultSprite;
    }
}
