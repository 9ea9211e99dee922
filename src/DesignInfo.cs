/*
 * Holds the key that DesignHoverEffect uses to look up a design's features.
 */
using UnityEngine;

public class DesignInfo : MonoBehaviour
{
    public string Name;
}
