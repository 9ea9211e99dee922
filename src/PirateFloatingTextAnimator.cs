/*
 * Raises a TextMesh at 0.018 units per second and fades its alpha linearly from the starting color
 * to zero over 0.85 s, then destroys the GameObject. Without a TextMesh it still rises and
 * destroys itself.
 */
using UnityEngine;

/// <summary>
/// Animates floating text: float up and fade out, then self-destroy.
/// </summary>
public class PirateFloatingTextAnimator : MonoBehaviour
{
    private TextMesh _tm;
    private Color _baseColor;
    private float _elapsed;
    private const float Duration = 0.85f;

    private void Awake()
    {
        _tm = GetComponent<TextMesh>();
        if (_tm != null)
        {
            _baseColor = _tm.color;
        }
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        transform.position += new Vector3(0f, 0.018f * Time.deltaTime, 0f);

        if (_tm != null)
        {
            // Alpha is 0.5 at 0.425 s and reaches 0 exactly when the object is destroyed.
            float alpha = Mathf.Clamp01(1f - _elapsed / Duration);
            _tm.color = new Color(_baseColor.r, _baseColor.g, _baseColor.b, alpha);
        }

        if (_elapsed >= Duration)
        {
            Destroy(gameObject);
        }
    }
}
