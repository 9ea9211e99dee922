/*
 * At start, sets the physics step to 0.05 seconds, giving 20 fixed updates per second.
 */
using UnityEngine;

public class FixedTimeSetter : MonoBehaviour
{
    void Start()
    {
        Time.fixedDeltaTime = 0.05f;
    }
}
