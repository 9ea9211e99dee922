/*
 * Shows and edits one key binding, saved in PlayerPrefs under Name, through the TMP input field on
 * the same GameObject. Saved values are converted for display: "F12" shows as empty, "Space" as
 * "_" and "AlphaN" as the digit N. Typed values are converted back, and
 * CanvasController.KeyBindingsSetter runs after every change.
 */
using UnityEngine;
using TMPro;

public class KeyPrefSetter : MonoBehaviour
{

    public CanvasController CanvasController;

    public string Name;
    private TMP_InputField KeyINP;

    private void Awake()
    {
        KeyINP = GetComponent<TMP_InputField>();
        KeyINP.text = PlayerPrefs.GetString(Name).ToUpper();
        if (PlayerPrefs.GetString(Name) == "F12")
        {
            KeyINP.text = "";
        }
        else if(PlayerPrefs.GetString(Name) == "Space")
        {
            KeyINP.text = "_";
        }
        else if (PlayerPrefs.GetString(Name).Contains("Alpha"))
        {
            // Index 5 is the first character after the "Alpha" prefix, so "Alpha3" displays as
            // "3".
            KeyINP.text = PlayerPrefs.GetString(Name)[5].ToString();
        }
        // Registered after the initial text is set, so loading does not write back to PlayerPrefs.
        KeyINP.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// Reloads the display using case-insensitive checks, and rewrites a saved single space or
    /// empty string as "Space".
    /// </summary>
    public void ResetSetter()
    {
        KeyINP.text = PlayerPrefs.GetString(Name).ToUpper();
        if (PlayerPrefs.GetString(Name) == "F12")
        {
            KeyINP.text = "";
        }
        else if (PlayerPrefs.GetString(Name).ToLower() == "space")
        {
            KeyINP.text = "_";
        }
        else if (PlayerPrefs.GetString(Name).ToLower().Contains("alpha"))
        {
            KeyINP.text = PlayerPrefs.GetString(Name)[5].ToString();
        }
        else if (PlayerPrefs.GetString(Name) == " ")
        {
            PlayerPrefs.SetString(Name, "Space");
            KeyINP.text = "_";
        }
        else if (PlayerPrefs.GetString(Name) == "")
        {
            PlayerPrefs.SetString(Name, "Space");
            KeyINP.text = "_";
        }

    }

    private void OnValueChanged(string value)
    {
        try
        {
            // int.Parse serves as a number test: "7" saves "Alpha7", while any non-numeric text,
            // including an empty string, throws and goes to the catch.
            int.Parse(value);
            PlayerPrefs.SetString(Name, "Alpha" + value);
        }
        catch (System.Exception)
        {
            if (string.IsNullOrEmpty(value))
            {
                // An emptied field saves "F12", which displays as empty.
                PlayerPrefs.SetString(Name, "F12");
                KeyINP.text = "";
            }
            else if (value == " ")
            {
                PlayerPrefs.SetString(Name, "Space");
                KeyINP.text = "_";
            }
            else if (value == "_")
            {
                // The "_" shown for Space maps back to "Space".
                PlayerPrefs.SetString(Name, "Space");
            }
            else
            {
                PlayerPrefs.SetString(Name, value.ToUpper());
                KeyINP.text = value.ToUpper();
            }
        }
        CanvasController.KeyBindingsSetter();
    }
}
