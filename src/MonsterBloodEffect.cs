using UnityEngine;

/// <summary>
/// A short blood splash where a harpoon hits a monster: a dark red circle that grows and fades,
/// then destroys itself.
/// </summary>
public class MonsterBloodEffect : MonoBehaviour
{
    private const float Duration = 0.6f;
    // World size at the start; it grows to one and a half times this.
    private const float StartSize = 0.015f;

    private SpriteRenderer _spriteRenderer;
    private Vector3 _baseScale;
    private Color _baseColor;
    private float _elapsed;

    public static void Spawn(Vector3 position)
    {
        if (Application.isBatchMode)
            return;

        GameObject go = new GameObject("MonsterBloodEffect");
        // Z is forced to 0 so the splash sorts on the 2D plane.
        go.transform.position = new Vector3(position.x, position.y, 0f);

        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = PirateMapArena.LoadSpriteSafe("Pictures/Circle", "Circle");
        sr.color = new Color(0.55f, 0f, 0f, 0.85f);
        sr.sortingOrder = 110;

        float nativeSize = sr.sprite != null ? sr.sprite.bounds.size.x : 0f;
        float scale = nativeSize > 0f ? StartSize / nativeSize : StartSize;
        go.transform.localScale = new Vector3(scale, scale, 1f);

        go.AddComponent<MonsterBloodEffect>();
    }

    private void Start()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _baseScale = transform.localScale;
        _baseColor = _spriteRenderer != null ? _spriteRenderer.color : Color.red;
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(_elapsed / Duration);

        transform.localScale = _baseScale * Mathf.Lerp(1f, 1.5f, t);
        if (_spriteRenderer != null)
        {
            _spriteRenderer.color = new Color(_baseColor.r, _baseColor.g, _baseColor.b, _baseColor.a * (1f - t));
        }

        if (_elapsed >= Duration)
        {
            Destroy(gameObject);
        }
    }
}
