/*
 * Runs a first-time tutorial as a fixed chain of timed panels and click checks. Start skips it
 * once the player has passed it; otherwise coroutines fade panels in and, on timers, hand over to
 * the second panel. Update then checks two click phases in turn, using the InSeaClick and
 * InTargetClick flags. Public handlers move through the fire, ship and enter-code pages, and
 * FinishTutorial stores the passed flag only after the code WELCOME is entered.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialController : MonoBehaviour
{
    public CanvasController CanvasController;
    public GameObject LeagueOfSeaTutorialUI;
    public GameObject FirstTutorialUI;
    public GameObject SecondTutorialUI;
    public GameObject CantMoveGO;
    public bool InTutorial;
    public bool InSeaClick;
    public bool InTargetClick;
    public GameObject FireTutorial;
    public GameObject ThirdTutorialGO;
    public GameObject EnterCodeMainGO;
    public GameObject ShipMainGO;
    public GameObject ShipTutorialHoverGO;
    public GameObject EnterCodeTutorialHoverGO;
    public CanvasControllerNetwork CanvasControllerNetwork;
    public GameObject FourthPage;   
    /// <summary>
    /// Tags that count as a target in the second click phase. During the sea-click phase, a click
    /// on any of them is ignored.
    /// </summary>
    private string[] ShootableTargets = new[] { "Enemy", "Npc", "Monster", "Admiral", "Tower" };
    /// <summary>
    /// Timing from here is a 1 s fade plus a 1.5 s hold, then a 1 s fade plus a 4.5 s hold, then
    /// 0.5 s. The second panel therefore appears about 8.5 s in, and CantMoveGO hides about 4.25 s
    /// after that.
    /// </summary>
    private void Start()
    {
        if (CanvasController.DatabaseController.IsTutorialPassed)
        {
            LeagueOfSeaTutorialUI.SetActive(false);
            return;
        }
        StartCoroutine(LeagueOfSeaFade(LeagueOfSeaTutorialUI));
        InTutorial = true;
    }
    /// <summary>
    /// After fading go in, it hides LeagueOfSeaTutorialUI whatever go was, then starts the first
    /// panel's fade.
    /// </summary>
    public IEnumerator LeagueOfSeaFade(GameObject go)
    {
        var canvasGroup = go.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = go.AddComponent<CanvasGroup>();
        }
        canvasGroup.alpha = 0;
        float fadeDuration = 1f;
        float elapsedTime = 0f;
        // Alpha rises linearly over one second. At 60 fps each frame adds about 0.0167, and
        // Clamp01 caps the last frame's overshoot at 1.
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            canvasGroup.alpha = Mathf.Clamp01(elapsedTime / fadeDuration);
            yield return null;
        }
        yield return new WaitForSeconds(1.5f);
        LeagueOfSeaTutorialUI.SetActive(false);
        FirstTutorialUI.SetActive(true);
        StartCoroutine(FadeInEffect(FirstTutorialUI));
    }
    public IEnumerator FadeInEffect(GameObject go)
    {
        var canvasGroup = go.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = go.AddComponent<CanvasGroup>(); 
        }
        canvasGroup.alpha = 0;
        float fadeDuration = 1f;
        float elapsedTime = 0f;
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            canvasGroup.alpha = Mathf.Clamp01(elapsedTime / fadeDuration);
            yield return null;
        }
        // Only the first panel chains onward. The second panel's fade just ends, and its progress
        // is driven by clicks in Update.
        if(go == FirstTutorialUI)
        {
            yield return new WaitForSeconds(4.5f);
            FirstTutorialUI.SetActive(false);
            SecondTutorial();
        }
    }
    public void SecondTutorial()
    {
        // Invoke looks methods up by name, so renaming SecondTutStarter or CloseInvoke would
        // silently stop the chain.
        Invoke("SecondTutStarter", 0.5f);
    }
    private void SecondTutStarter()
    {
        SecondTutorialUI.SetActive(true);
        InSeaClick = true;
        StartCoroutine(FadeInEffect(SecondTutorialUI));
        Invoke("CloseInvoke", 4.25f);
    }
    private void CloseInvoke()
    {
        CantMoveGO.SetActive(false);
    }
    private void Update()
    {
        if (InSeaClick)
        {
            if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                Vector3 mousePosition = CanvasController.Camera.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
                mousePosition.z = 0;                
                // The camera's own collider is switched off so the raycast does not hit it, then
                // restored straight away.
                CanvasController.CameraCollider.gameObject.SetActive(false);
                RaycastHit2D raycastHit2D = Physics2D.Raycast(mousePosition, Vector3.forward);
                CanvasController.CameraCollider.gameObject.SetActive(true);
                // A click whose nearest pathfinding node is not walkable ends here and leaves the
                // phase unchanged.
                var ifRightClickPointIsInWater = AstarPath.active.GetNearest(mousePosition);
                if (!ifRightClickPointIsInWater.node.Walkable)
                    return;
                // Passes when the hit is tagged Corner or Player, or when nothing is hit. Hits on
                // any other collider fall through and are ignored.
                if (raycastHit2D.collider != null && !ShootableTargets.Contains(raycastHit2D.collider.gameObject.tag) && (raycastHit2D.collider.gameObject.CompareTag("Corner") || raycastHit2D.collider.gameObject.CompareTag("Player")))
                {
                    SecondTutorialUI.transform.GetChild(1).GetComponent<WritingEffect>().fullText = "Good job! You learning fast! Now find the target and click on it!";
                    // Switching the panel off and on makes Unity run its components' disable and
                    // enable callbacks again, including those of the WritingEffect that was just
                    // given new text.
                    SecondTutorialUI.SetActive(false);
                    SecondTutorialUI.SetActive(true);
                    InSeaClick = false;
                    InTargetClick = true;
                }
                else if(raycastHit2D.collider == null)
                {
                    SecondTutorialUI.transform.GetChild(1).GetComponent<WritingEffect>().fullText = "Good job! You learning fast! Now find the target and click on it!";
                    SecondTutorialUI.SetActive(false);
                    SecondTutorialUI.SetActive(true);
                    InSeaClick = false;
                    InTargetClick = true;
                }
            }
        }
        else if (InTargetClick)
        {
            if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                Vector3 mousePosition = CanvasController.Camera.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
                mousePosition.z = 0;
                CanvasController.CameraCollider.gameObject.SetActive(false);
                RaycastHit2D raycastHit2D = Physics2D.Raycast(mousePosition, Vector3.forward);
                CanvasController.CameraCollider.gameObject.SetActive(true);
                var ifRightClickPointIsInWater = AstarPath.active.GetNearest(mousePosition);
                if (!ifRightClickPointIsInWater.node.Walkable)
                    return;
                // Only a click on a shootable tag ends this phase. Both flags are then false, so
                // Update does nothing further.
                if (raycastHit2D.collider != null && ShootableTargets.Contains(raycastHit2D.collider.gameObject.tag))
                {
                    SecondTutorialUI.transform.GetChild(1).GetComponent<WritingEffect>().fullText = "Good job! Now you have to click to fire button!";
                    SecondTutorialUI.SetActive(false);
                    SecondTutorialUI.SetActive(true);
                    InTargetClick = false;
                    FireTutorial.SetActive(true);
                }
            }
        }
    }
    public void TutorialFire()
    {
        // Fires through CanvasController, then hides the fire prompt and the second panel and
        // opens the third page.
        CanvasController.UIFire("PrivateKeyForFunction");
        FireTutorial.SetActive(false);
        CloseSecondTutorial();
    }
    private void CloseSecondTutorial()
    {
        SecondTutorialUI.SetActive(false);
        ThirdTutorial();
    }
    private void ThirdTutorial()
    {
        ThirdTutorialGO.SetActive(true);
        ShipTutorialHoverGO.SetActive(true);
    }
    /// <summary>
    /// Hides the third page, opens the ship window and shows the enter-code hover.
    /// </summary>
    public void OpenShip()
    {
        ThirdTutorialGO.SetActive(false);
        ShipMainGO.SetActive(true);
        EnterCodeTutorialHoverGO.SetActive(true);
    }
    public void OpenEnterCode()
    {
        EnterCodeMainGO.SetActive(true);
        EnterCodeTutorialHoverGO.SetActive(false);
        FourthPage.SetActive(true);
    }
    public void FinishTutorial()
    {
        // ToUpper makes the check case-insensitive, so "welcome" passes. Any other text returns
        // and leaves the tutorial open.
        if (CanvasControllerNetwork.EnterCodeINP.text.ToUpper() != "WELCOME")
            return;
        FourthPage.SetActive(false);
        CanvasControllerNetwork.EnterCode();
        InTutorial = false;
        // The flag is set before being passed by reference to UpdateValue, so the value handed on
        // is true. Start skips the tutorial whenever this flag is true.
        CanvasController.DatabaseController.IsTutorialPassed = true;
        CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.IsTutorialPassed, "IsTutorialPassed", "PrivateUpdate");
    }
}
