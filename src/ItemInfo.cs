using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemInfo : MonoBehaviour
{
    [Header("Item")]
    public int Id;
    public string Name;
    public string UIName;
    /// <summary>
    /// ItemInfoServer stores Gold and Pearl as long, so copying them into these int fields narrows.
    /// </summary>
    public int PaymentAmount;
    public int Gold;
    public int Pearl;

    public TMP_InputField PaymentAmountINP;
    public GameObject LocalizeReferenceOBJ; // To get Refer Again again and repair (its for item names localization only),
                                            // because deactivating and activating objects deletes all references.
}
