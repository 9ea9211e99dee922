/*
 * On enable, a discount percentage is built from VIP status and how many island maps carry the
 * current fleet tag, and every listed price label is rewritten to the discounted amount. On
 * disable, the labels are divided back to their undiscounted amounts. The reversal uses
 * DiscountCount as left by OnEnable.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MarketDiscountController : MonoBehaviour
{
    public CanvasController CanvasController;
    public CanvasControllerNetwork CanvasControllerNetwork;
    public IslandController IslandController;
    public DatabaseController DatabaseController;

    public int DiscountCount;
    public List<TextMeshProUGUI> DiscountTMPs;

    public void OnEnable()
    {
        // Cleared first so a zero discount shows no leftover percentage.
        CanvasController.MarketDiscountTMP.text = "";
        DiscountCount = 0;

        int _fleetCount = 0;

        if (CanvasController.DatabaseController.Vip)
        {
            DiscountCount += 5;
        }

        foreach (IslandMap _map in IslandController.IslandMaps)
        {
            if (_map.Tag == DatabaseController.Fleet)
            {
                _fleetCount++;
            }
        }

        // One fleet-tagged map adds 5, two or more add 10, so with VIP the maximum is 15.
        if (_fleetCount == 1)
        {
            DiscountCount += 5;
        }
        else if (_fleetCount >= 2)
        {
            DiscountCount += 10;
        }

        foreach (TextMeshProUGUI _discountTMP in DiscountTMPs)
        {
            // Throws if the text holds anything but digits and dots, or exceeds long range.
            long _discountedPrice = long.Parse(_discountTMP.text.Replace(".", ""));

            // Integer maths truncates, for example 5.000.000 at 15% subtracts 750.000 to give
            // 4.250.000, and the culture's group separator is forced to a dot.
            _discountTMP.text = (_discountedPrice - ((_discountedPrice * DiscountCount) / 100)).ToString("n0").Replace(',', '.');
        }

        if (DiscountCount != 0)
        {
            CanvasController.MarketDiscountTMP.text = DiscountCount.ToString() + "% " + CanvasController.Localize("Discount");
        }
    }

    public void OnDisable()
    {
        foreach (TextMeshProUGUI _discountTMP in DiscountTMPs)
        {
            // Dividing by the kept fraction inverts the discount, for example 4.250.000 / 0.85
            // rounds back to 5.000.000, and with zero discount the divisor is 1.
            _discountTMP.text = ((long)System.Math.Round(((long.Parse(_discountTMP.text.Replace(".", ""))) / (1 - ((float)DiscountCount / 100))), System.MidpointRounding.AwayFromZero)).ToString("n0").Replace(',', '.');
        }
    }
}
