/*
 * Shows the upgrade page for one tower and sends the upgrade request. ChangeTowerPage finds the
 * tower on this page's IslandMap, fills the texts from FleetController.TowerFeatures at the target
 * level, and decides whether CantUpgradeUI blocks the upgrade; the dropdown handler redoes the
 * same for a newly picked level. UpgradeVoid spends the cost as negative gold and pearl donations,
 * sent both over the socket and through FleetController, then calls IslandMap.Upgrade.
 * UpgradeResult and the close handlers show or hide a result panel and re-render the page. While
 * the tower is blocked, a coroutine counts down to its upgrade end time every second.
 */
using Mirror;
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Globalization;
using System;
using System.Linq;

public class FleetUpgradePage : MonoBehaviour
{
    public CanvasController CanvasController;
    public FleetController FleetController;
    public IslandController IslandController;
    public IslandMap IslandMap;
    public TextMeshProUGUI MapTMP;
    public TextMeshProUGUI NameTMP;
    public TextMeshProUGUI HpTMP;
    public TextMeshProUGUI NumberTMP;
    public TextMeshProUGUI LevelTMP;
    public TextMeshProUGUI TagTMP;
    public TextMeshProUGUI GoldTMP;
    public TextMeshProUGUI PearlTMP;
    public TextMeshProUGUI TimeTMP;
    public GameObject FleetUpgradeRightSide;
    /// <summary>
    /// The tower on show, set only by ChangeTowerPage; every other method reads it, so
    /// ChangeTowerPage must run first or they meet a null reference.
    /// </summary>
    TowerController TowerControllerOut;
    public GameObject SuccessfulResult;
    public GameObject FaillResult;
    /// <summary>
    /// Target level and key into TowerFeatures; the dropdown index is one less, so index 2 means
    /// level 3.
    /// </summary>
    public int UpgradeLevel;
    public TMP_Dropdown UpgradeLevelDropdown;
    public GameObject CantUpgradeUI;
    public TextMeshProUGUI TimeLeftTMP;
    public void ChangeTowerPage(string towernumber) {
        // StopAllCoroutines ends every coroutine on this component, so a countdown started for the
        // previous page cannot keep running alongside a new one.
        TimeLeftUpdaterIENUMStop();

        FleetUpgradeRightSide.SetActive(true);
        // First throws if no object tagged Tower matches both this map and the number, and each
        // tagged object needs a TowerController.
        GameObject TowerGO = GameObject.FindGameObjectsWithTag("Tower").First(x => x.GetComponent<TowerController>().IslandMap == IslandMap && x.GetComponent<TowerController>().Number == towernumber);
        TowerControllerOut = TowerGO.GetComponent<TowerController>();
        
        // The target defaults to the next level, e.g. a level 2 tower targets 3 and the dropdown
        // shows index 2.
        UpgradeLevel = TowerControllerOut.Level + 1;
        UpgradeLevelDropdown.value = UpgradeLevel - 1;
        
        MapTMP.text = "[" + IslandMap.Tag + "] - " + IslandMap.Map;
        NameTMP.text = "Tower - " + TowerControllerOut.Number;
        // "#,0" adds group separators, which Replace turns into dots, so with a comma separator
        // 15000 prints as "15.000"; the green bracket is the HP at the target level.
        HpTMP.text = (TowerControllerOut.Hp).ToString("#,0").Replace(',', '.') + "/" + (TowerControllerOut.FullHp).ToString("#,0").Replace(',', '.') + " <color=#ACE59E>" + "(" + (FleetController.TowerFeatures[UpgradeLevel].Hp).ToString("#,0").Replace(',', '.') + ")" + "</color>";
        NumberTMP.text = TowerControllerOut.Number;
        LevelTMP.text = TowerControllerOut.Level + " <color=#ACE59E>" + "(" + UpgradeLevel + ")</color>";
        GoldTMP.text = FleetController.TowerFeatures[UpgradeLevel].UpgradeCostGold.ToString();
        PearlTMP.text = FleetController.TowerFeatures[UpgradeLevel].UpgradeCostPearl.ToString();
        TimeTMP.text = FleetController.TowerFeatures[UpgradeLevel].Time.ToString();
        // The first of three checks: if the tower cannot upgrade now, the countdown starts and the
        // block shows.
        if (TowerControllerOut.ControlCanUpgrade()) {
            CantUpgradeUI.SetActive(false);
            TimeLeftTMP.gameObject.SetActive(false);
        } else {
            TimeLeftTMP.gameObject.SetActive(true);
            StartCoroutine(TimeLeftUpdaterIENUM());
            CantUpgradeUI.SetActive(true);
        }
        // Only when the first check passed: a target at or below the current level, e.g. 3 on a
        // level 3 tower, blocks the upgrade.
        if (!CantUpgradeUI.activeSelf) {
            if (UpgradeLevel <= TowerControllerOut.Level) {
                CantUpgradeUI.SetActive(true);
            } else {
                CantUpgradeUI.SetActive(false);
            }
        }

        // Runs whatever the earlier checks set, so lacking either gold or pearl always leaves the
        // block shown.
        if (CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostGold > CanvasController.FleetController.PlayerFleetData.Gold || CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostPearl > CanvasController.FleetController.PlayerFleetData.Pearl) {
            CantUpgradeUI.SetActive(true);
        }

    }
    public void OnUpgradeLevelDropdownChanged() {
        // Turns the dropdown index back into a level, e.g. index 4 becomes level 5.
        UpgradeLevel =UpgradeLevelDropdown.value + 1;
        
        HpTMP.text = (TowerControllerOut.Hp).ToString("#,0").Replace(',', '.') + "/" + (TowerControllerOut.FullHp).ToString("#,0").Replace(',','.') + " <color=#ACE59E>"  + "(" + (FleetController.TowerFeatures[UpgradeLevel].Hp).ToString("#,0").Replace(',', '.') + ")" + "</color>";
        LevelTMP.text = TowerControllerOut.Level.ToString() + " <color=#ACE59E>" +"(" + UpgradeLevel + ")</color>";
        GoldTMP.text = FleetController.TowerFeatures[UpgradeLevel].UpgradeCostGold.ToString();
        PearlTMP.text = FleetController.TowerFeatures[UpgradeLevel].UpgradeCostPearl.ToString();
        TimeTMP.text = FleetController.TowerFeatures[UpgradeLevel].Time.ToString();
        // Repeats the three checks from ChangeTowerPage for the newly picked level.
        if (TowerControllerOut.ControlCanUpgrade()) {
            CantUpgradeUI.SetActive(false);
            TimeLeftTMP.gameObject.SetActive(false);
        } else {
            TimeLeftTMP.gameObject.SetActive(true);
            StartCoroutine(TimeLeftUpdaterIENUM());
            CantUpgradeUI.SetActive(true);
        }
        if (!CantUpgradeUI.activeSelf) {
            if (UpgradeLevel <= TowerControllerOut.Level) {
                CantUpgradeUI.SetActive(true);
            } else {
                CantUpgradeUI.SetActive(false);
            }
        }

        if (CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostGold > CanvasController.FleetController.PlayerFleetData.Gold || CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostPearl > CanvasController.FleetController.PlayerFleetData.Pearl) {
            CantUpgradeUI.SetActive(true);
        }
    }

    public void UpgradeVoid() {
        // Spends nothing unless both gold and pearl cover the cost; otherwise the press has no
        // effect.
        if (CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostGold <= CanvasController.FleetController.PlayerFleetData.Gold && CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostPearl <= CanvasController.FleetController.PlayerFleetData.Pearl) {
            
            // The cost goes out as a negative donation, e.g. a 5000 gold cost sends amount -5000;
            // the donor text is "id:name".
            CanvasController.ClientSocketController.Send("donate_gold",JsonConvert.SerializeObject(new { 
                amount = (-CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostGold), 
                fleetId = CanvasController.FleetController.PlayerFleetData.Id, 
                donor = (CanvasController.PPlayerC.Id.ToString() + ":" + CanvasController.PPlayerC.Name) 
            }));
            CanvasController.ClientSocketController.Send("donate_pearl",JsonConvert.SerializeObject(new { 
                amount = (-CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostPearl), 
                fleetId = CanvasController.FleetController.PlayerFleetData.Id, 
                donor = (CanvasController.PPlayerC.Id.ToString() + ":" + CanvasController.PPlayerC.Name) 
            }));

            // The same negative amounts are also passed to FleetController's donation commands,
            // after both socket messages.
            CanvasController.FleetController.DON_SendGoldDonationCMD(-CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostGold, CanvasController.FleetController.PlayerFleetData.Id, (CanvasController.PPlayerC.Id.ToString() + ":" + CanvasController.PPlayerC.Name));
            CanvasController.FleetController.DON_SendPearlDonationCMD(-CanvasController.FleetController.TowerFeatures[UpgradeLevel].UpgradeCostPearl, CanvasController.FleetController.PlayerFleetData.Id, (CanvasController.PPlayerC.Id.ToString() + ":" + CanvasController.PPlayerC.Name));
            // Asks the map to upgrade this tower to the chosen level on behalf of the local
            // player's object.
            IslandMap.Upgrade(NetworkClient.localPlayer.gameObject, UpgradeLevel, TowerControllerOut.Number);
        }
    }
    /// <summary>
    /// Opens the success or failure panel; both paths re-render the page.
    /// </summary>
    public void UpgradeResult(bool result) {
        if (result) {
            OpenSuccessfulResult();
        } else {
            OpenFaillResult();
        }
    }
    /// <summary>
    /// Re-renders on close so level, costs and block state reflect the outcome.
    /// </summary>
    public void CloseSuccessfulResult() {
        SuccessfulResult.SetActive(false);
        ChangeTowerPage(TowerControllerOut.Number);
    }
    public void CloseFaillResult() {
        FaillResult.SetActive(false);
        ChangeTowerPage(TowerControllerOut.Number);
    }
    /// <summary>
    /// Parses UpgradeEndTime as "dd-MM-yyyy HH:mm:ss" and subtracts UtcNow, so the stored time is
    /// read as UTC; the text shows hours, minutes and seconds of the gap.
    /// </summary>
    public IEnumerator TimeLeftUpdaterIENUM() {
        while (true) {
            try {
                DateTime dateTime1 = DateTime.ParseExact(TowerControllerOut.UpgradeEndTime, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                DateTime dateTime2 = DateTime.UtcNow;
                
                TimeSpan timeDifference = dateTime1 - dateTime2;

                TimeLeftTMP.text = $"{timeDifference.Hours:D2}:{timeDifference.Minutes:D2}:{timeDifference.Seconds:D2}";
                
                // Within 2 seconds of the end, or past it, hides the timer and re-renders the
                // page, which stops all coroutines here before a new check runs.
                if (timeDifference.TotalSeconds <= 2) {
                    TimeLeftTMP.gameObject.SetActive(false);
                    ChangeTowerPage(TowerControllerOut.Number);
                    yield break;
                }
            } catch {
                TimeLeftTMP.gameObject.SetActive(false);
                ChangeTowerPage(TowerControllerOut.Number);
                yield break;
            }

            // One tick per second of scaled time.
            yield return new WaitForSeconds(1f);
        }
    }
    /// <summary>
    /// Stops every coroutine on this component, not only the countdown.
    /// </summary>
    public void TimeLeftUpdaterIENUMStop() {
        this.StopAllCoroutines();
    }
    /// <summary>
    /// Re-renders right away so the page behind the panel is current.
    /// </summary>
    public void OpenSuccessfulResult() {
        SuccessfulResult.SetActive(true);
        ChangeTowerPage(TowerControllerOut.Number);
    }
    public void OpenFaillResult() {
        FaillResult.SetActive(true);
        ChangeTowerPage(TowerControllerOut.Number);
    }
}
