/*
 * Drives the combat HUD: it throttles repair requests, recolours the fire, fire-stop, seize and
 * repair buttons, and plays a cooldown fade on the fire-stop images. It writes kill-feed and
 * logbook entries and keeps health panels live through coroutines. DamageInfo1 shows the current
 * target, and DamageInfo1IENUM keeps it open while less than 6 seconds have passed since the last
 * _lastDamageInfoTime stamp. DamageInfo2 opens one panel per shooter, stored in two dictionaries
 * keyed by the shooter; DamageInfo2IENUM counts that panel down, refreshes it and removes it. The
 * rest sends a coordinate move through the A* graph, shows the death screen, changes weapons and
 * toggles mutually exclusive weapon and item menus.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using Mirror;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;
using Pathfinding;

public partial class CanvasController : MonoBehaviour
{
    /// <summary>
    /// Ignores its key and allows one request per 0.3 seconds of unscaled time, so Time.timeScale
    /// does not change the throttle; clicks at 1.0 and 1.2 send one request, and a third at 1.35
    /// sends another.
    /// </summary>
    public void UIRepair(string key)
    {
        if (Time.unscaledTime - _lastRepairRequestTime < 0.3f) return;
        _lastRepairRequestTime = Time.unscaledTime;
        // The timestamp is already set here, so a null attack system still uses up the 0.3 second
        // window without sending anything.
        var attackSystem = EnsureAttackSystem();
        if (attackSystem != null) attackSystem.RepairStart("PrivateKeyForFunction");
    }

    /// <summary>
    /// Each call starts its own coroutine; overlapping calls run at once and write the same images.
    /// </summary>
    public void FireCooldown(float time)
    {
        StartCoroutine(IFireCooldown(time));
    }

    /// <summary>
    /// Fades the fire-stop images from cooldown colour 2 to colour 1 over 0.5 s, holds for time -
    /// 0.5, then fades back over 0.25 s; with time = 2 the fades end at 0.5 s and about 2.25 s.
    /// </summary>
    IEnumerator IFireCooldown(float time)
    {
        float elapsedTime = 0; if (FireImage != null) FireImage.color = Color.white; if (FireImage2 != null) FireImage2.color = Color.white; if (FireImageAndroid != null) FireImageAndroid.color = Color.white;
        while (elapsedTime < 0.5f)
        {
            // The fire-stop images are used without null checks, so all three must be assigned; t
            // = elapsed / 0.5, so at 0.25 s the colour is halfway.
            FireStopImage.color = Color.Lerp(_fireStopCooldownColor2, _fireStopCooldownColor1, elapsedTime / 0.5f); FireStopImage2.color = Color.Lerp(_fireStopCooldownColor2, _fireStopCooldownColor1, elapsedTime / 0.5f); FireStopImageAndroid.color = Color.Lerp(_fireStopCooldownColor2, _fireStopCooldownColor1, elapsedTime / 0.5f);
            // Time.deltaTime is scaled, so the fades slow down or stop with Time.timeScale.
            elapsedTime += Time.deltaTime; yield return null;
        }
        if (FireImage != null) FireImage.color = Color.white; if (FireImage2 != null) FireImage2.color = Color.white; if (FireImageAndroid != null) FireImageAndroid.color = Color.white;
        // Snaps to the exact end colour, because the loop exits before t reaches 1.
        FireStopImage.color = _fireStopCooldownColor1; FireStopImage2.color = _fireStopCooldownColor1; FireStopImageAndroid.color = _fireStopCooldownColor1;
        yield return new WaitForSeconds(time - 0.5f);
        elapsedTime = 0;
        // Second fade, back toward colour 2 over a quarter second.
        while (elapsedTime < 0.25f)
        {
            FireStopImage.color = Color.Lerp(_fireStopCooldownColor1, _fireStopCooldownColor2, elapsedTime / 0.25f); FireStopImage2.color = Color.Lerp(_fireStopCooldownColor1, _fireStopCooldownColor2, elapsedTime / 0.25f); FireStopImageAndroid.color = Color.Lerp(_fireStopCooldownColor1, _fireStopCooldownColor2, elapsedTime / 0.25f);
            elapsedTime += Time.deltaTime; yield return null;
        }
        if (FireImage != null) FireImage.color = Color.white; if (FireImage2 != null) FireImage2.color = Color.white; if (FireImageAndroid != null) FireImageAndroid.color = Color.white;
        FireStopImage.color = _fireStopCooldownColor2; FireStopImage2.color = _fireStopCooldownColor2; FireStopImageAndroid.color = _fireStopCooldownColor2;
    }

    public void FireColor1()
    {
        // Makes the same changes as FireColor2: the second and Android fire images turn white and
        // both fire buttons are enabled; FireImage itself is left as is.
        if (FireImage2 != null) FireImage2.color = Color.white; if (FireImageAndroid != null) FireImageAndroid.color = Color.white; if (FireButton != null) FireButton.interactable = true; if (FireButton2 != null) FireButton2.interactable = true;
    }

    public void FireColor2()
    {
        if (FireImage2 != null) FireImage2.color = Color.white; if (FireImageAndroid != null) FireImageAndroid.color = Color.white; if (FireButton != null) FireButton.interactable = true; if (FireButton2 != null) FireButton2.interactable = true;
    }

    public void SeizeColor1()
    {
        // Bright colour and enabled button; SeizeColor2 is the dimmed, disabled counterpart.
        if (SeizeImage != null) SeizeImage.color = _seizeActiveColor; if (SeizeButton != null) SeizeButton.interactable = true;
    }

    public void SeizeColor2()
    {
        if (SeizeImage != null) SeizeImage.color = _seizeDimColor; if (SeizeButton != null) SeizeButton.interactable = false;
    }

    public void FireStopColor1()
    {
        if (FireStopImage != null) FireStopImage.color = Color.white; if (FireStopImage2 != null) FireStopImage2.color = Color.white; if (FireStopImageAndroid != null) FireStopImageAndroid.color = Color.white; if (FireStopButton != null) FireStopButton.interactable = true; if (FireStopButton2 != null) FireStopButton2.interactable = true;
    }

    public void FireStopColor2()
    {
        // Shows the cooldown colour but keeps both fire-stop buttons interactable.
        if (FireStopImage != null) FireStopImage.color = _fireStopCooldownColor2; if (FireStopImage2 != null) FireStopImage2.color = _fireStopCooldownColor2; if (FireStopImageAndroid != null) FireStopImageAndroid.color = _fireStopCooldownColor2; if (FireStopButton != null) FireStopButton.interactable = true; if (FireStopButton2 != null) FireStopButton2.interactable = true;
    }

    /// <summary>
    /// The tint is a nullable parameter because a Color struct cannot be a constant default; null
    /// gives white.
    /// </summary>
    public void RepairColor1(Color? overrideColor = null)
    {
        Color c = overrideColor ?? Color.white;
        if (RepairImage != null) RepairImage.color = c;
        if (RepairImage2 != null) RepairImage2.color = c;
        if (RepairImageAndroid != null) RepairImageAndroid.color = c;
        if (RepairButton != null) RepairButton.interactable = true;
        if (RepairButton2 != null) RepairButton2.interactable = true;
    }

    public void RepairColor2()
    {
        // Cooldown tint on all three repair images, but both buttons stay interactable.
        if (RepairImage != null) RepairImage.color = _repairCooldownColor2;
        if (RepairImage2 != null) RepairImage2.color = _repairCooldownColor2;
        if (RepairImageAndroid != null) RepairImageAndroid.color = _repairCooldownColor2;
        if (RepairButton != null) RepairButton.interactable = true;
        if (RepairButton2 != null) RepairButton2.interactable = true;
    }

    public void KillInfoTextWriter(string text)
    {
        // Texts already shown are skipped for as long as _killInfoTexts holds them; this method
        // only adds to it, so an identical message never appears twice.
        if (_killInfoTexts.Contains(text)) return;
        _killInfoTexts.Add(text);
        GameObject KillInfoGameObject = Instantiate<GameObject>(KillInfoPrefab, KillInfoParent.transform);
        KillInfoGameObject.GetComponent<TextMeshProUGUI>().text = text; KillInfoGameObject.SetActive(true);
        // Caps the logbook: once it holds more than 500 entries, the oldest child is destroyed
        // before each new one is added.
        if (UILogbookParent.transform.childCount > 500) Destroy(UILogbookParent.transform.GetChild(0).gameObject);
        GameObject LogbookGameObject = Instantiate<GameObject>(UILogbookDraft, UILogbookParent.transform);
        // Child 0 gets the UTC time as day.month.year hours:minutes:seconds, and child 1 is an
        // input field that holds the message.
        LogbookGameObject.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = System.DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss"); LogbookGameObject.transform.GetChild(1).GetComponent<TMP_InputField>().text = text; LogbookGameObject.SetActive(true);
    }

    public void DamageInfo1(Sprite ShipImage, string Nickname, int Hp, int FullHp, GameObject Target)
    {
        // Uses the given sprite, or else the first child SpriteRenderer sprite of Target; if
        // neither exists, the previous image stays.
        if (ShipImage != null && DamageInfo1ShipImage != null) { DamageInfo1ShipImage.sprite = ShipImage; DamageInfo1ShipImage.enabled = true; }
        else if (DamageInfo1ShipImage != null && Target != null)
        {
            var sr = Target.GetComponentInChildren<SpriteRenderer>();
            if (sr != null && sr.sprite != null) { DamageInfo1ShipImage.sprite = sr.sprite; DamageInfo1ShipImage.enabled = true; }
        }
        if (DamageInfo1Nickname != null) DamageInfo1Nickname.text = Nickname;
        // Stamping this time also extends any DamageInfo1IENUM loop that is already running.
        _lastDamageInfoTime = System.DateTime.UtcNow;    
        if (DamageInfo1Parent != null) DamageInfo1Parent.SetActive(true);
        // Target must be non-null, because the coroutine calls GetComponent on it straight away.
        StartCoroutine(DamageInfo1IENUM(Target));
    }

    IEnumerator DamageInfo1IENUM(GameObject target)
    {
        int shooterType = -1, Hp = 0, FullHp = 0;
        NpcController shooterNpc = target.GetComponent<NpcController>();
        MonsterController shooterMonster = target.GetComponent<MonsterController>();
        Player shooterPlayer = target.GetComponent<Player>();
        AdmiralController shooterAdmiral = target.GetComponent<AdmiralController>();
        TowerController shooterTower = target.GetComponent<TowerController>();
        // NPC counts only without an admiral component, so admirals that also carry NpcController
        // take branch 3; a target of no known type ends the coroutine at once.
        if (shooterNpc != null && shooterAdmiral == null) shooterType = 0;
        else if (shooterPlayer != null) shooterType = 1;
        else if (shooterMonster != null) shooterType = 2;
        else if (shooterAdmiral != null) shooterType = 3;
        else if (shooterTower != null) shooterType = 4;
        else yield break;
        // Refreshes every 0.2 s until 6 s pass with no new DamageInfo1 call.
        while ((System.DateTime.UtcNow - _lastDamageInfoTime).TotalSeconds < 6)
        {
            // Leaves as soon as the attack system aims at something else, without hiding the
            // panel.
            if (target != PAttackSystemC.Target) yield break;
            DamageInfo1Parent.SetActive(true);
            if (shooterType == 0) { Hp = shooterNpc.Hp; FullHp = shooterNpc.FullHp; }
            else if (shooterType == 1) { Hp = shooterPlayer.Hp; FullHp = shooterPlayer.FullHp; }
            else if (shooterType == 2) { Hp = shooterMonster.Hp; FullHp = shooterMonster.FullHp; }
            else if (shooterType == 3) { Hp = shooterAdmiral.Hp; FullHp = shooterAdmiral.FullHp; }
            else if (shooterType == 4) { Hp = shooterTower.Hp; FullHp = shooterTower.FullHp; }
            // The ratio drives both fill and colour: Hp 300 of FullHp 1200 gives fill 0.25 and a
            // colour a quarter of the way from red to green.
            DamageInfo1HpImage.fillAmount = (float)Hp / FullHp;
            DamageInfo1HpImage.color = Color.Lerp(Color.red, Color.green, (float)Hp / FullHp);
            DamageInfo1HpText.text = Hp.ToString() + " / " + FullHp.ToString();
            yield return new WaitForSeconds(0.2f);
        }
        // Reached only when the 6 second window runs out.
        DamageInfo1Parent.SetActive(false);
    }
    // DamageInfo1 SONU

    public void DamageInfo2(Sprite ShipImage, string Nickname, int Hp, int FullHp, GameObject Shooter, bool isTower = false)
    {
        // One panel per shooter: the first hit builds it with a timer of 5, and later hits only
        // reset that timer to 5, which the running coroutine reads.
        if (!_damageInfoObjectsTimer.ContainsKey(Shooter))
        {
            GameObject DamageInfo2GameObject = Instantiate<GameObject>(DamageInfo2Draft, DamageInfo2Parent.transform);
            DamageInfo2GameObject.GetComponent<TakeDamageInfo>().Target = Shooter;
            // The prefab layout is fixed: child 1 icon, 2 nickname, 4 health fill, 5 health text.
            DamageInfo2GameObject.transform.GetChild(1).GetComponent<Image>().sprite = ShipImage;
            DamageInfo2GameObject.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = Nickname;
            DamageInfo2GameObject.transform.GetChild(4).GetComponent<Image>().fillAmount = (float)Hp / FullHp;
            DamageInfo2GameObject.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text = Hp.ToString() + " / " + FullHp.ToString();
            DamageInfo2GameObject.SetActive(true);
            if (isTower)
            {
                // For towers the icon shrinks to 0.7 and moves 0.8 world units left; the shift
                // uses world position, not localPosition.
                DamageInfo2GameObject.transform.GetChild(1).transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                DamageInfo2GameObject.transform.GetChild(1).transform.position = new Vector3(
                    DamageInfo2GameObject.transform.GetChild(1).transform.position.x - 0.8f,
                    DamageInfo2GameObject.transform.GetChild(1).transform.position.y,
                    DamageInfo2GameObject.transform.GetChild(1).transform.position.z);
            }
            // Both dictionaries are filled together here and emptied together by the coroutine, so
            // they always hold the same keys.
            _damageInfoObjectsTimer.Add(Shooter, 5f); _damageInfoObjectsDamageInfoGO.Add(Shooter, DamageInfo2GameObject);
            StartCoroutine(DamageInfo2IENUM(_damageInfoObjectsDamageInfoGO[Shooter], Shooter));
        }
        else _damageInfoObjectsTimer[Shooter] = 5f;
    }

    /// <summary>
    /// Unlike DamageInfo1IENUM there is no monster case; an unknown type keeps Hp and FullHp at 0
    /// but still loops.
    /// </summary>
    IEnumerator DamageInfo2IENUM(GameObject damageInfo2, GameObject shooter)
    {
        int shooterType = -1, Hp = 0, FullHp = 0;
        NpcController shooterNpc = shooter.GetComponent<NpcController>();
        AdmiralController shooterAdmiral = shooter.GetComponent<AdmiralController>();
        Player shooterPlayer = shooter.GetComponent<Player>();
        TowerController shooterTower = shooter.GetComponent<TowerController>();
        if (shooterNpc != null && shooterAdmiral == null) shooterType = 0;
        else if (shooterPlayer != null) shooterType = 1;
        else if (shooterAdmiral != null) shooterType = 2;
        else if (shooterTower != null) shooterType = 3;
        // Each tick subtracts 0.5 from the timer; starting at 5 the loop runs while the timer is
        // above -2, so 14 ticks, about 7 s after the last hit.
        while (_damageInfoObjectsTimer[shooter] + 2f > 0)
        {
            // Unity's == is true for a destroyed shooter, which drops both entries and the panel
            // early.
            if (shooter == null) { _damageInfoObjectsTimer.Remove(shooter); _damageInfoObjectsDamageInfoGO.Remove(shooter); Destroy(damageInfo2); yield break; }
            if (shooterType == 0) { Hp = shooterNpc.Hp; FullHp = shooterNpc.FullHp; }
            else if (shooterType == 1) { Hp = shooterPlayer.Hp; FullHp = shooterPlayer.FullHp; }
            else if (shooterType == 2) { Hp = shooterAdmiral.Hp; FullHp = shooterAdmiral.FullHp; }
            else if (shooterType == 3) { Hp = shooterTower.Hp; FullHp = shooterTower.FullHp; }
            // Refreshed at half-second intervals from the live component values.
            damageInfo2.transform.GetChild(4).GetComponent<Image>().fillAmount = (float)Hp / FullHp;
            damageInfo2.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text = Hp.ToString() + " / " + FullHp.ToString();
            damageInfo2.transform.GetChild(4).GetComponent<Image>().color = Color.Lerp(Color.red, Color.green, (float)Hp / FullHp);
            yield return new WaitForSeconds(0.5f); _damageInfoObjectsTimer[shooter] -= 0.5f;
        }
        // Removes both entries so that the next hit from this shooter builds a new panel.
        if (_damageInfoObjectsTimer[shooter] <= 1f) { _damageInfoObjectsTimer.Remove(shooter); _damageInfoObjectsDamageInfoGO.Remove(shooter); Destroy(damageInfo2); }
    }
    // DamageInfo2 SONU

    public void CoordinatePirateMoveVoid(string key)
    {
        // Runs only when the caller passes the matching key string.
        if (key != "PrivateKeyForFunction") return;
        // Needs at least two letter characters and a whole number before anything is converted.
        if (MoveCoordinateLetter.text.Length < 2 || !int.TryParse(MoveCoordinateNumber.text, out _)) return;
        // A second letter A becomes B, with the first letter uppercased: "aa" turns into "AB".
        if (MoveCoordinateLetter.text[1].ToString().ToUpper() == "A") MoveCoordinateLetter.text = MoveCoordinateLetter.text[0].ToString().ToUpper() + "B";
        Vector3 Destination = (Vector3)this.Player.GetComponent<CoordinateSystem>().GetWorldPosition(int.Parse(MoveCoordinateNumber.text), MoveCoordinateLetter.text.ToUpper());
        // Rejects a destination whose nearest graph node cannot be walked, before the range checks
        // below. This lookup runs after the number is known to parse and the letter field holds
        // two characters, but before their ranges are validated.
        if (!AstarPath.active.GetNearest(Destination).node.Walkable) return;
        // Valid numbers are 0 to 31 inclusive.
        if (int.Parse(MoveCoordinateNumber.text) > 31 || int.Parse(MoveCoordinateNumber.text) < 0) return;
        // The first letter must be A or B.
        if (MoveCoordinateLetter.text[0].ToString().ToUpper() != "A" && MoveCoordinateLetter.text[0].ToString().ToUpper() != "B") return;
        if (MoveCoordinateLetter.text[0].ToString().ToUpper() == "B")
        {
            // Row B accepts only B to F as its second letter, while row A accepts any: "BG" is
            // rejected and "AZ" passes.
            if (MoveCoordinateLetter.text[1].ToString().ToUpper() != "F" && MoveCoordinateLetter.text[1].ToString().ToUpper() != "E"
             && MoveCoordinateLetter.text[1].ToString().ToUpper() != "D" && MoveCoordinateLetter.text[1].ToString().ToUpper() != "C"
             && MoveCoordinateLetter.text[1].ToString().ToUpper() != "B") return;
        }
        // Snaps the destination to the nearest graph node, so the mover, its networked copy and
        // the path search all use the same point.
        Int3 nodePosition = AstarPath.active.GetNearest(Destination).node.position;
        PPlayerMovementControllerC.AILerp.destination = (Vector3)nodePosition;
        // The network copy is 2D, so the z value is dropped.
        PPlayerMovementControllerC.NetworkDestination = (Vector2)(Vector3)nodePosition;
        PPlayerMovementControllerC.AILerp.SearchPath();
        // Fields are cleared only after a move is sent; any rejection leaves the typed text for
        // editing.
        MoveCoordinateNumber.text = ""; MoveCoordinateLetter.text = "";
    }

    public Vector3[] MinMaxCalculator(string map)
    {
        // Min uses the Left and Top offsets and Max uses Right and Bottom, each added to the map's
        // origin: origin (100,50,0) with Left -20 and Top 10 gives Min (80,60,0).
        Vector3 Min = MapPositions.mapPositions[map] + new Vector3(MapPositions.Left, MapPositions.Top, 0);
        Vector3 Max = MapPositions.mapPositions[map] + new Vector3(MapPositions.Right, MapPositions.Bottom, 0);
        return new[] { Min, Max };
    }

    public void IAmDied(string nickname)
    {
        List<MapGameObject> AllObjects = FindObjectsByType<MapGameObject>(FindObjectsSortMode.None).ToList();
        // Destroys spawned item objects but not the one named "Item"; Items is then cleared of
        // every entry, including that one.
        foreach (var item in Items) if (item.Value.gameObject.name != "Item") Destroy(item.Value.gameObject);
        Items.Clear();
        DeadParent.SetActive(true); DeadText.text = Localize("YouWereSunk", nickname);
        // Increments the death counter before UpdateValue, which is called with the counter by
        // reference.
        DatabaseController.TotalDead += 1; DatabaseController.UpdateValue<SecureLong>(ref DatabaseController.TotalDead, "TotalDead", "PrivateUpdate");
        // Tints the death screen water with the sprite colour of child 2 of the map object named
        // like the current map.
        foreach (MapGameObject map in AllObjects) if (DatabaseController.Map == map.name) WaterDead.GetComponent<Image>().color = map.transform.GetChild(2).GetComponent<SpriteRenderer>().color;
    }

    public void StackButton()
    {
        // Sets the stack flag on both the attack system and the movement controller.
        PAttackSystemC.AndroidStack = true; PPlayerMovementControllerC.AndroidStack = true;
    }

    public void ChangeCannon(GameObject cannon)
    {
        CurrentCannonImageAndroid.sprite = cannon.GetComponent<Image>().sprite; CurrentCannonImage.sprite = cannon.GetComponent<Image>().sprite; CurrentCannonImage2.sprite = cannon.GetComponent<Image>().sprite;
        // The GameObject name is the cannon identifier sent to the attack system, saved under
        // "Cannon" and kept in Cannon, so these names must match.
        PAttackSystemC.ChangeCannon("PrivateKeyForFunction", cannon.name); PlayerPrefs.SetString("Cannon", cannon.name);
        // A locked menu stays open after a choice.
        if (!CannonMenuLocked) { CannonMenuGO.SetActive(false); IsCannonMenuOpen = false; }
        Cannon = cannon.name;
    }

    public void ChangeHarpoon(GameObject harpoon)
    {
        CurrentHarpoonImage.sprite = harpoon.GetComponent<Image>().sprite; CurrentHarpoonImage2.sprite = harpoon.GetComponent<Image>().sprite;
        // Same flow as ChangeCannon, but only the two desktop harpoon icons change.
        PAttackSystemC.ChangeHarpoon("PrivateKeyForFunction", harpoon.name); PlayerPrefs.SetString("Harpoon", harpoon.name);
        if (!HarpoonMenuLocked) { HarpoonMenuGO.SetActive(false); IsHarpoonMenuOpen = false; }
        Harpoon = harpoon.name;
    }

    public void ChangeCannonAndroid(GameObject cannon)
    {
        CurrentCannonImageAndroid.sprite = cannon.GetComponent<Image>().sprite; CurrentCannonImage.sprite = cannon.GetComponent<Image>().sprite; CurrentCannonImage2.sprite = cannon.GetComponent<Image>().sprite;
        // The Android path updates all three cannon icons, does not write PlayerPrefs and always
        // closes its menu.
        PAttackSystemC.ChangeCannon("PrivateKeyForFunction", cannon.name); CannonMenuGOAndroid.SetActive(false); IsCannonMenuOpenAndroid = false;
        Cannon = cannon.name;
    }

    public void ChangeHarpoonAndroid(GameObject harpoon)
    {
        // Only the Android harpoon icon changes here.
        CurrentHarpoonImageAndroid.sprite = harpoon.GetComponent<Image>().sprite;
        PAttackSystemC.ChangeHarpoon("PrivateKeyForFunction", harpoon.name); HarpoonMenuGOAndroid.SetActive(false); IsHarpoonMenuOpenAndroid = false;
        Harpoon = harpoon.name;
    }

    public void OpenCannonMenu()
    {
        // Menus are disabled on PirateMap; a null DatabaseController still lets the menu open.
        if (DatabaseController != null && DatabaseController.Map == "PirateMap") return;
        // A second call toggles the menu shut; opening it closes the harpoon and item menus unless
        // they are locked.
        if (IsCannonMenuOpen) { IsCannonMenuOpen = false; CannonMenuGO.SetActive(false); }
        else
        {
            IsCannonMenuOpen = true; CannonMenuGO.SetActive(true);
            if (!HarpoonMenuLocked) { HarpoonMenuGO.SetActive(false); IsHarpoonMenuOpen = false; }
            if (!ItemMenuLocked) { ItemMenuGO.SetActive(false); IsItemMenuOpen = false; }
        }
    }

    public void OpenHarpoonMenu()
    {
        if (DatabaseController != null && DatabaseController.Map == "PirateMap") return;
        if (IsHarpoonMenuOpen) { IsHarpoonMenuOpen = false; HarpoonMenuGO.SetActive(false); }
        else
        {
            IsHarpoonMenuOpen = true; HarpoonMenuGO.SetActive(true);
            if (!CannonMenuLocked) { CannonMenuGO.SetActive(false); IsCannonMenuOpen = false; }
            if (!ItemMenuLocked) { ItemMenuGO.SetActive(false); IsItemMenuOpen = false; }
        }
    }

    public void OpenItemMenu()
    {
        if (DatabaseController != null && DatabaseController.Map == "PirateMap") return;

        // The item menu contents are rebuilt on every call, including the call that closes it.
        SetupItemMenuPirateTicket();
        SetupItemMenuTradeItem();

        if (IsItemMenuOpen) { IsItemMenuOpen = false; ItemMenuGO.SetActive(false); }
        else
        {
            IsItemMenuOpen = true; ItemMenuGO.SetActive(true);
            if (!CannonMenuLocked) { CannonMenuGO.SetActive(false); IsCannonMenuOpen = false; }
            if (!HarpoonMenuLocked) { HarpoonMenuGO.SetActive(false); IsHarpoonMenuOpen = false; }
        }
    }

    public void OpenCannonMenuAndroid()
    {
        if (DatabaseController != null && DatabaseController.Map == "PirateMap") return;
        if (IsCannonMenuOpenAndroid) { IsCannonMenuOpenAndroid = false; CannonMenuGOAndroid.SetActive(false); }
        else { IsCannonMenuOpenAndroid = true; CannonMenuGOAndroid.SetActive(true); ItemMenuGOAndroid.SetActive(false); HarpoonMenuGOAndroid.SetActive(false); IsHarpoonMenuOpenAndroid = false; IsItemMenuOpenAndroid = false; }
    }
}
