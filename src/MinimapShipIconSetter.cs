/*
 * Shows one minimap ship icon per map key and hides the icon shown before it. Awake turns the
 * inspector list into a dictionary. For the "Raid" and "PirateMap" keys, the icon for the previous
 * map is shown instead, with "1/1" as the fallback, and the exit-raid object is activated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ShipIconEntry
{
    public string key;
    public GameObject value;
}

public class MinimapShipIconSetter : MonoBehaviour
{
    [SerializeField] public List<ShipIconEntry> shipIconList = new List<ShipIconEntry>();
    private Dictionary<string, GameObject> shipIcons = new Dictionary<string, GameObject>();
    private GameObject LastShipIcon;
    public CanvasController CanvasController;

    private void Awake()
    {
        foreach (var entry in shipIconList)
        {
            // Entries that are null or have an empty key are skipped. For a duplicate key, the
            // first entry wins.
            if (entry != null && !string.IsNullOrEmpty(entry.key) && !shipIcons.ContainsKey(entry.key))
                shipIcons.Add(entry.key, entry.value);
        }
    }
    public void SetShipIcon(string key)
    {
        // The old icon is hidden before the lookup, so an unknown key leaves no icon shown.
        if(LastShipIcon != null)
            LastShipIcon.SetActive(false);

        if (key == "Raid" || key == "PirateMap")
        {
            if (CanvasController != null && CanvasController.DatabaseController != null)
                key = CanvasController.DatabaseController.PreviousMap;

            // When PreviousMap is empty or has no icon, "1/1" is used; if "1/1" is missing too, no
            // icon is shown.
            if (string.IsNullOrEmpty(key) || !shipIcons.ContainsKey(key))
                key = "1/1";

            if (shipIcons.ContainsKey(key))
            {
                LastShipIcon = shipIcons[key];
                LastShipIcon.SetActive(true);
            }

            // The exit-raid object is activated even when no icon could be found.
            if (CanvasController != null && CanvasController.ExitRaidGO != null)
                CanvasController.ExitRaidGO.SetActive(true);
        }
        else
        {
            if (shipIcons.ContainsKey(key))
            {
                LastShipIcon = shipIcons[key];
                LastShipIcon.SetActive(true);
            }
        }
    }
}
