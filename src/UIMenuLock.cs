/*
 * Shows and toggles the lock state of one of three menus, chosen by MenuName. Start copies the
 * matching CanvasController flag onto LockGO. ButtonClick flips the flag, updates LockGO and
 * stores 1 or 0 in PlayerPrefs under MenuName + "Locked". Any other MenuName does nothing in
 * either method.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIMenuLock : MonoBehaviour
{
    public CanvasController CanvasController;
    public string MenuName;
    public GameObject LockGO;
    private void Start()
    {
        // Runs once, so a later change to the flag from elsewhere shows only after the next
        // ButtonClick.
        if (MenuName == "CannonMenu")
        {
            if (CanvasController.CannonMenuLocked)
            {
                LockGO.SetActive(true);
            }
            else
            {
                LockGO.SetActive(false);
            }
        }
        else if (MenuName == "HarpoonMenu")
        {
            if (CanvasController.HarpoonMenuLocked)
            {
                LockGO.SetActive(true);
            }
            else
            {
                LockGO.SetActive(false);
            }
        }
        else if (MenuName == "ItemMenu")
        {
            if (CanvasController.ItemMenuLocked)
            {
                LockGO.SetActive(true);
            }
            else
            {
                LockGO.SetActive(false);
            }
        }
    }
    public void ButtonClick()
    {
        if (MenuName == "CannonMenu")
        {
            // For example, a locked cannon menu becomes unlocked, LockGO hides, and
            // "CannonMenuLocked" is set to 0.
            bool newState = !CanvasController.CannonMenuLocked;
            CanvasController.CannonMenuLocked = newState;
            if (newState)
                LockGO.SetActive(true);
            else
                LockGO.SetActive(false);
            // SetInt alone does not call PlayerPrefs.Save; Unity writes prefs on a later Save or
            // when the application quits.
            PlayerPrefs.SetInt("CannonMenuLocked", newState ? 1 : 0);
        }
        else if (MenuName == "HarpoonMenu")
        {
            // Same flip, display and store steps for the harpoon menu.
            bool newState = !CanvasController.HarpoonMenuLocked;
            CanvasController.HarpoonMenuLocked = newState;
            if (newState)
                LockGO.SetActive(true);
            else
                LockGO.SetActive(false);
            PlayerPrefs.SetInt("HarpoonMenuLocked", newState ? 1 : 0);
        }
        else if (MenuName == "ItemMenu")
        {
            // Same flip, display and store steps for the item menu.
            bool newState = !CanvasController.ItemMenuLocked;
            CanvasController.ItemMenuLocked = newState;
            if (newState)
                LockGO.SetActive(true);
            else
                LockGO.SetActive(false);
            PlayerPrefs.SetInt("ItemMenuLocked", newState ? 1 : 0);
        }
    }
}
