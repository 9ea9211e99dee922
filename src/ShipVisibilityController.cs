/*
 * Walks the direct children of ContentGO and shows or hides each one that carries a ShipVisibility
 * script. Visible ships are always shown, while hidden ones are shown only when the database
 * controller reports an admin.
 */
using UnityEngine;

public class ShipVisibilityController : MonoBehaviour
{
    public CanvasController CanvasController;
    public GameObject ContentGO;

    public void SetVisibility()
    {
        // Only direct children are visited. Children without the script keep their current active
        // state.
        foreach (Transform transform in ContentGO.transform)
        {
            var shipVisibilityScript = transform.GetComponent<ShipVisibility>();
            if (shipVisibilityScript != null)
            {
                if (shipVisibilityScript.Visible)
                {
                    shipVisibilityScript.gameObject.SetActive(true);
                }
                else
                {
                    if (CanvasController.DatabaseController.Admin)
                    {
                        shipVisibilityScript.gameObject.SetActive(true);
                    }
                    else
                    {
                        shipVisibilityScript.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
