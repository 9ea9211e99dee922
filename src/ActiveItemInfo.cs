/*
 * Holds an item's image and count; setting Value also writes it into ValueTMP, which must be
 * assigned first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActiveItemInfo : MonoBehaviour
{
    private int _value;

    public int Value
    {
        get { return _value; }
        set { _value = value; ValueTMP.text = value.ToString(); }
    }

    public TextMeshProUGUI ValueTMP;
    public Image ItemImage;
}
