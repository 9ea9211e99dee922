/*
 * Runs the local player's per-frame combat loop: it counts down the fire, harpoon, rocket and
 * repair timers, mirrors them into cooldown text and radial overlays, turns taps or clicks into a
 * highlighted candidate target (NewTarget), and fires on a double click, the fire key or auto
 * fire. Target is the committed target and NewTarget the most recent pick; they are synced when
 * the player fires, and every frame when the auto-fire setting is on. Repair runs as a toggle:
 * RepairStart arms _isRepairing, Update ticks RepairVoid every four seconds, and LateUpdate paints
 * the repair and auto-fire buttons from that state. Every action method returns early unless it is
 * passed the expected key string.
 */
using Cinemachine;
using Mirror;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class AttackSystem : NetworkBehaviour
{
    // ---------------------------------------------------------
    // Update Fonksiyonu
    // ---------------------------------------------------------
    private void Update()
    {
        // Only the owning client reads input and drives this UI; other copies of the player object
        // do nothing here.
        if (!isLocalPlayer) return;
        // Once cheating has been flagged, the whole loop stops: timers no longer count down and no
        // input is handled.
        if (CanvasController.AntiCheat.IsCheatDetected) return;

        // --- COOLDOWN TEXT UPDATE (MANUAL CAST TO FLOAT) ---
        // SecureFloat cast edilerek aritmetik islemler float ile yapılıyor
        if ((float)_fireCooldown < 0 && (float)_harpoonCooldown < 0)
        {
            // The text is cleared and hidden only when both timers are below zero. A value of
            // exactly zero, or either timer still running, takes the else branch.
            CanvasController.FireCooldownTMP.text = "0";
            CanvasController.FireCooldownTMP2.text = "0";
            CanvasController.FireCooldownAndroidTMP.text = "0";

            CanvasController.FireCooldownTMP.enabled = false;
            CanvasController.FireCooldownTMP2.enabled = false;
            CanvasController.FireCooldownAndroidTMP.enabled = false;
        }
        else
        {
            // Explicit cast to float for arithmetic operations
            float fireRaw = (float)_fireCooldown > 0f ? ((float)_fireCooldown + 1f) : 0f;
            // Adding one and truncating gives whole seconds that round up for fractional values.
            // For example, 2.3 becomes 3.3 and then 3, and 0.2 becomes 1. A finished timer shows
            // 0.
            float harpRaw = (float)_harpoonCooldown > 0f ? ((float)_harpoonCooldown + 1f) : 0f;

            int fireVal = (int)fireRaw;
            int harpVal = (int)harpRaw;

            // All three labels get the same "fire | harpoon" text, for example "3 | 0" while only
            // the cannon is cooling down.
            CanvasController.FireCooldownTMP.text = fireVal.ToString() + " | " + harpVal.ToString();
            CanvasController.FireCooldownTMP2.text = fireVal.ToString() + " | " + harpVal.ToString();
            CanvasController.FireCooldownAndroidTMP.text = fireVal.ToString() + " | " + harpVal.ToString();

            CanvasController.FireCooldownTMP.enabled = true;
            CanvasController.FireCooldownTMP2.enabled = true;
            CanvasController.FireCooldownAndroidTMP.enabled = true;
        }

        // --- SKILLET UI (RADIAL VISUALS) ---
        if (CanvasController != null)
        {
            // This is the full length the fire overlay is scaled against: 3 seconds for the
            // "Elite" cannon and 3.5 seconds otherwise. If a cooldown is longer than this, the
            // overlay is simply clamped to full.
            float fireMax = Cannon == "Elite" ? 3f : 3.5f;

            // Fire Cooldown Overlay
            ApplyRadialCooldown(CanvasController.FireImage, (float)_fireCooldown, fireMax);
            ApplyRadialCooldown(CanvasController.FireImage2, (float)_fireCooldown, fireMax);

            // Repair Cooldown
            float repairMax = 5f; // Genelde 5sn
            // RepairStartCooldown is a plain float, unlike the other timers, so it is passed
            // without a cast.
            ApplyRadialCooldown(CanvasController.RepairImage, RepairStartCooldown, repairMax);
            ApplyRadialCooldown(CanvasController.RepairImage2, RepairStartCooldown, repairMax);
            ApplyRadialCooldown(CanvasController.RepairImageAndroid, RepairStartCooldown, repairMax);

            // Rocket Cooldown
            if (CanvasController.RocketCooldownImageGO != null)
            {
                // The rocket overlay is attached below the image on this GameObject. This call
                // only builds or updates it; the GameObject itself is shown or hidden further
                // down.
                var img = CanvasController.RocketCooldownImageGO.GetComponent<Image>();
                ApplyRadialCooldown(img, (float)_rocketCooldown, 10f);
            }
        }

        // The timers keep decreasing after they reach zero, so they go negative. The checks below
        // only test their sign.
        _fireCooldown = (SecureFloat)((float)_fireCooldown - Time.deltaTime);
        _harpoonCooldown = (SecureFloat)((float)_harpoonCooldown - Time.deltaTime);
        if ((float)_fireCooldown <= 0f)
        {
            // _canFire and _canRocket are only set back to true here. Nothing in this method
            // clears them.
            _canFire = true;
        }

        _rocketCooldown = (SecureFloat)((float)_rocketCooldown - Time.deltaTime);
        if ((float)_rocketCooldown <= 0f)
        {
            _canRocket = true;
        }

        // --- ROCKET COOLDOWN UI ---
        if ((float)_rocketCooldown > 0f)
        {
            if (CanvasController.RocketCooldownImageGO != null) CanvasController.RocketCooldownImageGO.SetActive(true);
            if (CanvasController.RocketCooldownImageAndroidGO != null) CanvasController.RocketCooldownImageAndroidGO.SetActive(true);

            // The seconds are rounded up the same way as the fire text, for example 7.4 becomes 8.
            int rocketTimeInt = (int)((float)_rocketCooldown + 1f);

            if (CanvasController.RocketCooldownTMP != null)
            {
                CanvasController.RocketCooldownTMP.enabled = false;
                CanvasController.RocketCooldownTMP.text = rocketTimeInt.ToString();
            }
            if (CanvasController.RocketCooldownAndroidTMP != null)
            {
                CanvasController.RocketCooldownAndroidTMP.enabled = false;
                CanvasController.RocketCooldownAndroidTMP.text = rocketTimeInt.ToString();
            }
        }
        else
        {
            // When the rocket is ready, both cooldown objects are hidden and the labels are
            // emptied.
            if (CanvasController.RocketCooldownImageGO != null) CanvasController.RocketCooldownImageGO.SetActive(false);
            if (CanvasController.RocketCooldownImageAndroidGO != null) CanvasController.RocketCooldownImageAndroidGO.SetActive(false);

            if (CanvasController.RocketCooldownTMP != null)
            {
                CanvasController.RocketCooldownTMP.enabled = false;
                CanvasController.RocketCooldownTMP.text = "";
            }
            if (CanvasController.RocketCooldownAndroidTMP != null)
            {
                CanvasController.RocketCooldownAndroidTMP.enabled = false;
                CanvasController.RocketCooldownAndroidTMP.text = "";
            }
        }

        // Both repair timers count down every frame, even when no repair is running.
        _repairTimer = (SecureFloat)((float)_repairTimer - Time.deltaTime);
        RepairStartCooldown -= Time.deltaTime;

        if (RepairStartCooldown > 0)
        {
            // Repair cannot run while the start cooldown is counting. Any active repair is dropped
            // here.
            _isRepairing = false;
        }
        else
        {
            // Each tick needs repair to be armed, the four-second tick timer to have run out, and
            // HP below full. RepairStart sets the tick timer to 0, so the first heal happens on
            // the next frame.
            if (_isRepairing && (float)_repairTimer <= 0 && Player.Hp < Player.FullHp)
            {
                _repairTimer = (SecureFloat)4f;
                RepairVoid("PrivateKeyForFunction");
            }
        }

        // --- HEDEF SEÇİMİ VE ATIŞ (MOBİL / PC) ---
        if (Application.isMobilePlatform)
        {
            // Only a new first touch that does not start on a UI element can select a target, so
            // UI taps pass through.
            if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began && !IsPointerOverUIObjectAndroid())
            {

                // The point is flattened to z = 0 so the ray starts on the 2D play plane.
                _screenPoint = Camera.ScreenToWorldPoint(Input.mousePosition);
                _screenPoint.z = 0;

                // The camera's own collider is switched off for the raycast so it cannot be the
                // hit, then switched back on.
                CameraCollider.SetActive(false);
                // The Vector3 direction becomes a zero Vector2 in 2D, so this only reports a
                // collider at the touch point itself.
                _hit = Physics2D.Raycast(_screenPoint, Vector3.forward);
                CameraCollider.SetActive(true);

                if (_hit.collider != null)
                {
                    // AndroidStack consumes one tap: that tap only clears the flag and selects
                    // nothing. lastClickTime is still updated below.
                    if (!AndroidStack)
                    {
                        if (ShootableTargets.Contains(_hit.collider.gameObject.tag))
                        {
                            // Tag kontrollerine göre hedef ayarlama
                            if (_hit.collider.gameObject.tag == "Tower")
                            {
                                // Each known tag reads Hp from its own controller. A dead hit is
                                // ignored, and the previous NewTarget stays highlighted.
                                if (_hit.collider.gameObject.GetComponent<TowerController>().Hp > 0)
                                {
                                    if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                                    SetTargetReticleVisual(_hit.collider.gameObject, true);
                                    NewTarget = _hit.collider.gameObject;
                                }
                            }
                            else if (_hit.collider.gameObject.tag == "Npc")
                            {
                                if (_hit.collider.gameObject.GetComponent<NpcController>().Hp > 0)
                                {
                                    if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                                    SetTargetReticleVisual(_hit.collider.gameObject, true);
                                    NewTarget = _hit.collider.gameObject;
                                }
                            }
                            else if (_hit.collider.gameObject.tag == "Enemy")
                            {
                                var targetP = _hit.collider.gameObject.GetComponent<Player>();
                                var targetDest = _hit.collider.gameObject.GetComponent<PirateDestructible>();

                                // An Enemy can be either a Player or a PirateDestructible, and
                                // either one only needs to be alive.
                                if ((targetP != null && targetP.Hp > 0) || (targetDest != null && targetDest.CurrentHp > 0))
                                {
                                    // Clear old highlight
                                    if (NewTarget != null)
                                    {
                                        // A destructible's highlight is cleared through its own
                                        // SetTargeted. Other objects only get the reticle helper
                                        // when their first child has at least two children.
                                        var oldDest = NewTarget.GetComponent<PirateDestructible>();
                                        if (oldDest != null) oldDest.SetTargeted(false);
                                        else if (NewTarget.transform.childCount > 0 && NewTarget.transform.GetChild(0).childCount > 1)
                                            SetTargetReticleVisual(NewTarget, false);
                                    }

                                    // Apply new highlight
                                    if (targetDest != null)
                                    {
                                        targetDest.SetTargeted(true);
                                    }
                                    else if (_hit.collider.gameObject.transform.childCount > 0 && _hit.collider.gameObject.transform.GetChild(0).childCount > 1)
                                    {
                                        SetTargetReticleVisual(_hit.collider.gameObject, true);
                                    }
                                    NewTarget = _hit.collider.gameObject;
                                }
                            }
                            else if (_hit.collider.gameObject.tag == "Monster")
                            {
                                if (_hit.collider.gameObject.GetComponent<MonsterController>().Hp > 0)
                                {
                                    if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                                    SetTargetReticleVisual(_hit.collider.gameObject, true);
                                    NewTarget = _hit.collider.gameObject;
                                }
                            }
                            else if (_hit.collider.gameObject.tag == "Admiral")
                            {
                                if (_hit.collider.gameObject.GetComponent<AdmiralController>().Hp > 0)
                                {
                                    if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                                    SetTargetReticleVisual(_hit.collider.gameObject, true);
                                    NewTarget = _hit.collider.gameObject;
                                }
                            }
                            else if (_hit.collider.gameObject.tag == "EventAdmiral" || _hit.collider.gameObject.tag == "EventNpc")
                            {
                                // Both event tags read their Hp from an AdmiralController.
                                if (_hit.collider.gameObject.GetComponent<AdmiralController>().Hp > 0)
                                {
                                    if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                                    SetTargetReticleVisual(_hit.collider.gameObject, true);
                                    NewTarget = _hit.collider.gameObject;
                                }
                            }
                            else
                            {
                                // Generic fallback
                                if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                                // Any other shootable tag is highlighted without an HP check.
                                SetTargetReticleVisual(_hit.collider.gameObject, true);
                                NewTarget = _hit.collider.gameObject;
                            }

                            // A second tap within the threshold of the previous one commits the
                            // new pick and fires at once. The previous tap can be any tap that
                            // reached this block, even one that hit nothing.
                            if (Time.time - lastClickTime < doubleClickTimeThreshold)
                            {
                                Target = NewTarget;
                                SetTargetComponents(NewTarget);
                                Fire("PrivateKeyForFunction");
                            }
                        }
                    }
                    else
                    {
                        // The skipped tap still counts toward double-tap timing.
                        AndroidStack = false;
                    }
                }
                // This time is recorded for every tap that passed the UI check, whether or not it
                // hit anything.
                lastClickTime = Time.time;
            }
        }
        else // PC Platformu
        {
            if (Input.GetMouseButtonDown(0))
            {
                // A click over UI, or with Left Control held, returns from Update entirely. The
                // input-field, fire-key, auto-fire, seize-colour, stop and repair handling below
                // is skipped for that frame.
                if (EventSystem.current.IsPointerOverGameObject()) return;
                if (Input.GetKey(KeyCode.LeftControl)) return;

                _screenPoint = Camera.ScreenToWorldPoint(Input.mousePosition);
                _screenPoint.z = 0;

                CameraCollider.SetActive(false);
                // Unlike the mobile path, this collects every collider at the point. A shootable
                // object under a non-shootable one can therefore still be picked.
                RaycastHit2D[] allHits = Physics2D.RaycastAll(_screenPoint, Vector2.zero);
                CameraCollider.SetActive(true);

                // Pirate gemilerini bul (tag=Enemy) veya diğer hedefler
                _hit = allHits.FirstOrDefault(hit => ShootableTargets.Contains(hit.collider.gameObject.tag));
                if (_hit.collider != null && ShootableTargets.Contains(_hit.collider.gameObject.tag))
                {
                    // Tower
                    if (_hit.collider.gameObject.tag == "Tower")
                    {
                        // Tower: it is only selected while its TowerController Hp is above zero.
                        if (_hit.collider.gameObject.GetComponent<TowerController>().Hp > 0)
                        {
                            if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                            SetTargetReticleVisual(_hit.collider.gameObject, true);
                            NewTarget = _hit.collider.gameObject;
                        }
                    }
                    // Npc
                    else if (_hit.collider.gameObject.tag == "Npc")
                    {
                        if (_hit.collider.gameObject.GetComponent<NpcController>().Hp > 0)
                        {
                            if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                            SetTargetReticleVisual(_hit.collider.gameObject, true);
                            NewTarget = _hit.collider.gameObject;
                        }
                    }
                    // Enemy (PVP veya Pirate AI)
                    else if (_hit.collider.gameObject.tag == "Enemy")
                    {
                        var targetP = _hit.collider.gameObject.GetComponent<Player>();
                        var targetDest = _hit.collider.gameObject.GetComponent<PirateDestructible>();

                        // The same liveness and highlight rules as the mobile Enemy branch apply:
                        // a live Player or a live PirateDestructible is enough.
                        if ((targetP != null && targetP.Hp > 0) || (targetDest != null && targetDest.CurrentHp > 0))
                        {
                            // Clear old highlight
                            if (NewTarget != null)
                            {
                                var oldDest = NewTarget.GetComponent<PirateDestructible>();
                                if (oldDest != null) oldDest.SetTargeted(false);
                                else if (NewTarget.transform.childCount > 0 && NewTarget.transform.GetChild(0).childCount > 1)
                                    SetTargetReticleVisual(NewTarget, false);
                            }

                            // Apply new highlight
                            if (targetDest != null)
                            {
                                targetDest.SetTargeted(true);
                            }
                            else if (_hit.collider.gameObject.transform.childCount > 0 && _hit.collider.gameObject.transform.GetChild(0).childCount > 1)
                            {
                                SetTargetReticleVisual(_hit.collider.gameObject, true);
                            }
                            NewTarget = _hit.collider.gameObject;
                        }
                    }
                    // Monster
                    else if (_hit.collider.gameObject.tag == "Monster")
                    {
                        if (_hit.collider.gameObject.GetComponent<MonsterController>().Hp > 0)
                        {
                            if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                            SetTargetReticleVisual(_hit.collider.gameObject, true);
                            NewTarget = _hit.collider.gameObject;
                        }
                    }
                    // Admiral
                    else if (_hit.collider.gameObject.tag == "Admiral")
                    {
                        if (_hit.collider.gameObject.GetComponent<AdmiralController>().Hp > 0)
                        {
                            if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                            SetTargetReticleVisual(_hit.collider.gameObject, true);
                            NewTarget = _hit.collider.gameObject;
                        }
                    }
                    // EventAdmiral
                    else if (_hit.collider.gameObject.tag == "EventAdmiral" || _hit.collider.gameObject.tag == "EventNpc")
                    {
                        if (_hit.collider.gameObject.GetComponent<AdmiralController>().Hp > 0)
                        {
                            if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                            SetTargetReticleVisual(_hit.collider.gameObject, true);
                            NewTarget = _hit.collider.gameObject;
                        }
                    }
                    else
                    {
                        // Generic fallback
                        if (NewTarget != null) SetTargetReticleVisual(NewTarget, false);
                        SetTargetReticleVisual(_hit.collider.gameObject, true);
                        NewTarget = _hit.collider.gameObject;
                    }

                    // Çift tık kontrolü ile atış
                    if (Time.time - lastClickTime < doubleClickTimeThreshold)
                    {
                        Target = NewTarget;
                        SetTargetComponents(NewTarget);
                        Fire("PrivateKeyForFunction");
                    }
                }
                // Every click that reaches this point starts a new double-click window.
                lastClickTime = Time.time;
            }
        }

        // --- INPUT FIELD KONTROLÜ ---
        bool isInputFieldFocused = false;
        // If any listed input field has focus, the keyboard shortcuts below are ignored so that
        // typing does not fire or repair. A missing list counts as unfocused.
        if (Inputfields != null && Inputfields.inputFields != null)
        {
            foreach (var field in Inputfields.inputFields)
            {
                if (field != null && field.isFocused)
                {
                    isInputFieldFocused = true;
                    break;
                }
            }
        }

        // --- SAVAŞ / HASAR VARSAYILANLARI ---
        if (Player.Hp > 0)
        {
            // MANUAL ATIŞ (Tuş ile Tek Atış)
            if (Input.GetKeyDown(CanvasController.KeyFire) && !isInputFieldFocused)
            {
                // The fire key always commits the current pick, whether or not it is in range.
                Target = NewTarget;
                SetTargetComponents(NewTarget);
                Fire("PrivateKeyForFunction");
            }

            // AUTO FIRE (AHEAD)
            if (_canFire)
            {
                // A pirate zone is detected in any of three ways: the player's map, the map
                // controller's map, or an active pirate mode on the avatar. Any one of them
                // switches to the pirate range.
                bool isPirateZone = (Player != null && Player.Map == "PirateMap") ||
                                    (MapController != null && MapController.Map == "PirateMap") ||
                                    (GetComponent<PirateAvatarController>() != null && GetComponent<PirateAvatarController>().IsInPirateMode);

                bool isCurrentlyInRange = false;

                // Mevcut hedef menzil içinde mi bak
                if (Target != null)
                {
                    // The range depends on the case: 0.028 in a pirate zone, 0.035 for TargetType
                    // 2, and otherwise the computed shootable distance.
                    float maxRange = isPirateZone ? 0.028f : (TargetType == 2 ? 0.035f : CalculateShootableDistance("priv"));

                    if (Vector2.Distance(transform.position, Target.transform.position) <= maxRange)
                    {
                        isCurrentlyInRange = true;
                        // While shooting, Fire is called on every frame where _canFire is true and
                        // the target is in range.
                        if (_shooting) Fire("PrivateKeyForFunction");
                    }
                    else if (!CanvasController.SettingsAutoFire_bool)
                    {
                        // An out-of-range target stops shooting only when the auto-fire setting is
                        // off. With it on, shooting stays armed.
                        _shooting = false;
                    }
                }

                // SONRAKİ HEDEFE GEÇME
                if (_shooting && isCurrentlyInRange)
                {
                    bool isAheadAvailable = false;
                    if (NewTarget != null && NewTarget != Target)
                    {
                        // The candidate's range check has no TargetType 2 case; it uses only the
                        // pirate range or the computed distance.
                        float maxRange = isPirateZone ? 0.028f : CalculateShootableDistance("priv");
                        if (Vector2.Distance(transform.position, NewTarget.transform.position) <= maxRange)
                        {
                            isAheadAvailable = true;
                        }
                    }

                    // The button colours cover three states. Shooting in range gives
                    // FireStopColor1 plus FireColor1 if another candidate is in range, or
                    // FireColor2 if not. In range but not shooting gives FireColor1 and
                    // FireStopColor2. Anything else gives colour 2 for both.
                    if (isAheadAvailable)
                    {
                        CanvasController.FireColor1();
                        CanvasController.FireStopColor1();
                    }
                    else
                    {
                        CanvasController.FireColor2();
                        CanvasController.FireStopColor1();
                    }
                }
                else if (isCurrentlyInRange)
                {
                    CanvasController.FireColor1();
                    CanvasController.FireStopColor2();
                }
                else
                {
                    CanvasController.FireColor2();
                    CanvasController.FireStopColor2();
                }

                if (CanvasController.SettingsAutoFire_bool)
                {
                    // With auto fire on, the committed target follows each new pick right away.
                    if (Target != NewTarget) { Target = NewTarget; SetTargetComponents(NewTarget); }
                }
                else
                {
                    // With auto fire off, the committed target is kept. Its components are
                    // refreshed every frame, falling back to the pick only when nothing is
                    // committed.
                    if (Target != null) SetTargetComponents(Target);
                    else if (NewTarget != null) SetTargetComponents(NewTarget);
                }

                // Seize is only read on frames where firing is ready and the player is alive.
                if (Input.GetKeyDown(CanvasController.KeySeize) && !isInputFieldFocused)
                {
                    SeizeVoid("PrivateKeyForFunction");
                }
            }
        }

        // --- SEIZE COLOR ---
        if (CanvasController != null)
        {
            // Seize is shown as available only for a TargetType 0 player target that is alive,
            // within 0.045, and at or below a third of its full HP, while the player is also
            // alive.
            if (Target != null && TargetType == 0 && TargetPlayer != null && TargetPlayer.Hp > 0 && Player.Hp > 0 && Vector2.Distance(transform.position, Target.transform.position) <= 0.045f && TargetPlayer.Hp <= TargetPlayer.FullHp / 3)
            {
                CanvasController.SeizeColor1();
            }
            else
            {
                CanvasController.SeizeColor2();
            }
        }

        // This repeats the auto-fire sync for frames where the block above did not run, for
        // example while _canFire is false or the player is dead.
        if (Target != NewTarget)
        {
            if (CanvasController.SettingsAutoFire_bool)
            {
                Target = NewTarget;
                SetTargetComponents(Target);
            }
        }

        // Stop and repair keys are handled even when HP is zero.
        if (Input.GetKeyDown(CanvasController.KeyStopFire) && !isInputFieldFocused)
        {
            FireStop("PrivateKeyForFunction");
        }

        if (Input.GetKeyDown(CanvasController.KeyRepair) && !isInputFieldFocused)
        {
            RepairStart("PrivateKeyForFunction");
        }
    }

    // ---------------------------------------------------------
    // LateUpdate Fonksiyonu
    // ---------------------------------------------------------
    private void LateUpdate()
    {
        // LateUpdate paints the repair and auto-fire buttons after Update has changed the state on
        // this frame.
        if (!isLocalPlayer) return;

        // Full HP always ends an active repair and hides the repair effect.
        if (Player.Hp >= Player.FullHp)
        {
            _isRepairing = false;
            CanvasController.RepairColor2();
            RepairGO.SetActive(false);
        }
        else if (_isRepairing)
        {
            CanvasController.RepairColor2();
            RepairGO.SetActive(true);
        }
        else
        {
            RepairGO.SetActive(false);
            // RepairColor1 appears only when no repair is active, HP is below full and the start
            // cooldown has run out, that is, exactly when RepairStart would begin a repair.
            if (RepairStartCooldown <= 0)
            {
                CanvasController.RepairColor1();
                RepairGO.SetActive(false);
            }
            else
            {
                CanvasController.RepairColor2();
                RepairGO.SetActive(false);
            }
        }

        // The on and off objects of both auto-fire button pairs are set opposite each other,
        // following _shooting.
        if (_shooting)
        {
            CanvasController.AutoFireOffUI.SetActive(false);
            CanvasController.AutoFireOnUI.SetActive(true);
            CanvasController.AutoFireOffUI2.SetActive(false);
            CanvasController.AutoFireOnUI2.SetActive(true);
        }
        else
        {
            CanvasController.AutoFireOffUI.SetActive(true);
            CanvasController.AutoFireOnUI.SetActive(false);
            CanvasController.AutoFireOffUI2.SetActive(true);
            CanvasController.AutoFireOnUI2.SetActive(false);
        }
    }

    /// <summary>
    /// Lazily builds one 4x4 white sprite, centred and at 100 pixels per unit, and caches it in a
    /// static field shared by every instance. ApplyRadialCooldown uses it for overlays that have no
    /// sprite.
    /// </summary>
    static Sprite GetWhiteSprite()
    {
        if (_whiteSpriteAttack == null)
        {
            var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    tex.SetPixel(j, i, Color.white);

            // Apply uploads the SetPixel changes to the texture. Without it the sprite would not
            // show them.
            tex.Apply();
            _whiteSpriteAttack = Sprite.Create(
                tex,
                new Rect(0, 0, 4, 4),
                new Vector2(0.5f, 0.5f),
                100f
            );
        }

        return _whiteSpriteAttack;
    }

    /// <summary>
    /// Draws a dark radial cooldown over a button image. It reuses or creates a child Image named
    /// "CooldownImage" and fills it by the ratio of remaining time to maxCooldown. The overlay is
    /// hidden once the cooldown drops to 0.05 or below.
    /// </summary>
    private void ApplyRadialCooldown(Image targetBtnImg, float currentCooldown, float maxCooldown)
    {
        if (targetBtnImg == null) return;

        Image targetImg = null;

        // Eğer referans verilen GameObject zaten "CooldownImage" adındaysa onu direk kullan
        if (targetBtnImg.gameObject.name == "CooldownImage")
        {
            // An image that is itself named "CooldownImage" becomes the overlay, so no extra child
            // is made.
            targetImg = targetBtnImg;
        }
        else
        {
            // Değilse, altında bulmayı dene
            var childTransform = targetBtnImg.transform.Find("CooldownImage");
            if (childTransform == null)
            {
                // On the first call for a button, the overlay child is created. Later calls find
                // it by name, so each button gets only one.
                var go = new GameObject(
                    "CooldownImage",
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(Image)
                );
                go.transform.SetParent(targetBtnImg.transform, false);

                var rt = go.GetComponent<RectTransform>();
                // Zero offsets with anchors from 0 to 1 stretch the overlay over the whole button
                // rectangle.
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;

                childTransform = go.transform;
            }
            targetImg = childTransform.GetComponent<Image>();
        }

        if (targetImg != null)
        {
            // The 0.05 margin hides the overlay a little before zero, which also covers the
            // negative values the timers reach.
            if (currentCooldown > 0.05f)
            {
                targetImg.gameObject.SetActive(true);

                if (targetImg.sprite == null)
                {
                    // A Filled image needs a sprite to draw anything, so the shared white sprite
                    // is used. Its colour is then tinted below.
                    targetImg.sprite = GetWhiteSprite();
                }

                targetImg.color = new Color(0f, 0f, 0f, 0.65f);
                targetImg.type = Image.Type.Filled;
                targetImg.fillMethod = Image.FillMethod.Radial360;
                targetImg.fillOrigin = (int)Image.Origin360.Top;
                // The fill starts at the top, runs through 360 degrees and is counter-clockwise.
                targetImg.fillClockwise = false;

                // The divisor is at least 0.1. For example, a fire cooldown of 1.75 against 3.5
                // fills half, and values above the maximum are clamped to a full circle.
                targetImg.fillAmount = Mathf.Clamp01(currentCooldown / Mathf.Max(0.1f, maxCooldown));
                // Raycasts are turned off so the overlay never blocks clicks on the button beneath
                // it.
                targetImg.raycastTarget = false;
            }
            else
            {
                targetImg.gameObject.SetActive(false);
            }
        }
    }

    // ---------------------------------------------------------
    // METODLAR
    // ---------------------------------------------------------

    public void RepairStart(string key)
    {
        // Any other key leaves the method without doing anything.
        if (key != "PrivateKeyForFunction")
        {
            return;
        }
        // Check if HP is already full
        if (Player.Hp >= Player.FullHp)
        {
            // Messages go to the pirate UI notification when that UI is open, and to the kill-info
            // text otherwise.
            if (PirateSceneUIManager.Instance != null && PirateSceneUIManager.Instance.IsPirateUIOpen)
                PirateSceneUIManager.Instance.ShowNotification("Canın Zaten Dolu!", 2f);
            else if (CanvasController != null)
                CanvasController.KillInfoTextWriter("<color=green>HP Zaten Dolu!</color>");
            return;
        }

        if (RepairStartCooldown < 0)
        {
            // Any negative remaining time is reset to -1. Only its sign matters to the checks
            // below and in Update.
            RepairStartCooldown = -1;
        }

        // The key toggles repair: pressing it while repairing cancels the repair with no cooldown.
        if (_isRepairing)
        {
            _isRepairing = false;
            if (PirateSceneUIManager.Instance != null && PirateSceneUIManager.Instance.IsPirateUIOpen)
                PirateSceneUIManager.Instance.ShowNotification("Tamir İptal Edildi", 2f);
        }
        else
        {
            // While the start cooldown runs, the key only reports the seconds rounded up (2.3
            // becomes 3s) and does not arm repair.
            if (RepairStartCooldown > 0)
            {
                // Cooldown Message
                if (PirateSceneUIManager.Instance != null && PirateSceneUIManager.Instance.IsPirateUIOpen)
                    PirateSceneUIManager.Instance.ShowNotification($"Tamir Beklemede: {Mathf.CeilToInt(RepairStartCooldown)}s", 2f);
            }
            else
            {

                if (!Player.Vip)
                {
                    // Players without VIP are sent to MoveToClosestPosition before the repair is
                    // armed. VIP players skip this.
                    PlayerMovementController.MoveToClosestPosition();
                }
                _isRepairing = true;
                // A zero tick timer makes Update apply the first heal on the next frame instead of
                // four seconds later.
                _repairTimer = (SecureFloat)0f;
                if (PirateSceneUIManager.Instance != null && PirateSceneUIManager.Instance.IsPirateUIOpen)
                    PirateSceneUIManager.Instance.ShowNotification("Tamir Başladı...", 2f);
            }
        }
    }

    /// <summary>
    /// Applies one heal tick. It raises HP by the normal or VIP amount, capped at full, and then
    /// sends the new value to the low-HP sound, the server call and the stored database value.
    /// </summary>
    void RepairVoid(string key)
    {
        if (key != "PrivateKeyForFunction")
        {
            return;
        }
        if (Player.Hp < Player.FullHp)
        {

            int repairAmount = NormalRepairAmount;
            if (Player.Vip)
            {
                repairAmount = VipRepairAmount;
            }

            Player.RepairAudioSource.Play();

            // Overflow is clamped. For example, Hp 95 plus 10 with FullHp 100 becomes 100, while
            // Hp 50 becomes 60.
            if (Player.Hp + repairAmount >= Player.FullHp)
            {
                Player.NetworkHp = Player.FullHp;
                // The hook is passed the value read back from Player.Hp after NetworkHp has been
                // set.
                Player.HpHookLocal(Player.Hp);
            }
            else
            {
                Player.NetworkHp = Player.Hp + repairAmount;
                Player.HpHookLocal(Player.Hp);
            }


            // The low-HP sound keeps playing only while HP is still under a third of full after
            // the heal.
            if (Player.Hp < Player.FullHp / 3)
            {
                Player.LowHpAudioSource.Play();
            }
            else
            {
                Player.LowHpAudioSource.Stop();
            }

            // The new HP is sent through RepairServer and then written to the DatabaseController's
            // Hp field via UpdateValue.
            RepairServer(Player.gameObject, Player.Hp);

            CanvasController.DatabaseController.Hp = (SecureInt)Player.Hp;
            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Hp, "Hp", "PrivateUpdate");
        }
    }
}
