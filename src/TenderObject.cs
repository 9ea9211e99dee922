/*
 * Holds a tender item's name, input field, price type and quantity.
 */
using TMPro;
using UnityEngine;

public class TenderObject : MonoBehaviour
{
    public string Name;
    public TMP_InputField Inputfield;
    public int PriceType;
    public int Quantity;
}
