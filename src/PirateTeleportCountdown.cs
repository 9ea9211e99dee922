/*
 * Handles a request to travel to the pirate map by checking the player's current map, ticket count
 * and pearl balance, writing the first failed check as a message. When all checks pass, it asks
 * the canvas controller to enter the pirate map. It also holds a timed countdown coroutine that
 * drives a panel, text and fill bar, cancels on HP loss or movement according to PirateModeConfig,
 * and ends by asking the map controller to enter. The last instance to run Awake is exposed
 * through the static Instance.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;

public class PirateTeleportCountdown : MonoBehaviour
{
    public static PirateTeleportCountdown Instance;

    [Header("UI References")]
    public GameObject CountdownPanel;
    public TextMeshProUGUI CountdownText;
    public Image ProgressFill;
    public Button CancelButton;

    private Coroutine _countdownCoroutine;
    private float _timeRemaining;
    private long _lastHp;
    private Vector3 _startPosition;
    private Player _player;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        if (CancelButton != null)
        {
            CancelButton.onClick.AddListener(CancelCountdown);
        }
    }

    public void RequestTeleport(Player player)
    {
        _player = player;
        if (_player == null || _player.CanvasController == null)
        {
            return;
        }

        DatabaseController db = _player.CanvasController.DatabaseController;
        if (db == null)
        {
            return;
        }

        // When PirateModeConfig has no instance, the map name and the minimum pearl count fall
        // back to fixed defaults.
        string pirateMapName = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap";
        long minPearl = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.MinEntryPearlRequirement : 10000;

        if (_player.MapController != null && _player.MapController.Map == pirateMapName)
        {
            _player.CanvasController.KillInfoTextWriter("Zaten Korsan Haritasındasınız!");
            return;
        }

        if ((long)db.PirateTicket <= 0)
        {
            _player.CanvasController.KillInfoTextWriter("Korsan Adası Biletiniz yok! Markette 1.000 inciye satın alabilirsiniz.");
            return;
        }

        if ((long)db.Pearl < minPearl)
        {
            // {0:N0} adds the culture's thousands separator, and replacing commas with dots turns
            // 10000 into "10.000" where that separator is a comma.
            _player.CanvasController.KillInfoTextWriter(string.Format("Girmek için en az {0:N0} incin olmalı!", minPearl).Replace(',', '.'));
            return;
        }

        // Direct boarding via CanvasController's EnterPirateMap method
        if (_player.CanvasController != null)
        {
            _player.CanvasController.EnterPirateMap("PrivateKeyForFunction");
            return;
        }

        // A countdown already in progress is left running rather than starting a second coroutine.
        if (_countdownCoroutine != null)
        {
            return;
        }

        // HP and position are stored as the baselines that CountdownRoutine compares against on
        // each frame.
        _lastHp = (int)db.Hp;
        _startPosition = _player.transform.position;
        _countdownCoroutine = StartCoroutine(CountdownRoutine());
    }

    private IEnumerator CountdownRoutine()
    {
        float totalTime = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.CountdownSeconds : 10f;
        float moveThreshold = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.MovementCancelThreshold : 0.012f;
        // Cancelling on damage and on movement both default to on when no config exists.
        bool cancelOnDamage = PirateModeConfig.Instance == null || PirateModeConfig.Instance.CancelOnDamage;
        bool cancelOnMove = PirateModeConfig.Instance == null || PirateModeConfig.Instance.CancelOnMovement;

        _timeRemaining = totalTime;

        if (CountdownPanel != null)
        {
            CountdownPanel.SetActive(true);
        }

        while (_timeRemaining > 0)
        {
            if (_player != null && _player.CanvasController != null && _player.CanvasController.DatabaseController != null)
            {
                long currentHp = (int)_player.CanvasController.DatabaseController.Hp;
                if (cancelOnDamage)
                {
                    // Both the stored HP and the player's own Hp are checked against the previous
                    // frame's value. The baseline is refreshed every frame, so healing raises it.
                    if (currentHp < _lastHp || _player.Hp < _lastHp)
                    {
                        CancelCountdown();
                        _player.CanvasController.KillInfoTextWriter("Hasar aldığınız için ışınlanma iptal edildi!");
                        yield break;
                    }
                }
                _lastHp = currentHp;

                if (cancelOnMove)
                {
                    // Vector2.Distance ignores z. With the default threshold of 0.012, a shift of
                    // 0.02 on x cancels the countdown.
                    if (Vector2.Distance(_player.transform.position, _startPosition) > moveThreshold)
                    {
                        CancelCountdown();
                        _player.CanvasController.KillInfoTextWriter("Hareket ettiğiniz için ışınlanma iptal edildi!");
                        yield break;
                    }
                }
            }

            _timeRemaining -= Time.deltaTime;
            // Progress runs from 0 to 1, so with 10 s total and 2.5 s left it is 0.75 and the text
            // shows 3s. Clamp01 stops the final frame's negative remainder from pushing it past 1.
            float progress = Mathf.Clamp01(1f - (_timeRemaining / totalTime));

            if (CountdownText != null)
            {
                CountdownText.text = string.Format("Korsan Adasına Işınlanılıyor: {0}s", Mathf.CeilToInt(_timeRemaining));
            }

            if (ProgressFill != null)
            {
                ProgressFill.fillAmount = progress;
            }

            yield return null;
        }

        // The handle is cleared before teleporting so a later request is not blocked by the
        // finished coroutine.
        _countdownCoroutine = null;
        if (CountdownPanel != null)
        {
            CountdownPanel.SetActive(false);
        }

        ExecuteTeleport();
    }

    /// <summary>
    /// Wired to the cancel button. When no countdown is running, it only hides the panel.
    /// </summary>
    public void CancelCountdown()
    {
        if (_countdownCoroutine != null)
        {
            StopCoroutine(_countdownCoroutine);
            _countdownCoroutine = null;
        }

        if (CountdownPanel != null)
        {
            CountdownPanel.SetActive(false);
        }
    }

    private void ExecuteTeleport()
    {
        // Returns without action if the player or its map controller is gone when the countdown
        // ends.
        if (_player == null || _player.MapController == null)
        {
            return;
        }

        _player.MapController.RequestEnterPirateMapServer("PrivateKeyForFunction");
    }
}
