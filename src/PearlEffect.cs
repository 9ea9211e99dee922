using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Cross-fades between sprite frames using two stacked renderers: A shows the current frame and B
/// fades in the next one.
/// </summary>
public class PearlEffect : MonoBehaviour
{
    public Sprite[] frames;
    public float transitionDuration = 0.5f;
    public float waitBetweenFrames = 0.1f;

    public SpriteRenderer rendererA;
    public SpriteRenderer rendererB;

    private int currentIndex = 0;
    /// <summary>
    /// Only the RGB tint is used from these colours. Alpha is always overwritten by SetAlpha.
    /// </summary>
    List<Color> colors = new List<Color>()
    {
        new Color(1f, 1f, 1f, 0f),
        new Color(1f, 0.5f, 0.5f, 0f),
        new Color(0.45f, 0.45f, 0.90f, 0f),
        new Color(0.8f, 1f, 0.8f, 0f),
        new Color(1f, 0.8f, 1f, 0f),

    };

    void Start()
    {
        int random = Random.Range(0, colors.Count);

        rendererA.color = colors[random];
        rendererB.color = colors[random];

        // With fewer than two frames, the pearl stays static but keeps its random tint.
        if (frames.Length < 2 || rendererA == null || rendererB == null) return;

        // Initial state: Visible and Transparent
        rendererA.sprite = frames[0];
        SetAlpha(rendererA, 1f);
        SetAlpha(rendererB, 0f);

        StartCoroutine(AnimateSmoothly());
    }

    System.Collections.IEnumerator AnimateSmoothly()
    {
        while (true)
        {
            // 1. Wait on current frame
            if (waitBetweenFrames > 0)
                yield return new WaitForSeconds(waitBetweenFrames);

            // Wraps back to the first frame after the last.
            int nextIndex = (currentIndex + 1) % frames.Length;

            // 2. Prepare Next frame on B (it is currently transparent because of Step 4 end)
            rendererB.sprite = frames[nextIndex];

            // 3. Animation Loop
            float timer = 0f;
            while (timer < transitionDuration)
            {
                timer += Time.deltaTime;
                // Progress can overshoot 1; for example, a timer of 0.52 over 0.5 gives 1.04. The
                // swap below resets exact alphas.
                float progress = timer / transitionDuration;

                // A goes from 1 to 0
                // B goes from 0 to 1
                SetAlpha(rendererA, 1f - progress);
                SetAlpha(rendererB, progress);

                yield return null;
            }

            // 4. Swap
            // Set A to the new frame, fully visible
            rendererA.sprite = frames[nextIndex];
            SetAlpha(rendererA, 1f);

            // B goes back to transparent (ready for next time)
            SetAlpha(rendererB, 0f);

            // Update index
            currentIndex = nextIndex;
        }
    }

    void SetAlpha(SpriteRenderer rend, float alpha)
    {
        // Color is a struct, so the copy must be assigned back to take effect.
        Color c = rend.color;
        c.a = alpha;
        rend.color = c;
    }
}
