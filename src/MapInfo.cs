/*
 * Holds a map's name, Tp value, not-jumpable GameObject and level as public fields.
 */
using UnityEngine;
using UnityEngine.UI;


public class MapInfo : MonoBehaviour
{
    public string MapName;
    public long Tp;
    public GameObject MapNotJumpable;
    public int Level;

}
