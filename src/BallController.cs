/*
 * Shows the ship's cannonballs as two lists, equipped and inventory, and moves amounts between
 * them through a transfer dialog. GetBalls reads six per-type equipped and inventory counters from
 * DatabaseController. For each counter above zero it copies a draft entry, tags it with a BallInfo
 * side of "equ" or "inv", and then recomputes the equipped cap. TransferBallUI opens the dialog
 * for one entry and sets the slider bounds. TransferBallVoid moves the chosen amount, saves both
 * counters through UpdateValue and rebuilds the lists. The slider and the input field keep each
 * other in sync, and _isUpdatingUI stops their handlers from re-entering one another.
 */
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MaxBallCount is only set by CalculateTotalBallsMax, so GetBalls must have run before
/// TransferBallUI reads the cap for an inventory entry.
/// </summary>
public class BallController : MonoBehaviour
{
    public CanvasController CanvasController;
    public DatabaseController DatabaseController;

    [Header("Ball Sprites")]
    public Sprite Cannon15Sprite;
    public Sprite Cannon30Sprite;
    public Sprite Cannon45Sprite;
    public Sprite Cannon60Sprite;
    public Sprite Cannon75Sprite;
    public Sprite Cannon90Sprite;

    [Header("Transfer")]
    public Slider TransferSlider;
    public GameObject TransferGO;
    public TextMeshProUGUI TransferCountTMP;
    public TMP_InputField TransferCountInput;
    /// <summary>
    /// Entry whose dialog is open; it is set by TransferBallUI and read by TransferBallVoid, so
    /// TransferBallUI has to run first.
    /// </summary>
    private BallInfo BallInfoOut;
    /// <summary>
    /// Set to true around every write the code makes to the slider or input field;
    /// SliderValueChanged and InputValueChanged return at once while it is set.
    /// </summary>
    private bool _isUpdatingUI = false; // Döngüyü engellemek için flag

    /// <summary>
    /// Filled in Start from the design controller's dictionary values, in that collection's order;
    /// CalculateTotalBallsMax scans it from the end, so the order decides which entry wins.
    /// </summary>
    private List<DesignFeatures> DesignFeaturesList = new List<DesignFeatures>();
    /// <summary>
    /// Equipped cap from the last CalculateTotalBallsMax run; while it is still 0, every inventory
    /// transfer is refused as full.
    /// </summary>
    private int MaxBallCount = 0;
    /// <summary>
    /// Shows the equipped total over the cap, e.g. "42/60".
    /// </summary>
    public TextMeshProUGUI CurrentAndTotalBallTMP;

    void Start()
    {
        // Runs once at Start; a CalculateTotalBallsMax call made before this sees an empty list
        // and yields a cap of 0.
        DesignFeaturesList = CanvasController.DesignController.DesignFeaturesDict.Values.ToList();
    }
    /// <summary>
    /// Only adds entries and never removes old ones, so calling it twice duplicates the lists;
    /// RefreshUI clears them first.
    /// </summary>
    public void GetBalls()
    {
        // Equipped Balls
        if ((int)DatabaseController.Cannon90E > 0) CreateEquippedBall(Cannon90Sprite, "90", DatabaseController.Cannon90E);
        if ((int)DatabaseController.Cannon75E > 0) CreateEquippedBall(Cannon75Sprite, "75", DatabaseController.Cannon75E);
        if ((int)DatabaseController.Cannon60E > 0) CreateEquippedBall(Cannon60Sprite, "60", DatabaseController.Cannon60E);
        if ((int)DatabaseController.Cannon45E > 0) CreateEquippedBall(Cannon45Sprite, "45", DatabaseController.Cannon45E);
        if ((int)DatabaseController.Cannon30E > 0) CreateEquippedBall(Cannon30Sprite, "30", DatabaseController.Cannon30E);
        if ((int)DatabaseController.Cannon15E > 0) CreateEquippedBall(Cannon15Sprite, "15", DatabaseController.Cannon15E);

        // Inventory Balls
        if ((int)DatabaseController.Cannon90I > 0) CreateInventoryBall(Cannon90Sprite, "90", DatabaseController.Cannon90I);
        if ((int)DatabaseController.Cannon75I > 0) CreateInventoryBall(Cannon75Sprite, "75", DatabaseController.Cannon75I);
        if ((int)DatabaseController.Cannon60I > 0) CreateInventoryBall(Cannon60Sprite, "60", DatabaseController.Cannon60I);
        if ((int)DatabaseController.Cannon45I > 0) CreateInventoryBall(Cannon45Sprite, "45", DatabaseController.Cannon45I);
        if ((int)DatabaseController.Cannon30I > 0) CreateInventoryBall(Cannon30Sprite, "30", DatabaseController.Cannon30I);
        if ((int)DatabaseController.Cannon15I > 0) CreateInventoryBall(Cannon15Sprite, "15", DatabaseController.Cannon15I);

        // Recomputes the cap and refreshes the current/max label after both lists are built.
        CalculateTotalBallsMax();
    }

    /// <summary>
    /// Copies the equipped draft under the equipped parent; the copy must have children named
    /// BallImage and Count and a BallInfo component for the lookups below to succeed.
    /// </summary>
    private void CreateEquippedBall(Sprite ballImage, string ballName, int count)
    {
        GameObject newBall = Instantiate(CanvasController.UIShipEquippedDraft, CanvasController.UIShipEquippedParent.transform);
        newBall.transform.Find("BallImage").GetComponent<Image>().sprite = ballImage;
        newBall.transform.Find("Count").GetComponent<TextMeshProUGUI>().text = count.ToString();

        // Activated explicitly so the copy shows whatever the draft's own active state is.
        newBall.SetActive(true);

        // Name holds the type label ("15" to "90"), and Side "equ" tells TransferBallVoid which
        // counter to move from.
        BallInfo ballInfoComponent = newBall.GetComponent<BallInfo>();
        ballInfoComponent.Name = ballName;
        ballInfoComponent.Side = "equ";
        ballInfoComponent.Count = count;
    }

    /// <summary>
    /// Mirror of CreateEquippedBall for the inventory draft and parent, tagging Side as "inv".
    /// </summary>
    private void CreateInventoryBall(Sprite ballImage, string ballName, int count)
    {
        GameObject newBall = Instantiate(CanvasController.UIShipInventoryDraft, CanvasController.UIShipInventoryParent.transform);
        newBall.transform.Find("BallImage").GetComponent<Image>().sprite = ballImage;
        newBall.transform.Find("Count").GetComponent<TextMeshProUGUI>().text = count.ToString();

        newBall.SetActive(true);

        BallInfo ballInfoComponent = newBall.GetComponent<BallInfo>();
        ballInfoComponent.Name = ballName;
        ballInfoComponent.Side = "inv";
        ballInfoComponent.Count = count;
    }
    /// <summary>
    /// Removes each child of both list parents except those named "Draft"; Unity's Destroy takes
    /// effect at the end of the frame, so destroying while iterating the children does not disturb
    /// the loop.
    /// </summary>
    public void ClearBalls()
    {
        foreach (Transform child in CanvasController.UIShipEquippedParent.transform)
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);

        foreach (Transform child in CanvasController.UIShipInventoryParent.transform)
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
    }
    /// <summary>
    /// Sums only the six equipped counters; inventory counts play no part in the capacity check.
    /// </summary>
    public int CalculateTotalBalls()
    {
        return (int)DatabaseController.Cannon15E + (int)DatabaseController.Cannon30E +
               (int)DatabaseController.Cannon45E + (int)DatabaseController.Cannon60E +
               (int)DatabaseController.Cannon75E + (int)DatabaseController.Cannon90E;
    }
    /// <summary>
    /// Picks the cap from the design list and also writes the label. It scans from the last entry
    /// to the first and stops at the first usable match; with no match the cap is 0.
    /// </summary>
    public int CalculateTotalBallsMax()
    {
        int retVal = 0;
        for (int i = DesignFeaturesList.Count - 1; i >= 0; i--)
        {
            // Designs flagged AdminShip only count when the player is Admin.
            if ((bool)DatabaseController.Admin || !DesignFeaturesList[i].AdminShip)
            {
                // Only elite designs set a cap, and only when the player's Ep reaches the design's
                // Ep. With [elite Ep 500 Cannon 60, elite Ep 1000 Cannon 90] and player Ep 700,
                // the 90 entry is skipped and the cap is 60.
                if (DesignFeaturesList[i].EliteShip && DatabaseController.Ep >= DesignFeaturesList[i].Ep)
                {
                    retVal = DesignFeaturesList[i].Cannon;
                    break;
                }
            }
        }
        MaxBallCount = retVal;
        CurrentAndTotalBallTMP.text = $"{CalculateTotalBalls()}/{MaxBallCount}";
        return retVal;
    }

    /// <summary>
    /// Opens the dialog for one entry. For "equ" the slider runs from 1 to Count. For "inv" it runs
    /// from 1 to the smaller of Count and the free space, which is MaxBallCount minus the equipped
    /// total: cap 100, equipped 80 and Count 35 give 1..20. A full ship shows a message and closes
    /// the dialog instead.
    /// </summary>
    public void TransferBallUI(BallInfo ballInfo)
    {
        if (ballInfo == null) return;

        BallInfoOut = ballInfo;
        TransferGO.SetActive(true);

        _isUpdatingUI = true; // Döngü korumasını aktif et

        // Sınırları belirle: Temel olarak 1 ile Slider'ın Max değeri (veya eşya sayısı) arasında olmalı.

        if (ballInfo.Side == "equ")
        {
            TransferSlider.minValue = 1;
            TransferSlider.maxValue = Mathf.Max(1, ballInfo.Count); // Min 1 olmalı, eşyalar yoksa da.
        }
        else if (ballInfo.Side == "inv")
        {
            // Equipped totals above the cap would give negative space, so it is floored to 0 and
            // treated as full.
            int availableSpace = Mathf.Max(0, MaxBallCount - CalculateTotalBalls());
            if (availableSpace <= 0)
            {
                if (CanvasController != null)
                    CanvasController.KillInfoTextWriter("Gemi top kapasitesi dolu!");
                TransferGO.SetActive(false);
                _isUpdatingUI = false;
                return;
            }
            // Mevcut sayı ile envanter dolu alanı arasındaki minimum değeri al
            int maxAllowed = Mathf.Min(ballInfo.Count, availableSpace);
            TransferSlider.minValue = 1;
            TransferSlider.maxValue = Mathf.Max(1, maxAllowed);
        }

        TransferSlider.interactable = true;
        // These resets are written while the flag is still set, so the slider and input handlers
        // ignore them.
        TransferSlider.value = 1; // Slider'ı 1'e getir
        TransferCountTMP.text = "1";

        if (TransferCountInput != null)
            TransferCountInput.text = "1"; // InputField'ı da sıfırla

        _isUpdatingUI = false;
    }

    /// <summary>
    /// Applies the transfer chosen in the dialog, bounded by the slider maximum that TransferBallUI
    /// set.
    /// </summary>
    public void TransferBallVoid()
    {
        int val = Mathf.RoundToInt(TransferSlider.maxValue); // Güvenli dönüşüm

        // Parseable input text wins over the slider and is clamped afterwards: input "50" with max
        // 20 moves 20, while unparsable text falls back to the slider value.
        int currentAmount;
        // InputField'dan gelen değeri önce dene, hata varsa Slider'ın değerini al
        if (TransferCountInput != null && int.TryParse(TransferCountInput.text, out int inputVal))
        {
            currentAmount = inputVal;
        }
        else
        {
            currentAmount = (int)TransferSlider.value;
        }

        // Transfer edilecek miktarın 1 ile 'Count' (maksimum) arasında sıkıştırıldığından emin olalım
        currentAmount = Mathf.Clamp(currentAmount, 1, Mathf.Max(1, val));

        // Ekipli -> Envanter
        if (BallInfoOut.Side == "equ")
        {
            // Each case refuses the whole move if the amount exceeds that type's equipped count,
            // leaving the dialog open and nothing saved. Otherwise it shifts the amount and
            // persists both counters. A Name matching no case changes nothing, yet the dialog
            // still closes below.
            switch (BallInfoOut.Name)
            {
                case "15": if (currentAmount > (int)DatabaseController.Cannon15E) return; DatabaseController.Cannon15E -= currentAmount; DatabaseController.Cannon15I += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon15E, nameof(DatabaseController.Cannon15E), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon15I, nameof(DatabaseController.Cannon15I), "PrivateUpdate"); break;
                case "30": if (currentAmount > (int)DatabaseController.Cannon30E) return; DatabaseController.Cannon30E -= currentAmount; DatabaseController.Cannon30I += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon30E, nameof(DatabaseController.Cannon30E), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon30I, nameof(DatabaseController.Cannon30I), "PrivateUpdate"); break;
                case "45": if (currentAmount > (int)DatabaseController.Cannon45E) return; DatabaseController.Cannon45E -= currentAmount; DatabaseController.Cannon45I += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon45E, nameof(DatabaseController.Cannon45E), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon45I, nameof(DatabaseController.Cannon45I), "PrivateUpdate"); break;
                case "60": if (currentAmount > (int)DatabaseController.Cannon60E) return; DatabaseController.Cannon60E -= currentAmount; DatabaseController.Cannon60I += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon60E, nameof(DatabaseController.Cannon60E), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon60I, nameof(DatabaseController.Cannon60I), "PrivateUpdate"); break;
                case "75": if (currentAmount > (int)DatabaseController.Cannon75E) return; DatabaseController.Cannon75E -= currentAmount; DatabaseController.Cannon75I += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon75E, nameof(DatabaseController.Cannon75E), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon75I, nameof(DatabaseController.Cannon75I), "PrivateUpdate"); break;
                case "90": if (currentAmount > (int)DatabaseController.Cannon90E) return; DatabaseController.Cannon90E -= currentAmount; DatabaseController.Cannon90I += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon90E, nameof(DatabaseController.Cannon90E), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon90I, nameof(DatabaseController.Cannon90I), "PrivateUpdate"); break;
            }
        }
        // Envanter -> Ekipli
        else if (BallInfoOut.Side == "inv")
        {
            // A move into equipped must fit the remaining capacity under the current cap; this is
            // checked before the per-type inventory check.
            if (currentAmount > MaxBallCount - CalculateTotalBalls()) return;
            switch (BallInfoOut.Name)
            {
                case "15": if (currentAmount > (int)DatabaseController.Cannon15I) return; DatabaseController.Cannon15I -= currentAmount; DatabaseController.Cannon15E += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon15I, nameof(DatabaseController.Cannon15I), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon15E, nameof(DatabaseController.Cannon15E), "PrivateUpdate"); break;
                case "30": if (currentAmount > (int)DatabaseController.Cannon30I) return; DatabaseController.Cannon30I -= currentAmount; DatabaseController.Cannon30E += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon30I, nameof(DatabaseController.Cannon30I), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon30E, nameof(DatabaseController.Cannon30E), "PrivateUpdate"); break;
                case "45": if (currentAmount > (int)DatabaseController.Cannon45I) return; DatabaseController.Cannon45I -= currentAmount; DatabaseController.Cannon45E += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon45I, nameof(DatabaseController.Cannon45I), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon45E, nameof(DatabaseController.Cannon45E), "PrivateUpdate"); break;
                case "60": if (currentAmount > (int)DatabaseController.Cannon60I) return; DatabaseController.Cannon60I -= currentAmount; DatabaseController.Cannon60E += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon60I, nameof(DatabaseController.Cannon60I), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon60E, nameof(DatabaseController.Cannon60E), "PrivateUpdate"); break;
                case "75": if (currentAmount > (int)DatabaseController.Cannon75I) return; DatabaseController.Cannon75I -= currentAmount; DatabaseController.Cannon75E += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon75I, nameof(DatabaseController.Cannon75I), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon75E, nameof(DatabaseController.Cannon75E), "PrivateUpdate"); break;
                case "90": if (currentAmount > (int)DatabaseController.Cannon90I) return; DatabaseController.Cannon90I -= currentAmount; DatabaseController.Cannon90E += currentAmount; DatabaseController.UpdateValue(ref DatabaseController.Cannon90I, nameof(DatabaseController.Cannon90I), "PrivateUpdate"); DatabaseController.UpdateValue(ref DatabaseController.Cannon90E, nameof(DatabaseController.Cannon90E), "PrivateUpdate"); break;

            }

        }
        // After a move (or an unmatched name), the dialog is closed and reset, the lists are
        // rebuilt from the new counters, and the cap label is refreshed.
        CloseTransferBallUI();
        RefreshUI();
        CalculateTotalBallsMax(); // Güncel mermi sayısını tekrar hesapla
        CurrentAndTotalBallTMP.text = $"{CalculateTotalBalls()}/{MaxBallCount}";
    }

    /// <summary>
    /// Clears like ClearBalls and then calls GetBalls; because Destroy is deferred, the old entries
    /// remain alongside the new ones until the frame ends.
    /// </summary>
    public void RefreshUI()
    {
        foreach (Transform child in CanvasController.UIShipEquippedParent.transform)
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        foreach (Transform child in CanvasController.UIShipInventoryParent.transform)
            if (child.gameObject.name != "Draft") Destroy(child.gameObject);
        GetBalls();
    }

    /// <summary>
    /// Hides the dialog and resets the slider, label and input to 1 under the flag, so the next
    /// open starts from 1 without the change handlers acting.
    /// </summary>
    public void CloseTransferBallUI()
    {
        _isUpdatingUI = true; // Kapatırken update'i engelle

        TransferGO.SetActive(false);
        TransferCountTMP.text = "1";

        if (TransferCountInput != null)
            TransferCountInput.text = "1";

        TransferSlider.value = 1;
        _isUpdatingUI = false;
    }

    /// <summary>
    /// Handles slider changes by rounding the value and mirroring it into the label, and into the
    /// input field only when its text differs.
    /// </summary>
    public void SliderValueChanged()
    {
        if (_isUpdatingUI) return;

        _isUpdatingUI = true;

        // Slider'dan gelen değeri tam sayı olarak yuvarla
        int val = Mathf.RoundToInt(TransferSlider.value);

        // UI'daki metinleri güncelle
        TransferCountTMP.text = val.ToString();

        // Eğer InputField varsa ve sayı çakışmıyorsa oraya yaz (kişi kutuya yazıyorsa silme)
        if (TransferCountInput != null && TransferCountInput.text != val.ToString())
        {
            TransferCountInput.text = val.ToString();
        }

        _isUpdatingUI = false;
    }


    /// <summary>
    /// Handles the input field's text. A number is clamped to 1..slider max and pushed to the
    /// slider and label, and the field is rewritten only when clamping changed it ("0" becomes "1";
    /// "99" with max 20 becomes "20"). Empty text resets the slider and label to 1 but leaves the
    /// field empty. Other unparsable text changes nothing.
    /// </summary>
    public void InputValueChanged(string text)
    {
        if (_isUpdatingUI) return;

        _isUpdatingUI = true;


        if (int.TryParse(text, out int val))
        {
            int maxAllowed = Mathf.RoundToInt(TransferSlider.maxValue);
            int clampedVal = Mathf.Clamp(val, 1, Mathf.Max(1, maxAllowed));

            TransferSlider.value = (float)clampedVal;
            TransferCountTMP.text = clampedVal.ToString();

            // Clamp edildiyse veya değer hatalıysa metni düzelt
            if (val != clampedVal && TransferCountInput != null)
                TransferCountInput.text = clampedVal.ToString();
        }
        else if (string.IsNullOrEmpty(text))
        {
            TransferSlider.value = 1;
            TransferCountTMP.text = "1";
        }

        _isUpdatingUI = false;
    }
}
