/*
 * Plain data for a ball slot: its name, side and count, read by BallHoverEffect on hover.
 */
using UnityEngine;

public class BallInfo : MonoBehaviour
{
    public string Name;
    public string Side;
    public int Count;
}
