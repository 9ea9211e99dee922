/*
 * Slides a bottom-bar panel horizontally between openX and closedX, driven by a collapse button,
 * an expand button and a tab button, and remembers the collapsed state in PlayerPrefs when saveKey
 * is set. Button listeners are bound in both Awake and OnEnable, and each is removed before it is
 * added so they never stack. Clicks pass a shared debounce and then go to SetCollapsed, which
 * updates button visibility, saves the state and starts an eased coroutine. SetStateImmediate
 * instead jumps straight to the end position. In vertical mode there is no slide, and the panel is
 * simply shown or hidden.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BottomBarFoldController : MonoBehaviour
{
    [Header("Sliding Content")]
    [Tooltip("The RectTransform containing the slots and background that slides in/out.")]
    public RectTransform slidingContent;
    
    [Header("Buttons on Left Tab")]
    [Tooltip("Left arrow button to collapse/fold row to the left.")]
    public Button collapseButton;
    [Tooltip("Right arrow button to expand/unfold row to the right.")]
    public Button expandButton;
    [Tooltip("Full tab background button for direct toggle.")]
    public Button tabButton;

    [Header("Slide Positions")]
    public float openX = 0f;
    /// <summary>
    /// Panel anchoredPosition.x when folded; ToggleFold compares the current x with the midpoint
    /// between this value and openX.
    /// </summary>
    public float closedX = -245f;
    public bool isCollapsed = false;
    public float animationDuration = 0.18f;

    [Header("State")]
    public string saveKey = "";

    private Coroutine _slideRoutine;
    /// <summary>
    /// Shared by all three click handlers, so a click on any button within DEBOUNCE_DELAY seconds
    /// of the last accepted one is ignored. It uses unscaled time, so it still works when timeScale
    /// is 0.
    /// </summary>
    private float _lastActionTime = 0f;
    private const float DEBOUNCE_DELAY = 0.05f;

    private bool _verticalMode = false;

    /// <summary>
    /// Switching to vertical hides the panel when it is collapsed. Switching back re-activates it
    /// and snaps x to the position for the current state, since in vertical mode it was hidden
    /// rather than moved.
    /// </summary>
    public void SetVerticalMode(bool vertical)
    {
        _verticalMode = vertical;
        if (slidingContent == null) return;
        if (vertical)
        {
            // Vertical modda foldout yok — sadece açık/kapalı
            slidingContent.gameObject.SetActive(!isCollapsed);
        }
        else
        {
            slidingContent.gameObject.SetActive(true);
            var pos = slidingContent.anchoredPosition;
            pos.x = isCollapsed ? closedX : openX;
            slidingContent.anchoredPosition = pos;
        }
    }

    void Awake()
    {
        BindButtons();
        UpdateVisualButtons(isCollapsed);
    }

    void OnEnable()
    {
        BindButtons();
        UpdateVisualButtons(isCollapsed);
    }

    void Start()
    {
        // Restore saved state
        if (!string.IsNullOrEmpty(saveKey) && PlayerPrefs.HasKey(saveKey))
        {
            // A saved state is applied without animation; without a saved key, the inspector value
            // of isCollapsed only sets button visibility and the panel stays where it is.
            bool savedCollapsed = PlayerPrefs.GetInt(saveKey, 0) == 1;
            SetStateImmediate(savedCollapsed);
        }
        else
        {
            UpdateVisualButtons(isCollapsed);
        }
    }

    private void BindButtons()
    {
        if (collapseButton != null)
        {
            collapseButton.onClick.RemoveListener(OnCollapseClicked);
            collapseButton.onClick.AddListener(OnCollapseClicked);
        }
        if (expandButton != null)
        {
            expandButton.onClick.RemoveListener(OnExpandClicked);
            expandButton.onClick.AddListener(OnExpandClicked);
        }
        if (tabButton == null)
        {
            // If no tab button is assigned, a child named LeftTab carrying a Button is used when
            // one is present.
            Transform t = transform.Find("LeftTab");
            if (t != null) tabButton = t.GetComponent<Button>();
        }
        if (tabButton != null)
        {
            tabButton.onClick.RemoveListener(ToggleFold);
            tabButton.onClick.AddListener(ToggleFold);
        }
    }

    /// <summary>
    /// Instantly toggles the visibility of the left/right buttons based on the given collapsed state.
    /// When the bar is closed (collapsed), only 'expandButton' is visible (content is hidden).
    /// When the bar is open (expanded), only 'collapseButton' is visible.
    /// </summary>
    public void UpdateVisualButtons(bool collapsed)
    {
        if (collapseButton != null)
        {
            collapseButton.gameObject.SetActive(!collapsed);
        }
        if (expandButton != null)
        {
            expandButton.gameObject.SetActive(collapsed);
        }
    }

    /// <summary>
    /// Wrapper function to handle 'Collapse' button clicks with double-click protection.
    /// </summary>
    public void OnCollapseClicked()
    {
        if (Time.unscaledTime - _lastActionTime < DEBOUNCE_DELAY)
        {
            return;
        }
        _lastActionTime = Time.unscaledTime;
        SetCollapsed(true);
    }

    /// <summary>
    /// Wrapper function to handle 'Expand' button clicks with double-click protection.
    /// </summary>
    public void OnExpandClicked()
    {
        if (Time.unscaledTime - _lastActionTime < DEBOUNCE_DELAY)
        {
            return;
        }
        _lastActionTime = Time.unscaledTime;
        SetCollapsed(false);
    }

    /// <summary>
    /// Called when LeftTab background is clicked.
    /// </summary>
    [ContextMenu("Toggle Fold")]
    public void ToggleFold()
    {
        // Debounce protection against double clicks
        if (Time.unscaledTime - _lastActionTime < DEBOUNCE_DELAY)
        {
            return;
        }
        _lastActionTime = Time.unscaledTime;

        if (slidingContent != null && !_verticalMode)
        {
            // The real position, not the stored flag, decides the direction, so a click during a
            // slide reverses it correctly. With openX 0 and closedX -245 the midpoint is -122.5,
            // so a panel at -200 counts as collapsed and is opened.
            float midX = (openX + closedX) * 0.5f;
            isCollapsed = slidingContent.anchoredPosition.x < midX;
        }
        SetCollapsed(!isCollapsed);
    }

    /// <summary>
    /// Open (Expand) the content panel.
    /// </summary>
    [ContextMenu("Expand (Open)")]
    public void Expand()
    {
        SetCollapsed(false);
    }

    /// <summary>
    /// Close (Collapse) the content panel.
    /// </summary>
    [ContextMenu("Collapse (Close)")]
    public void Collapse()
    {
        SetCollapsed(true);
    }

    /// <summary>
    /// The flag and buttons are updated and the state saved before any movement, so the state is
    /// persisted even when slidingContent is missing.
    /// </summary>
    public void SetCollapsed(bool collapse)
    {
        isCollapsed = collapse;
        UpdateVisualButtons(isCollapsed);

        // Save state
        if (!string.IsNullOrEmpty(saveKey))
        {
            PlayerPrefs.SetInt(saveKey, isCollapsed ? 1 : 0);
            PlayerPrefs.Save();
        }

        // Vertical modda anında aç/kapat yap (foldout yok)
        if (_verticalMode)
        {
            if (slidingContent != null)
                slidingContent.gameObject.SetActive(!isCollapsed);
            return;
        }

        if (slidingContent == null) return;

        // Application.isPlaying == false iken (Edit Mode'da test ederken) Coroutine'ler çalışmaz.
        // Bu yüzden Edit Mode'da doğrudan pozisyonu ayarlıyoruz.
        if (!Application.isPlaying)
        {
            SetStateImmediate(collapse);
            return;
        }

        // Any running slide is stopped first so two coroutines never write the position at once;
        // the new slide starts from wherever the panel is now.
        if (_slideRoutine != null) StopCoroutine(_slideRoutine);
        _slideRoutine = StartCoroutine(SlideRoutine(isCollapsed ? closedX : openX));
    }

    public void SetStateImmediate(bool collapse)
    {
        isCollapsed = collapse;
        UpdateVisualButtons(isCollapsed);

        if (slidingContent != null)
        {
            if (_verticalMode)
            {
                slidingContent.gameObject.SetActive(!collapse);
                return;
            }

            Vector2 pos = slidingContent.anchoredPosition;
            pos.x = isCollapsed ? closedX : openX;
            slidingContent.anchoredPosition = pos;
        }
    }

    /// <summary>
    /// Eases x from its current value to targetX over animationDuration seconds of unscaled time.
    /// The cubic ease-out front-loads the motion: at half the duration t becomes 1 - 0.5^3 = 0.875,
    /// so 87.5% of the distance is covered. A zero duration skips the loop and just snaps.
    /// </summary>
    private IEnumerator SlideRoutine(float targetX)
    {
        if (slidingContent == null) yield break;

        float startX = slidingContent.anchoredPosition.x;
        float elapsed = 0f;

        while (elapsed < animationDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / animationDuration);
            // ease-out cubic
            t = 1f - Mathf.Pow(1f - t, 3f);
            float val = Mathf.Lerp(startX, targetX, t);

            Vector2 pos = slidingContent.anchoredPosition;
            pos.x = val;
            slidingContent.anchoredPosition = pos;
            yield return null;
        }

        // The final snap makes the end position exact regardless of frame timing.
        Vector2 finalPos = slidingContent.anchoredPosition;
        finalPos.x = targetX;
        slidingContent.anchoredPosition = finalPos;
        _slideRoutine = null;
    }
}
