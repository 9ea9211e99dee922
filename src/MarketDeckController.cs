/*
 * On each enable, the price label is set from the number of gold decks already owned, so it shows
 * the cost of the next deck.
 */
using UnityEngine;
using TMPro;

public class MarketDeckController : MonoBehaviour
{
    public DatabaseController DatabaseController;

    public TextMeshProUGUI DeckPriceTMP;

    private void OnEnable()
    {
        // Prices rise with each deck owned, written with dots as thousand separators, for example
        // 2 decks owned shows 30.000.000. Counts below 0 or above 10 match no case, so the label
        // keeps whatever text it already had.
        switch (DatabaseController.GoldDecks)
        {
            case 0:
                DeckPriceTMP.text = "5.000.000";
                break;
            case 1:
                DeckPriceTMP.text = "15.000.000";
                break;
            case 2:
                DeckPriceTMP.text = "30.000.000";
                break;
            case 3:
                DeckPriceTMP.text = "60.000.000";
                break;
            case 4:
                DeckPriceTMP.text = "100.000.000";
                break;
            case 5:
                DeckPriceTMP.text = "250.000.000";
                break;
            case 6:
                DeckPriceTMP.text = "500.000.000";
                break;
            case 7:
                DeckPriceTMP.text = "1.000.000.000";
                break;
            case 8:
                DeckPriceTMP.text = "3.000.000.000";
                break;
            case 9:
                DeckPriceTMP.text = "5.000.000.000";
                break;
            case 10:
                DeckPriceTMP.text = "10.000.000.000";
                break;
        }
    }
}
