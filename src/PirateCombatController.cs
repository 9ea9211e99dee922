/*
 * Runs the local player's pirate-mode combat: it reads the 1–9 hotkeys unless a text field has
 * focus, follows the selected target, draws a spinning reticle under player targets, and walks
 * toward a target until the chosen skill is in range. TriggerAttackByIndex is the single entry
 * point for every attack. It checks the map, the player's HP and the slot cooldown, then either
 * applies a self-buff (slot 5 shield, slot 7 battle cry), strikes a target in range, or starts an
 * approach. Update and TriggerAttackByIndex share the cooldown times, the buff end times and the
 * pending slot. Update fires the pending slot once the distance drops within range.
 */
using TMPro;
using UnityEngine;

public class PirateCombatController : MonoBehaviour
{
    private Player _player;
    private AttackSystem _attackSystem;
    private PirateAvatarController _avatarController;

    // Cooldown trackers for 10 skill slots (Slot 0 through 9)
    private readonly float[] _lastUsedTimes = new float[] { -99f, -99f, -99f, -99f, -99f, -99f, -99f, -99f, -99f, -99f };
    /// <summary>
    /// Throttles warning notifications. The no-target warning (1.2 s) and the approach message (1.8
    /// s) share this one timestamp.
    /// </summary>
    private float _lastWarningTime = 0f;

    // Dynamic status buffs
    private float _shieldEndTime = 0f;
    private float _battleCryEndTime = 0f;
    /// <summary>
    /// Both buffs compare the current time to an end time set in TriggerAttackByIndex. The end
    /// times start at 0, so neither buff is active until a skill sets it.
    /// </summary>
    public bool IsShieldActive => Time.time < _shieldEndTime;
    public bool IsBattleCryActive => Time.time < _battleCryEndTime;

    /// <summary>
    /// Holds the target from the previous frame so Update can tell when the selection has changed.
    /// </summary>
    private GameObject _lastTrackedTarget;
    /// <summary>
    /// Created lazily by EnsureDynamicPlayerReticle as a separate scene object, which is why
    /// OnDestroy removes it explicitly.
    /// </summary>
    private GameObject _dynamicPlayerReticle;
    
    /// <summary>Hedefe otomatik yürüyüş sürerken true.</summary>
    public bool IsAutoApproachingTarget = false;
    
    /// <summary>Yaklaşım bittikten sonra otomatik yürümeyle başlatılacak bekleyen yetenek yuvası (0 = düz kılıç).</summary>
    private int _pendingSkillSlot = 0;

    private void Awake()
    {
        // Caches sibling components. Update looks up AttackSystem again if it was missing here.
        _player = GetComponent<Player>();
        _attackSystem = GetComponent<AttackSystem>();
        _avatarController = GetComponent<PirateAvatarController>();
    }

    /// <summary>Yarım kalan otomatik yaklaşım dışarıdan da iptal edilebilir.</summary>
    public void CancelAutoApproach()
    {
        IsAutoApproachingTarget = false;
        // Clearing the pending slot means any later resumed approach falls back to the sword, slot
        // 0.
        _pendingSkillSlot = 0;
    }

    private void Update()
    {
        // Only the locally owned player instance processes input and targeting. Remote copies stop
        // here.
        if (_player == null || _player.netIdentity == null || !_player.isLocalPlayer)
        {
            return;
        }

        // If not in Pirate Map, hide target reticle and exit
        if (!IsInPirateMap())
        {
            if (_dynamicPlayerReticle != null && _dynamicPlayerReticle.activeSelf)
            {
                _dynamicPlayerReticle.SetActive(false);
            }
            return;
        }

        // Ensure AttackSystem is connected
        if (_attackSystem == null)
        {
            _attackSystem = GetComponent<AttackSystem>();
        }
        if (_attackSystem == null) return;

        // Hotkeys are suppressed while any canvas input field is focused, so typing digits does
        // not fire skills.
        bool isInputFocused = false;
        if (_attackSystem.CanvasController != null && _attackSystem.CanvasController.Inputfields != null)
        {
            var inputFields = _attackSystem.CanvasController.Inputfields.inputFields;
            if (inputFields != null)
            {
                foreach (TMP_InputField input in inputFields)
                {
                    if (input != null && input.isFocused)
                    {
                        isInputFocused = true;
                        break;
                    }
                }
            }
        }

        if (!isInputFocused)
        {
            // The else-if chain fires at most one skill per frame, and the lowest pressed key
            // wins. Slot 0 has no key here; it is reached through ExecuteSwordAttack or the
            // approach loop.
            if (Input.GetKeyDown(KeyCode.Alpha1)) TriggerAttackByIndex(1);
            else if (Input.GetKeyDown(KeyCode.Alpha2)) TriggerAttackByIndex(2);
            else if (Input.GetKeyDown(KeyCode.Alpha3)) TriggerAttackByIndex(3);
            else if (Input.GetKeyDown(KeyCode.Alpha4)) TriggerAttackByIndex(4);
            else if (Input.GetKeyDown(KeyCode.Alpha5)) TriggerAttackByIndex(5);
            else if (Input.GetKeyDown(KeyCode.Alpha6)) TriggerAttackByIndex(6);
            else if (Input.GetKeyDown(KeyCode.Alpha7)) TriggerAttackByIndex(7);
            else if (Input.GetKeyDown(KeyCode.Alpha8)) TriggerAttackByIndex(8);
            else if (Input.GetKeyDown(KeyCode.Alpha9)) TriggerAttackByIndex(9);
        }

        // A pending NewTarget takes priority over the committed Target.
        GameObject currentTarget = _attackSystem.NewTarget != null ? _attackSystem.NewTarget : _attackSystem.Target;

        // Hedef değişimini yakala: yeni hedefe geçişte otomatik yaklaşımı sıfırla.
        if (currentTarget != _lastTrackedTarget)
        {
            // On a switch, a non-null target is copied into Target, because TriggerAttackByIndex
            // reads Target first. Any switch stops the approach, but the pending slot is kept.
            _lastTrackedTarget = currentTarget;
            if (currentTarget != null)
            {
                _attackSystem.Target = currentTarget;
                IsAutoApproachingTarget = false;
            }
            else
            {
                IsAutoApproachingTarget = false;
            }
        }


        // A target counts as valid when it is a living destructible with HP above 0, or a player
        // with HP above 0 who is on PirateMap. Anything else stops the approach and hides the
        // reticle.
        bool isValidTarget = false;
        if (currentTarget != null)
        {
            var dest = currentTarget.GetComponent<PirateDestructible>();
            var plr = currentTarget.GetComponent<Player>();
            if (dest != null && dest.CurrentHp > 0 && !dest.IsDead)
            {
                isValidTarget = true;
            }
            else if (plr != null && plr.Hp > 0 && plr.Map == "PirateMap")
            {
                isValidTarget = true;
            }
        }
        

        if (!isValidTarget)
        {
            IsAutoApproachingTarget = false;
            if (_dynamicPlayerReticle != null && _dynamicPlayerReticle.activeSelf)
            {
                _dynamicPlayerReticle.SetActive(false);
            }
            return;
        }
        // The reticle is shown only for player targets; for a destructible target it stays hidden.
        if (currentTarget.GetComponent<Player>() != null)
        {
            EnsureDynamicPlayerReticle();
            if (_dynamicPlayerReticle != null)
            {
                if (!_dynamicPlayerReticle.activeSelf)
                {
                    _dynamicPlayerReticle.SetActive(true);
                }
                // The reticle sits just below the target's position and spins at 95 degrees per
                // second in the negative Z direction.
                _dynamicPlayerReticle.transform.position = currentTarget.transform.position + new Vector3(0f, -0.0035f, 0f);
                _dynamicPlayerReticle.transform.Rotate(0f, 0f, -95f * Time.deltaTime); // rotate reticle 
            }
        }
        else
        {
            if (_dynamicPlayerReticle != null && _dynamicPlayerReticle.activeSelf)
            {
                _dynamicPlayerReticle.SetActive(false);
            }
        }

        // This is the per-frame approach loop, started by TriggerAttackByIndex when the target was
        // out of range or when the sword was used.
        if (IsAutoApproachingTarget && _player.Hp > 0)
        {
            int activeSlot = _pendingSkillSlot;
            // If the pending skill is still cooling down, the loop uses the sword's range and
            // attack instead. For example, pending slot 9 (range 0.14) with 3 s left uses slot 0's
            // range of 0.028 and keeps walking closer.
            if (activeSlot > 0 && GetRemainingCooldown(activeSlot) > 0f)
            {
                activeSlot = 0;
            }

            float attackRange = GetAttackRange(activeSlot);
            float dist = Vector2.Distance(transform.position, currentTarget.transform.position);

            if (_avatarController != null)
            {
                _avatarController.FaceTowards(currentTarget.transform.position);
            }

            if (dist > attackRange)
            {
                if (_player.PlayerMovementController != null && _player.PlayerMovementController.AILerp != null)
                {
                    // The stop point lies 0.018 from the target on the player's side, which is
                    // inside the 0.028 sword range. If the player stands on the target, the
                    // direction defaults to right so normalizing does not return zero.
                    Vector3 approachDir = transform.position - currentTarget.transform.position;
                    if (approachDir.sqrMagnitude < 0.00001f) approachDir = Vector3.right;
                    Vector3 stopPos = currentTarget.transform.position + (approachDir.normalized * 0.018f);

                    // The path is requested again only when the stop point has moved more than
                    // 0.006 from the current destination, so SearchPath is not called every frame.
                    if (Vector2.Distance(_player.PlayerMovementController.Destination, stopPos) > 0.006f)
                    {
                        _player.PlayerMovementController.AILerp.destination = stopPos;
                        _player.PlayerMovementController.NetworkDestination = stopPos;
                        _player.PlayerMovementController.AILerp.SearchPath();
                    }
                }
            }
            else
            {
                float cd = GetRemainingCooldown(activeSlot);
                if (cd <= 0f)
                {
                    // The pending slot is cleared before the attack so it fires only once. Later
                    // frames use the sword, which repeats each time its 0.8 s cooldown ends while
                    // IsAutoApproachingTarget stays true.
                    int slotToTrigger = activeSlot;
                    _pendingSkillSlot = 0;
                    TriggerAttackByIndex(slotToTrigger);
                }
            }
        }
    }
    
    private void EnsureDynamicPlayerReticle()
    {
        // The reticle is created only once and reused for later targets.
        if (_dynamicPlayerReticle != null) return;
        _dynamicPlayerReticle = new GameObject("PiratePlayerTargetReticle");
        var sr = _dynamicPlayerReticle.AddComponent<SpriteRenderer>();
        {
            // If the first sprite fails to load, the circle sprite is used instead.
            Sprite distinctSprite = PirateMapArena.LoadSpriteSafe("Pictures/Reticles/2", "2");
            if (distinctSprite == null)
            {
                distinctSprite = PirateMapArena.LoadSpriteSafe("Pictures/Circle", "Circle");
            }
            sr.sprite = distinctSprite;
        }
        sr.color = new Color(0.978f, 1f, 0f, 1f);
        sr.sortingOrder = 105;
        
        // Target reticle'ı biraz daha küçük ölçeklendir (0.024f)
        float scaleTuneDyn = (sr.sprite != null && sr.sprite.bounds.size.x > 0) ? (0.024f / sr.sprite.bounds.size.x) : 0.018f;
        _dynamicPlayerReticle.transform.localScale = new Vector3(scaleTuneDyn, scaleTuneDyn * 0.85f, 1f);
    }
    
    private void OnDestroy()
    {
        if (_dynamicPlayerReticle != null)
        {
            // The reticle is not parented to this object, so it has to be destroyed here or it
            // would stay in the scene.
            Destroy(_dynamicPlayerReticle);
        }
    }

    /// <summary>
    /// Base damage is total balls × a weighted average range. Gunpowder adds 10%, then island
    /// ownership adds 5% or 10%, with a floor of 100. Example: 10 balls all of the first cannon
    /// type give (10×90)/10 = 90, so 900. Gunpowder makes it 990, and one owned island makes it
    /// 1039.5, which rounds to 1040.
    /// </summary>
    public static int CalculateHollowballNormalDamage(AttackSystem attackSystem)
    {
        int fallback = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.SwordDamage : 1000;
        // Without the canvas or controllers, the configured SwordDamage is returned, or 1000 if
        // there is no config.
        if (attackSystem == null || attackSystem.CanvasController == null) return fallback;

        var cc = attackSystem.CanvasController;
        if (cc.DatabaseController == null || cc.BallController == null) return fallback;
        int totalBalls = cc.BallController.CalculateTotalBalls();
        // A ball count of 0 is treated as 1, which keeps the division and the base above zero.
        if (totalBalls <= 0) totalBalls = 1;
        var dbc = cc.DatabaseController;
        // The six cannon counts are weighted 90 through 165, and the integer division truncates
        // the average.
        int weightedAvgRange = ((int)dbc.Cannon15E * 90 + (int)dbc.Cannon30E * 105 + (int)dbc.Cannon45E * 120 +
                                (int)dbc.Cannon60E * 135 + (int)dbc.Cannon75E * 150 + (int)dbc.Cannon90E * 165) / Mathf.Max(1, totalBalls);
        if (weightedAvgRange <= 0) weightedAvgRange = 90;

        float dmgBase = 1f * totalBalls * weightedAvgRange;
        if (cc.isGunpowder) dmgBase += dmgBase * 10f / 100f;

        int fCount = 0;
        if (cc.IslandController != null && cc.IslandController.IslandMaps != null)
        {
            int ownedCount = 0;
            foreach (var island in cc.IslandController.IslandMaps)
            {
                // Counts islands whose Tag equals the player's Fleet: one island gives +5%, two or
                // more give +10%, none gives nothing.
                if (island != null && island.Tag == dbc.Fleet) ownedCount++;
            }
            if (ownedCount == 1) fCount = 5;
            else if (ownedCount >= 2) fCount = 10;
        }
        // The island bonus applies to the total after gunpowder, so the two bonuses compound (1.1
        // × 1.05).
        dmgBase += dmgBase * (fCount) / 100f;
        return Mathf.Max(100, Mathf.RoundToInt(dmgBase));
    }

    /// <summary>
    /// Returns the cooldown in seconds per slot. Slots outside 0–9 get 1 s.
    /// </summary>
    public float GetTotalCooldown(int slotIndex)
    {
        switch (slotIndex)
        {
            case 0: return 0.8f;   // Ceviz Kılıç
            case 1: return 1.8f;   // Volkanik Sopa
            case 2: return 4.0f;   // Zehirli Hançer
            case 3: return 7.0f;   // Kaptan Kroşesi
            case 4: return 9.0f;   // Gölge Adımı (Blink)
            case 5: return 12.0f;  // Çelik Savunma (Kalkan)
            case 6: return 10.0f;  // Yankı Çalma (Lifesteal)
            case 7: return 15.0f;  // Kaptan Nidası (Buff)
            case 8: return 8.0f;   // Kasırga Tekme
            case 9: return 12.0f;  // Toz Bombası
            default: return 1.0f;
        }
    }

    public float GetRemainingCooldown(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= _lastUsedTimes.Length) return 0f;
        float total = GetTotalCooldown(slotIndex);
        // The result is the last use plus the total cooldown minus now, clamped at 0. The initial
        // −99 entries make every slot ready at start. An out-of-range index reports 0, meaning
        // ready.
        float remaining = (_lastUsedTimes[slotIndex] + total) - Time.time;
        return Mathf.Max(0f, remaining);
    }
    
    /// <summary>
    /// Ranges are in world units and are compared against Vector2.Distance between the two
    /// transforms.
    /// </summary>
    public float GetAttackRange(int slotIndex)
    {
        switch (slotIndex)
        {
            case 0: return 0.028f;  // Ceviz Kılıç (Kısa menzil)
            case 1: return 0.028f;  // Volkanik Sopa
            case 2: return 0.028f;  // Zehirli Hançer
            case 3: return 0.032f;  // Kaptan Kroşesi
            case 4: return 0.14f;   // Gölge Adımı (Uzak ışınlanma)
            case 5: return 0.03f;   // Koruyucu Kalkan
            case 6: return 0.028f;  // Yankı Çalma
            case 7: return 0.03f;   // Kaptan Nidası
            case 8: return 0.13f;   // Kasırga Tekme (Orta uzaklık)
            case 9: return 0.14f;   // Toz Bombası (Uzak)
            default: return 0.028f;
        }
    }

    public float GetDamageMultiplier(int slotIndex)
    {
        // Battle cry multiplies every slot by 1.25. For example, slot 9 becomes 1.75 × 1.25 =
        // 2.1875.
        float battleCryMult = IsBattleCryActive ? 1.25f : 1.0f;
        switch (slotIndex)
        {
            case 0: return 1.0f * battleCryMult;   // Ceviz Kılıç
            case 1: return 1.25f * battleCryMult;  // Volkanik Sopa
            case 2: return 1.45f * battleCryMult;  // Zehirli Hançer
            case 3: return 1.65f * battleCryMult;  // Kaptan Kroşesi
            case 4: return 1.55f * battleCryMult;  // Gölge Adımı
            case 5: return 1.0f * battleCryMult;   // Kalkan
            case 6: return 1.35f * battleCryMult;  // Yankı Çalma
            case 7: return 1.0f * battleCryMult;   // Kaptan Nidası
            case 8: return 1.4f * battleCryMult;   // Kasırga Tekme
            case 9: return 1.75f * battleCryMult;  // Toz Bombası
            default: return 1.0f * battleCryMult;
        }
    }

    public bool IsInPirateMap()
    {
        // Any one of three sources can mark the player as in pirate mode: the player's Map, the
        // MapController's Map, or the avatar's flag.
        if (_player != null && _player.Map == "PirateMap")
        {
            return true;
        }
        if (_player != null && _player.MapController != null && _player.MapController.Map == "PirateMap")
        {
            return true;
        }
        return (_avatarController != null && _avatarController.IsInPirateMode);
    }

    public bool CanSwordAttack()
    {
        if (!IsInPirateMap()) return false;
        return GetRemainingCooldown(0) <= 0f;
    }

    public void ExecuteSwordAttack()
    {
        TriggerAttackByIndex(0);
    }

    public void TriggerAttackByIndex(int slotIndex)
    {
        // The guards run in order: map, then alive, then slot index, then cooldown. A failed guard
        // returns without starting a cooldown.
        if (!IsInPirateMap()) return;

        // Check if player is alive
        if (_player != null && _player.Hp <= 0)
        {
            return;
        }

        // An invalid slot index falls back to the sword rather than being rejected.
        if (slotIndex < 0 || slotIndex >= _lastUsedTimes.Length) slotIndex = 0;

        if (GetRemainingCooldown(slotIndex) > 0f)
        {
            return;
        }

        // The network controller comes from the MapController when one exists, otherwise from a
        // component on this object.
        var mapController = (_player != null && _player.MapController != null) 
            ? _player.MapController.MapControllerNetwork 
            : GetComponent<MapControllerNetwork>();

        if (slotIndex == 5)
        {
            // The shield needs no target or range check. Its cooldown and end time start
            // immediately, and the duration comes from the config's Skill3Duration, or 4 s.
            _lastUsedTimes[5] = Time.time;
            float shieldDuration = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.Skill3Duration : 4f;
            _shieldEndTime = Time.time + shieldDuration;

            if (_avatarController != null)
            {
                _avatarController.TriggerAttackAnimation(5);
            }

            if (mapController != null)
            {
                // The shield call prefers Target over NewTarget, which is the opposite order from
                // Update.
                GameObject targetPlayer = (_attackSystem != null) ? 
                    ((_attackSystem.Target != null) ? _attackSystem.Target : _attackSystem.NewTarget) : 
                    null;
                mapController.CmdPirateActivateShield(gameObject, shieldDuration, targetPlayer);
            }

            if (PirateSceneUIManager.Instance != null)
            {
                PirateSceneUIManager.Instance.ShowNotification("🛡️ Çelik Savunma aktif! 4 sn boyunca alınan hasar %50 azalır.", 3f);
            }
            return; 
        }

        // --- Kaptan Nidası (Skill 7) - Battle Cry (Self-Buff) ---
        if (slotIndex == 7)
        {
            // Battle cry only sets the local end time and plays the animation; no network command
            // is sent. Attacks triggered during the next 5 s get the 1.25 multiplier.
            _lastUsedTimes[7] = Time.time;
            float cryDuration = 5f;
            _battleCryEndTime = Time.time + cryDuration;

            if (_avatarController != null)
            {
                _avatarController.TriggerAttackAnimation(7);           // kendi avatarın anim flag'i
            }

            if (PirateSceneUIManager.Instance != null)
            {
                PirateSceneUIManager.Instance.ShowNotification("🔥 Kaptan Nidası! 5 sn boyunca Kılıç Hasarı +%25 arttı!", 3f);
            }
            return;
        }

        // --- Other Target-Required Skills ---

        float attackRange = GetAttackRange(slotIndex);
        GameObject target = (_attackSystem != null) ? _attackSystem.Target : null;
        // If no committed target exists, a pending NewTarget is promoted to Target.
        if (target == null && _attackSystem != null && _attackSystem.NewTarget != null)
        {
            target = _attackSystem.NewTarget;
            _attackSystem.Target = target;
        }

        if (target == null)
        {
            if (PirateSceneUIManager.Instance != null && Time.time - _lastWarningTime > 1.2f)
            {
                _lastWarningTime = Time.time;
                PirateSceneUIManager.Instance.ShowNotification("⚔️ Saldırmak için önce bir hedef seçin!", 2f);
            }
            return;
        }

        float dist = Vector2.Distance(transform.position, target.transform.position);
        // The cooldown starts only when the target is in range. An out-of-range press leaves the
        // slot ready for the approach loop to fire later.
        if (dist <= attackRange)
        {
            _lastUsedTimes[slotIndex] = Time.time;
            // Kılıç (slot 0): hedef menzildeyken otomatik saldırı sürsün.
            if (slotIndex == 0)
            {
                // A sword hit in range turns on the approach loop, so Update keeps swinging and
                // following the target.
                IsAutoApproachingTarget = true;
                _pendingSkillSlot = 0;
            }

            // Blink at long range skills
            if (slotIndex == 4 && dist > 0.024f)
            {
                if (_player != null && _player.AILerp != null)
                {
                    Vector3 stopPos = target.transform.position - ((target.transform.position - transform.position).normalized * 0.018f);
                    _player.AILerp.Teleport(stopPos, true);
                    _player.PlayerMovementController.NetworkDestination = stopPos;
                }
            }

            if (_avatarController != null)
            {
                _avatarController.FaceTowards(target.transform.position);
                _avatarController.TriggerAttackAnimation(slotIndex);
            }

            int normalSwordDamage = CalculateHollowballNormalDamage(_attackSystem);
            // Damage is base × multiplier, with a floor of 50. For example, a base of 1040 with
            // slot 3 and no battle cry gives 1716.
            int numericDamage = Mathf.Max(50, Mathf.RoundToInt((float)normalSwordDamage * GetDamageMultiplier(slotIndex)));

            // --- Slot 6: Yankı Çalma (Skill6) - Lifesteal
            if (slotIndex == 6)
            {
                if (_player != null && _player.Hp > 0)
                {
                    // Lifesteal heals 30% of the damage dealt, at least 50, capped at FullHp. For
                    // example, 1040 × 1.35 = 1404 damage heals 421.
                    int healed = Mathf.Max(50, Mathf.RoundToInt((float)numericDamage * 0.30f));
                    _player.NetworkHp = Mathf.Min(_player.FullHp, _player.Hp + healed);
                }
            }

            // --- Damage Execution ---
            var destructible = target.GetComponent<PirateDestructible>();
            if (destructible != null)
            {
                // Damage is applied locally first, and then the same number is sent to the server.
                destructible.TakeDamage(gameObject, numericDamage, slotIndex);

                // Network message to server
                if (mapController != null)
                {
                    mapController.CmdPirateExecuteAttackOnDestructible(
                        gameObject,
                        destructible.EntityId,
                        slotIndex,
                        numericDamage);
                }

                if (_attackSystem != null && slotIndex > 0)
                {
                    // Any slot other than the sword clears the AttackSystem's _shooting flag.
                    _attackSystem._shooting = false;
                }
            }
            else
            {
                var targetPlayer = target.GetComponent<Player>();
                // PvP needs a Player component and excludes attacking oneself. The server command
                // carries the skill id rather than the computed damage.
                if (targetPlayer != null && target != gameObject)
                {
                    // PvP
                    if (mapController != null)
                    {
                        long targetPlayerPearlRaw = -1;
                        if (_player != null && _player.CanvasController != null && _player.CanvasController.DatabaseController != null)
                        {
                            // The value is read from this player's own DatabaseController. It
                            // stays −1 when that controller is unavailable.
                            targetPlayerPearlRaw = (long)_player.CanvasController.DatabaseController.Pearl;
                        }

                        int safeSkillId = Mathf.Clamp(slotIndex, 0, 9);
                        mapController.CmdPirateExecuteAttack(
                            gameObject,
                            target,
                            safeSkillId,
                            targetPlayerPearlRaw);
                    }
                }
            }
        }
        else
        {
            // --- Auto-approach logic for out-of-range target ---
            IsAutoApproachingTarget = true;
            _pendingSkillSlot = slotIndex; // Yuvayı hatırla (Kılıç yerine başka skill kullanılabilsin diye)

            if (_player != null && _player.PlayerMovementController != null && _player.PlayerMovementController.AILerp != null)
            {
                // The same stop-point and re-path rules as the approach loop in Update are used
                // here.
                Vector3 approachDir = transform.position - target.transform.position;
                if (approachDir.sqrMagnitude < 0.00001f) approachDir = Vector3.right;
                Vector3 stopPos = target.transform.position + (approachDir.normalized * 0.018f);

                if (Vector2.Distance(_player.PlayerMovementController.Destination, stopPos) > 0.006f)
                {
                    _player.PlayerMovementController.AILerp.destination = stopPos;
                    _player.PlayerMovementController.NetworkDestination = stopPos;
                    _player.PlayerMovementController.AILerp.SearchPath();
                }
            }

            // The approach message is throttled to once every 1.8 s using the shared warning
            // timestamp.
            if (Time.time - _lastWarningTime > 1.8f)
            {
                _lastWarningTime = Time.time;
                if (PirateSceneUIManager.Instance != null)
                {
                    PirateSceneUIManager.Instance.ShowNotification("🏃 Kılıç menzili için hedefe yaklaşıyorsun...", 1.8f);
                }
            }
        }
    }
}
