/*
 * Writes each island's Tag, wrapped in brackets, into the second child's text label of the minimap
 * entry at the same index. MinimaplistGO therefore needs at least as many entries as MaplistGO.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MinimapFleetSetter : MonoBehaviour
{
    public List<GameObject> MaplistGO = new List<GameObject>();
    public List<GameObject> MinimaplistGO = new();
    public void Setter()
    {
        for(int i = 0; i < MaplistGO.Count; i++)
        {
            MinimaplistGO[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "[" + MaplistGO[i].GetComponent<IslandMap>().Tag + "]";
        }
    }
}
