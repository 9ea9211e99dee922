/*
 * Spins LoadingGO around its z axis every frame while enabled, and resets its rotation when
 * disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingEffectLogin : MonoBehaviour
{
    public GameObject LoadingGO;

    private void OnEnable()
    {
        StartCoroutine(RotateLoadingGO());
    }

    IEnumerator RotateLoadingGO()
    {
        while (true)
        {
            // At -720 degrees per second this makes two full turns each second; scaling by
            // deltaTime keeps the speed independent of frame rate.
            LoadingGO.transform.Rotate(0, 0, -720 * Time.deltaTime);
            yield return null;
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        LoadingGO.transform.rotation = Quaternion.identity;

    }
}
