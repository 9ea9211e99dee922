/*
 * Runs a coroutine while the panel is enabled. It first copies each current bid string into the
 * bid label with the same key, then shows the minutes and seconds left until
 * TenderController.LastTenderTimer once a second. Disabling stops the coroutine, and enabling
 * starts it again, so the labels refresh each time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TenderTimerController : MonoBehaviour
{
    public TenderController TenderController;
    public TextMeshProUGUI TimerTMP;
    TimeSpan elapsedTimeTemp;
    Coroutine timeDisplayerRoutine;

    private void OnEnable()
    {
        timeDisplayerRoutine = StartCoroutine(TimeDisplayer());
    }
    private void OnDisable()
    {
        if (timeDisplayerRoutine != null)
            StopCoroutine(timeDisplayerRoutine);
    }
    IEnumerator TimeDisplayer()
    {
        foreach (var tender in TenderController.TenderCurrentBidTMPSDict)
        {
            foreach (var bid in TenderController.TenderCurrentBids)
            {
                if (tender.Key == bid.Key)
                {
                    tender.Value.text = bid.Value;
                }
            }
        }

        while (true)
        {
            // The deadline string is parsed again on every tick. Only the Minutes and Seconds
            // components are shown, so 1h05m displays as "05:00", and both go negative once the
            // deadline has passed.
            elapsedTimeTemp = DateTime.Parse(TenderController.LastTenderTimer) - DateTime.UtcNow;
            TimerTMP.text = string.Format("{0:D2}:{1:D2}", elapsedTimeTemp.Minutes, elapsedTimeTemp.Seconds);
            yield return new WaitForSeconds(1f);
        }
    }
}
