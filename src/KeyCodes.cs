/*
 * Holds inspector-assigned keys for camera lock, firing, stopping fire and repair.
 */
using UnityEngine;

public class KeyCodes : MonoBehaviour
{
    [SerializeField] public KeyCode CameraLock;
    [SerializeField] public KeyCode FireKey;
    [SerializeField] public KeyCode FireStopKey;
    [SerializeField] public KeyCode RepairKey;
}
