/*
 * Steps a given SpriteRenderer through a sprite array, advancing one frame each frameDelay seconds
 * (at least 0.02), and destroys the GameObject after the last frame. Initialize must run before
 * the first Update, or the object destroys itself immediately. Frame 0 is never assigned, so the
 * renderer keeps its current sprite until the first delay passes.
 */
using UnityEngine;

/// <summary>
/// Plays a one-shot set of sprite frames, then destroys itself.
/// </summary>
public class PirateTransientFrameEffect : MonoBehaviour
{
    private SpriteRenderer _sr;
    private Sprite[] _frames;
    private float _frameDelay = 0.06f;
    private float _timer;
    private int _index;

    public void Initialize(SpriteRenderer sr, Sprite[] frames, float frameDelay)
    {
        _sr = sr;
        _frames = frames;
        _frameDelay = Mathf.Max(0.02f, frameDelay);
    }

    private void Update()
    {
        if (_frames == null || _frames.Length == 0)
        {
            Destroy(gameObject);
            return;
        }

        _timer += Time.deltaTime;
        if (_timer >= _frameDelay)
        {
            // Resetting the timer to 0 discards any leftover time, so a long frame does not skip
            // sprites.
            _timer = 0f;
            _index++;
            if (_index >= _frames.Length)
            {
                Destroy(gameObject);
                return;
            }
            // A null entry leaves the previous sprite showing for that step.
            if (_sr != null && _frames[_index] != null)
            {
                _sr.sprite = _frames[_index];
            }
        }
    }
}
