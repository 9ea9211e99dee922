/*
 * Keeps a list of input fields and drops entries whose objects were destroyed, on Awake and on
 * every enable, since destroyed Unity objects compare equal to null.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Inputfields : MonoBehaviour
{
    private void Awake()
    {
        inputFields.RemoveAll(x => x == null);
    }

    private void OnEnable()
    {
        inputFields.RemoveAll(x => x == null);
    }


    public List<TMP_InputField> inputFields = new();
}
