/*
 * Stores a lookup from map name strings to fixed world positions, plus inspector-editable offset
 * values in matching pairs of opposite sign.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapPositions : MonoBehaviour
{
    /// <summary>
    /// The numbered maps fill a four-column grid stepping 3 units in x and y, e.g. "1/3" is x 6, y
    /// 0 and "5/3" wraps to x 0, y 9; "Raid" and "PirateMap" sit at negative x, outside the grid.
    /// </summary>
    public Dictionary<string, Vector3> mapPositions= new Dictionary<string, Vector3>()
    {
        { "1/1", new Vector3(0f, 0f, 0f) },
        { "1/2", new Vector3(3f, 0f, 0f) },
        { "1/3", new Vector3(6f, 0f, 0f) },
        { "1/4", new Vector3(9f, 0f, 0f) },
        { "2/1", new Vector3(0f, 3f, 0f) },
        { "2/2", new Vector3(3f, 3f, 0f) },
        { "3/1", new Vector3(6f, 3f, 0f) },
        { "3/2", new Vector3(9f, 3f, 0f) },
        { "4/1", new Vector3(0f, 6f, 0f) },
        { "4/2", new Vector3(3f, 6f, 0f) },
        { "5/1", new Vector3(6f, 6f, 0f) },
        { "5/2", new Vector3(9f, 6f, 0f) },
        { "5/3", new Vector3(0f, 9f, 0f) },
        { "6/1", new Vector3(3f, 9f, 0f) },
        { "6/2", new Vector3(6f, 9f, 0f) },
        { "6/3", new Vector3(9f, 9f, 0f) },
        { "7/1", new Vector3(0f, 12f, 0f) },
        { "7/2", new Vector3(3f, 12f, 0f) },
        { "8/1", new Vector3(6f, 12f, 0f) },
        { "8/2", new Vector3(9f, 12f, 0f) },
        { "Raid", new Vector3(-6f, 6f, 0f) },
        { "PirateMap", new Vector3(-12f, 12f, 0f) },
    };
    
    public float Left = 0.6f;
    public float Right = -0.6f;

    public float Top = -0.5f;
    public float Bottom = 0.5f;
    
    
    /// <summary>
    /// The Jump values are slightly larger in magnitude than the plain Left, Right, Top and Bottom
    /// values, and keep the same signs.
    /// </summary>
    public float JumpLeft = 0.635f;
    public float JumpRight = -0.635f;
    public float JumpTop = -0.53f;
    public float JumpBottom = 0.53f;
}
