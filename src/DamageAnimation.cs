using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The damage number shown over a hit target (the root of DamageAnimationPrefab; its first child
/// holds the text). It rises, fades out over the second half of its life and destroys itself. A
/// critical hit pops in larger and settles to its scale.
/// </summary>
public class DamageAnimation : MonoBehaviour
{
    /// <summary>
    /// Set by CannonballMovement right after spawning, before Start runs.
    /// </summary>
    public bool IsCrit;
    private const float Duration = 0.8f;
    private const float RiseDistance = 0.01f;

    private void Start()
    {
        StartCoroutine(Animate());
    }

    private IEnumerator Animate()
    {
        TextMeshProUGUI text = transform.childCount > 0 ? transform.GetChild(0).GetComponent<TextMeshProUGUI>() : null;
        Color startColor = text != null ? text.color : Color.white;
        Vector3 startPosition = transform.position;
        Vector3 baseScale = transform.localScale;

        float elapsed = 0f;
        while (elapsed < Duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / Duration;

            transform.position = startPosition + new Vector3(0f, RiseDistance * t, 0f);

            // Lerp clamps, so the pop takes the first quarter and then holds at the base scale.
            if (IsCrit)
            {
                transform.localScale = baseScale * Mathf.Lerp(1.4f, 1f, t * 4f);
            }

            if (text != null)
            {
                text.color = new Color(startColor.r, startColor.g, startColor.b, Mathf.Lerp(1f, 0f, (t - 0.5f) * 2f));
            }

            yield return null;
        }

        Destroy(gameObject);
    }
}
