using Mirror;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Refreshes the ping text and its colour once per second.
/// </summary>
public class PingCounter : MonoBehaviour
{
    public TextMeshProUGUI PingTMP;

    private void Start()
    {
        StartCoroutine(Displayer());
    }

    IEnumerator Displayer()
    {
        while (true)
        {
            // When no client is active, the text keeps its last value.
            if (NetworkClient.active)
            {
                // 1. Get RTT (Round Trip Time) in Seconds
                double rtt = NetworkTime.rtt;

                // 2. Convert as needed for display
                int ms = (int)(rtt * 1000);

                // 3. Calculate Connection Quality
                ConnectionQuality quality = NetworkClient.connectionQuality;

                // 4. Determine Color
                Color statusColor;

                // While Mirror is still estimating quality, the colour comes from the raw
                // round-trip time instead.
                if (quality == ConnectionQuality.ESTIMATING)
                {
                    if (rtt > 0 && rtt <= 0.100) // < 100ms
                        statusColor = Color.green;       // Excellent (Green)
                    else if (rtt <= 0.200)  // 100-200ms
                        statusColor = Color.yellow;      // Normal (Yellow)
                    else if (rtt <= 0.400)  // 200-400ms
                        statusColor = new Color(1f, 0.647f, 0f); // Bad (Orange)
                    else if (rtt > 0.400)         // > 400ms
                        statusColor = Color.red;         // Terrible (Red)
                    else
                        statusColor = Color.gray;        // Unknown/Disconnected
                }
                else
                {
                    // Once an estimate exists, Mirror's own colour mapping is used.
                    statusColor = ConnectionQualityHeuristics.ColorCode(quality);
                }

                // 5. Perform Display logic
                PingTMP.text = string.Format("Ping: {0}ms", ms);
                PingTMP.color = statusColor;
            }

            // Helper: Wait for some seconds
            yield return new WaitForSeconds(1f);
        }
    }
}
