/*
 * Keeps references to repair and upgrade indicators, their hover texts, and the owning upgrade
 * page.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradePageButtonHover : MonoBehaviour
{
    public GameObject RepairAvailableGO;
    public GameObject UpgradeAvailableGO;

    public TextMeshProUGUI RepairHoverTextTMP;
    public TextMeshProUGUI UpgradeHoverTextTMP;

    public FleetUpgradePage FleetUpgradePage;
}
