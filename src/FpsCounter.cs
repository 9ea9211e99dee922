/*
 * Shows frames per second, averaged over windows of at least one unscaled second, and disables
 * itself in batch mode.
 */
using UnityEngine;
using TMPro;

public class FpsCounter : MonoBehaviour
{
    public TextMeshProUGUI FpsTMP;
    private int frameCount = 0;
    private float elapsedTime = 0f;
    private float fps;

    void Start() {
        if (Application.isBatchMode) {
            this.enabled = false;
        }
    }
    void Update()
    {
        frameCount++;
        elapsedTime += Time.unscaledDeltaTime;

        if (elapsedTime >= 1.0f)
        {
            // E.g. 61 frames in 1.02 s gives 59.8, shown as "FPS: 60".
            fps = frameCount / elapsedTime;
            frameCount = 0;
            elapsedTime = 0.0f;
            FpsTMP.text = "FPS: " + Mathf.Round(fps).ToString();
        }
    }
}
