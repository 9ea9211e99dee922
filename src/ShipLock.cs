/*
 * Each time it is enabled, shows or hides the "Chain" lock image on a ship design entry. Admins
 * never see the lock. An elite design unlocks once the player's Ep reaches the design's Ep
 * requirement. Other designs unlock only when their name is in the comma-separated SpecialDesigns
 * list. Child lookups are cached on the first enable.
 */
using UnityEngine;
using Mirror;
using TMPro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class ShipLock : MonoBehaviour
{
    public CanvasController CanvasController;
    public DesignController DesignController;
    public DatabaseController DatabaseController;
    DesignInfo DesignInfo;
    GameObject LockImage;
    public bool IsElite;
    public bool IsSpecial;
    void OnEnable()
    {
        // Needs a child "Button" holding DesignInfo and a child "Chain".
        if (DesignInfo == null)
        {
            DesignInfo = transform.Find("Button").GetComponent<DesignInfo>();
        }
        
        if (LockImage == null)
        {
            LockImage = transform.Find("Chain").gameObject;;
        }

        if (IsElite)
        {
            if (DatabaseController.Admin)
            {
                LockImage.SetActive(false);
            }
            else if (DesignController.DesignFeaturesDict[DesignInfo.Name].Ep > DatabaseController.Ep)
            {
                LockImage.SetActive(true);                            
            }
            else
            {
                LockImage.SetActive(false);  
            }
        }
        else
        {
            // The split does not trim, so names must match the list entries exactly. In "A, B" the
            // second entry is " B", which does not equal "B".
            List<string> SD = new List<string>(DatabaseController.SpecialDesigns.Split(','));            
            if (DatabaseController.Admin)
            {
                LockImage.SetActive(false);
            }
            else if (SD.Contains(DesignInfo.Name))
            {
                LockImage.SetActive(false);
            }
            else
            {
                LockImage.SetActive(true);
            }
            SD.Clear();
            SD = null;
        }
    }
}
