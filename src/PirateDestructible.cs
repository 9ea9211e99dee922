/*
 * Runs one hittable map object: either a static destructible drawn from barrel, rock, ore, chest
 * or crate sprites, or a patrolling NPC, each with its own health bar, hit feedback, death, loot
 * and timed respawn. Start records the spawn pose, loads sprites by ObjectType, and then builds
 * the bar under VisualContainer or the object itself, sized from the loaded sprite. NPCs walk a
 * fixed out-and-back route each frame whose phase comes from the network clock plus EntityId, so
 * clients reading the same clock place them alike. Damage enters through TakeDamage, which also
 * updates the attacker's target panel and pays rewards, or through ApplyNetworkDamage, which does
 * neither. Both shake the object on a surviving hit and start BreakAndRespawnRoutine at zero
 * health; that routine restores full health after the wait and, on the server, announces the
 * respawn through MapControllerNetwork.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mirror;

public class PirateDestructible : MonoBehaviour
{
    [Header("Stats")]
    public int EntityId; // Kalıcı haritada birbirinden ayırt etmek için atanan eşsiz ID
    /// <summary>
    /// Can be ticked by hand, and LoadEntitySprites forces it on for the three NPC types. When it
    /// is set with any other ObjectType, the Skeleton sprites are used.
    /// </summary>
    public bool IsMovingNpc;
    public string ObjectName = "Erzak Sandığı";
    /// <summary>
    /// Chooses both the sprite set and the reward branch. Cutthroat, HeavyBrute and Skeleton make a
    /// walking NPC; GoldOre, Rock, Chest and RumCrate pick their own destructible sprites; any
    /// other value draws the PowderBarrel set.
    /// </summary>
    public string ObjectType = "Chest";
    public int MaxHp = 3000;
    /// <summary>
    /// Start overwrites this with MaxHp, so the inspector value only matters for calls made before
    /// Start.
    /// </summary>
    public int CurrentHp = 3000;
    /// <summary>
    /// BreakAndRespawnRoutine replaces values of zero or below with 25 seconds.
    /// </summary>
    public float RespawnSeconds = 25f;
    /// <summary>
    /// False from the killing hit until respawn. Both damage methods ignore hits while it is false,
    /// and Update stops patrolling.
    /// </summary>
    public bool IsActive = true;

    [Header("Visuals")]
    public SpriteRenderer SpriteRenderer;
    public Collider2D Collider;
    public GameObject VisualContainer; // Aktiflik kontrolü için
    public GameObject TargetReticle;
    public GameObject MinimapIcon;
    private GameObject _hpBarContainer;
    private GameObject _hpBarFill;
    /// <summary>
    /// _spawnLocalPos is the patrol start point and the position restored after a shake or a
    /// respawn; _initialLocalScale is restored when the body is hidden after death.
    /// </summary>
    private Vector3 _spawnLocalPos;
    private Vector3 _initialLocalScale;
    private Vector3 _patrolTargetLocal;
    private float _patrolWaitTimer;

    private float _animTimer = 0f;
    private int _animFrame = 0;
    /// <summary>
    /// Counts down from 0.36 seconds after a hit. While it is positive, Update shows attack frames
    /// and skips patrol movement.
    /// </summary>
    private float _attackAnimTimer = 0f;
    private float _combatPauseTimer = 0f;

    // Sprites
    private Sprite _sprIntact;
    private Sprite _sprDamaged;
    private Sprite _sprDestroyed;
    private Sprite _sprLoot;

    /// <summary>
    /// Each array holds four entries indexed 0 to 3. The idle array is read by _currentAngle, and
    /// the walk and attack arrays by animation frame.
    /// </summary>
    private readonly Sprite[] _npcIdleAngles = new Sprite[4];
    private readonly Sprite[] _npcWalkFrames = new Sprite[4];
    private readonly Sprite[] _npcAttackFrames = new Sprite[4];
    private float _moveSpeed = 0.032f;
    /// <summary>
    /// Picks the idle sprite. Patrol sets 0, 2 or 3, and hits take the value from
    /// PirateAvatarController.GetAngleIndexFromVector; values 1 and 2 are drawn mirrored.
    /// </summary>
    private int _currentAngle = 3;

    /// <summary>
    /// True once the object is deactivated or its health has fallen to zero or below.
    /// </summary>
    public bool IsDead => !IsActive || CurrentHp <= 0;

    /// <summary>
    /// Placeholder bar size. SetupHpBarUnder replaces it from the sprite bounds before UpdateUI
    /// scales the fill.
    /// </summary>
    private float _barWidth = 1.0f;
    private float _barHeight = 0.14f;

    /// <summary>
    /// Holds the running shake so a new hit can stop it before starting another, leaving only one
    /// shake moving the object.
    /// </summary>
    private Coroutine _shakeCoroutine;

    /// <summary>
    /// Fills the renderer and collider from this GameObject only when the inspector left them
    /// empty, before Start and any damage call use them.
    /// </summary>
    private void Awake()
    {
        if (SpriteRenderer == null) SpriteRenderer = GetComponent<SpriteRenderer>();
        if (Collider == null) Collider = GetComponent<Collider2D>();
    }

    private void Start()
    {
        // Spawn position and scale are captured before any patrol or shake moves the object,
        // because both are later reset to these values.
        _spawnLocalPos = transform.localPosition;
           _initialLocalScale = transform.localScale;
        CurrentHp = MaxHp;

        // Sprites load before the bar is built because SetupHpBarUnder sizes the bar from the
        // renderer's current sprite; for destructibles that is the intact sprite set during
        // loading.
        LoadEntitySprites();
        PickNewPatrolPoint();

        // The null check keeps a bar made by an earlier external SetupHpBarUnder call. Otherwise
        // the bar goes under VisualContainer when present, so hiding that container also hides the
        // bar.
        if (_hpBarContainer == null && VisualContainer != null)
        {
            SetupHpBarUnder(VisualContainer.transform);
        }
        else if (_hpBarContainer == null)
        {
            SetupHpBarUnder(transform);
        }
        // Draws the full bar and the intact sprite for the starting health.
        UpdateUI();
    }

    private void LoadEntitySprites()
    {
        // Any of the three NPC types switches the object into walking mode even when IsMovingNpc
        // was left unticked.
        if (IsMovingNpc || ObjectType == "Cutthroat" || ObjectType == "HeavyBrute" || ObjectType == "Skeleton")
        {
            IsMovingNpc = true;
            string prefix = ObjectType == "Cutthroat" ? "Npc_Cutthroat" : (ObjectType == "HeavyBrute" ? "Npc_HeavyBrute" : "Npc_Skeleton");
            
            for (int i = 0; i < 4; i++)
            {
                // Loads one idle pose per facing index, 0 to 3, which _currentAngle later selects.
                _npcIdleAngles[i] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/NPCs/{prefix}_A{i}_Idle", prefix);
            }
            for (int i = 0; i < 4; i++)
            {
                _npcWalkFrames[i] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/NPCs/{prefix}_Walk_{i}", prefix);
                // A missing walk frame falls back to the idle sprite of the same index, and a
                // missing attack frame falls back to that walk frame, so a sprite found anywhere
                // in the chain fills the slot.
                if (_npcWalkFrames[i] == null) _npcWalkFrames[i] = _npcIdleAngles[i % 4];
                _npcAttackFrames[i] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/NPCs/{prefix}_Attack_{i}", prefix);
                if (_npcAttackFrames[i] == null) _npcAttackFrames[i] = _npcWalkFrames[i];
            }
            _moveSpeed = ObjectType == "HeavyBrute" ? 0.024f : 0.034f;
        }
        else
        {
            // PowderBarrel is the default, so any ObjectType not named in the checks below uses
            // the barrel sprites.
            string baseName = "PowderBarrel";
            if (ObjectType == "GoldOre") baseName = "GoldOre";
            else if (ObjectType == "Rock") baseName = "Rock";
            else if (ObjectType == "Chest") baseName = "TreasureChest";
            else if (ObjectType == "RumCrate") baseName = "RumCrate";
            
            _sprIntact = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/Destructibles/{baseName}_Intact", baseName);
            _sprDamaged = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/Destructibles/{baseName}_Damaged", baseName);
            _sprDestroyed = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/Destructibles/{baseName}_Destroyed", baseName);
            _sprLoot = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/Destructibles/{baseName}_Loot", baseName);
            
            // Only the intact sprite is applied here. UpdateUI and BreakAndRespawnRoutine swap in
            // the damaged, destroyed and loot sprites later.
            if (_sprIntact != null && SpriteRenderer != null)
                SpriteRenderer.sprite = _sprIntact;
        }
    }

    /// <summary>
    /// Gives each NPC one of seven fixed patrol offsets by EntityId modulo 7; for example, EntityId
    /// 10 gives 10 % 7 = 3 and offset (0.01, -0.07). A negative id yields a negative remainder in
    /// C# and lands in the default case.
    /// </summary>
    private Vector2 GetPatrolOffsetForEntity(int id)
    {
        switch (id % 7)
        {
            case 0: return new Vector2(0.08f, 0.01f);
            case 1: return new Vector2(-0.08f, 0.01f);
            case 2: return new Vector2(0.01f, 0.07f);
            case 3: return new Vector2(0.01f, -0.07f);
            case 4: return new Vector2(0.06f, 0.05f);
            case 5: return new Vector2(-0.06f, 0.05f);
            default: return new Vector2(0.05f, -0.05f);
        }
    }

    private void PickNewPatrolPoint()
    {
        // Next position computed dynamically using NetworkTime in Update()
    }

    /// <summary>
    /// Inactive objects skip all per-frame work, so dead NPCs stay where BreakAndRespawnRoutine put
    /// them; static destructibles do nothing here.
    /// </summary>
    private void Update()
    {
        if (!IsActive) return;

        if (IsMovingNpc && SpriteRenderer != null)
        {
            UpdateMovingNpcBehavior();
        }
    }

    private void UpdateMovingNpcBehavior()
    {
        // 1. Handle combat attack animation override
        if (_attackAnimTimer > 0f)
        {
            _attackAnimTimer -= Time.deltaTime;
            // 4 frames over 0.36s duration
            int atkFrame = Mathf.Clamp(Mathf.FloorToInt((0.36f - _attackAnimTimer) * 11f), 0, 3);
            if (_npcAttackFrames[atkFrame] != null)
                SpriteRenderer.sprite = _npcAttackFrames[atkFrame];
            // Returning here keeps the NPC in place during the attack pose and leaves the
            // transform to HitShakeRoutine.
            return;
        }

        if (_combatPauseTimer > 0f)
        {
            _combatPauseTimer -= Time.deltaTime;
        }

        // 2. Synchronized shared patrol movement (every client plays the exact same pirate animation even if idle)
        double t = NetworkTime.time > 0 ? NetworkTime.time : Time.time;
        float cycle = 12f; // 12s total cycle: 3.8s move, 2.2s pause, 3.8s move back, 2.2s pause at spawn
        // Network time is used when it reads above zero, and local Time.time otherwise. Adding
        // EntityId * 2.37 staggers the NPCs: EntityId 3 at t = 100 gives (100 + 7.11) % 12 =
        // 11.11, which is the final pause at spawn.
        float p = (float)((t + EntityId * 2.37) % cycle);

        Vector2 offset = GetPatrolOffsetForEntity(EntityId);
        Vector3 startPos = _spawnLocalPos;
        // The target is clamped to x in [-0.5, 0.5] and y in [-0.4, 0.4] in local units, and z is
        // forced to 0. A spawn at x 0.47 with offset 0.08 stops at 0.5 instead of 0.55.
        Vector3 endPos = new Vector3(Mathf.Clamp(_spawnLocalPos.x + offset.x, -0.5f, 0.5f), Mathf.Clamp(_spawnLocalPos.y + offset.y, -0.4f, 0.4f), 0f);

        bool isMoving = false;
        Vector3 moveDir = Vector3.zero;

        // Each branch sets the position outright from p rather than stepping from the last frame,
        // so a late join or a frame hitch jumps straight to the shared phase. SmoothStep eases the
        // start and stop: p = 1.9 is half of 3.8, which gives s = 0.5 and the midpoint.
        if (p < 3.8f)
        {
            float s = Mathf.SmoothStep(0f, 1f, p / 3.8f);
            transform.localPosition = Vector3.Lerp(startPos, endPos, s);
            moveDir = endPos - startPos;
            isMoving = true;
        }
        else if (p < 6.0f)
        {
            transform.localPosition = endPos;
            isMoving = false;
        }
        else if (p < 9.8f)
        {
            float s = Mathf.SmoothStep(0f, 1f, (p - 6.0f) / 3.8f);
            transform.localPosition = Vector3.Lerp(endPos, startPos, s);
            moveDir = startPos - endPos;
            isMoving = true;
        }
        else
        {
            transform.localPosition = startPos;
            isMoving = false;
        }

        // 3. Select correct directional sprite and walk frames
        if (isMoving && moveDir.sqrMagnitude > 0.00001f)
        {
            // The larger axis wins: moving right picks 3, left picks 2, up picks 0 and down picks
            // 3. Ties fall to the vertical test.
            if (Mathf.Abs(moveDir.x) > Mathf.Abs(moveDir.y))
            {
                _currentAngle = moveDir.x > 0 ? 3 : 2; // DownRight / DownLeft
            }
            else
            {
                _currentAngle = moveDir.y > 0 ? 0 : 3; // Up / Down
            }

            // Walk frames advance six per second of the shared clock, so clients show the same
            // step; for example, t = 10.5 gives floor(63) % 4 = 3.
            int frameIdx = Mathf.FloorToInt((float)t * 6f) % 4;
            Sprite walkSpr = _npcWalkFrames[frameIdx] != null ? _npcWalkFrames[frameIdx] : _npcIdleAngles[_currentAngle];
            if (walkSpr != null) SpriteRenderer.sprite = walkSpr;
        }
        else
        {
            Sprite idleSpr = _npcIdleAngles[_currentAngle] != null ? _npcIdleAngles[_currentAngle] : _npcWalkFrames[0];
            if (idleSpr != null) SpriteRenderer.sprite = idleSpr;
        }

        // Mirroring is set every frame from _currentAngle, so angles 1 and 2 reuse the unflipped
        // art mirrored.
        SpriteRenderer.flipX = (_currentAngle == 1 || _currentAngle == 2);
    }

    /// <summary>
    /// Creates one shared 1x1 white sprite on first use and reuses it for every bar. At 100 pixels
    /// per unit the sprite is 0.01 units across, which is why the bar scales multiply by 100. The
    /// pivot at (0, 0.5) anchors the sprite at its left edge, so scaling x grows the bar rightward.
    /// </summary>
    private static Sprite GetWhitePixelSprite()
    {
        if (_whitePixel == null)
        {
            Texture2D tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, Color.white);
            tex.Apply();
            _whitePixel = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.0f, 0.5f), 100.0f);
        }
        return _whitePixel;
    }

    private static Sprite _whitePixel;

    /// <summary>
    /// Builds the bar, its fill and the name label once under the given parent, and returns early
    /// while the container exists. Sizes come from the current sprite's bounds or a 1.28 fallback:
    /// a 1.28-unit sprite gives a bar 1.0496 wide and 0.096 high, sitting 0.7168 below the pivot.
    /// </summary>
    public void SetupHpBarUnder(Transform parent)
    {
        if (_hpBarContainer != null) return;

        float spriteWidth = 1.28f;
        float spriteHeight = 1.28f;
        if (SpriteRenderer != null && SpriteRenderer.sprite != null)
        {
            spriteWidth = SpriteRenderer.sprite.bounds.size.x;
            spriteHeight = SpriteRenderer.sprite.bounds.size.y;
        }
        _barWidth = spriteWidth * 0.82f;
        _barHeight = spriteHeight * 0.075f;

        _hpBarContainer = new GameObject("HpBar");
        _hpBarContainer.transform.SetParent(parent, false);
        _hpBarContainer.transform.localPosition = new Vector3(0f, -spriteHeight * 0.56f, 0.0f);

        // Background Bar (near-black for high visibility)
        GameObject bg = new GameObject("Bg");
        bg.transform.SetParent(_hpBarContainer.transform, false);
        // Both bars start at -_barWidth * 0.5 so that, with the left pivot, they are centred on
        // the container. The fill shrinks toward this left edge as health drops.
        bg.transform.localPosition = new Vector3(-_barWidth * 0.5f, 0f, 0f);
        var bgSr = bg.AddComponent<SpriteRenderer>();
        bgSr.sprite = GetWhitePixelSprite();
        bgSr.color = new Color(0.08f, 0.08f, 0.08f, 0.9f);
        // Sorting orders 50, 51 and 52 stack the background under the fill and the fill under the
        // label.
        bgSr.sortingOrder = 50;
        bg.transform.localScale = new Vector3(_barWidth * 100f, _barHeight * 100f, 1f);

        // Fill Bar (Bright Green to guarantee contrast against wood/rocks)
        _hpBarFill = new GameObject("Fill");
        _hpBarFill.transform.SetParent(_hpBarContainer.transform, false);
        _hpBarFill.transform.localPosition = new Vector3(-_barWidth * 0.5f, 0f, 0f);
        var fillSr = _hpBarFill.AddComponent<SpriteRenderer>();
        fillSr.sprite = GetWhitePixelSprite();
        fillSr.color = Color.green;
        fillSr.sortingOrder = 51;
        // The fill is 82 percent of the background's height; both are centred vertically, which
        // leaves a dark rim above and below.
        _hpBarFill.transform.localScale = new Vector3(_barWidth * 100f, _barHeight * 82f, 1f);

        // Floating Name Text
        GameObject textGo = new GameObject("NameText");
        textGo.transform.SetParent(_hpBarContainer.transform, false);
        // The label hangs below the bar by 1.65 bar heights, anchored top-centre. Its character
        // size scales with the sprite height so it stays in proportion to the bar.
        textGo.transform.localPosition = new Vector3(0f, -_barHeight * 1.65f, 0f);
        TextMesh tm = textGo.AddComponent<TextMesh>();
        tm.text = ObjectName;
        tm.fontSize = 32;
        tm.characterSize = spriteHeight * 0.055f;
        tm.anchor = TextAnchor.UpperCenter;
        tm.alignment = TextAlignment.Center;
        tm.fontStyle = FontStyle.Bold;

        // Walking NPCs get red text whatever their type, ore and chests get gold, and everything
        // else gets the pale colour.
        if (IsMovingNpc)
        {
            tm.color = new Color(1f, 0.28f, 0.28f, 1f); // Vivid Red for enemy pirates
        }
        else if (ObjectType == "GoldOre" || ObjectType == "Chest")
        {
            tm.color = new Color(1f, 0.86f, 0.28f, 1f); // Beautiful Gold
        }
        else
        {
            tm.color = new Color(0.92f, 0.85f, 0.72f, 1f); // Clean Bone/White
        }

        // TextMesh draws through a MeshRenderer, so its sorting order is set there to place the
        // label above both bars.
        var tr = textGo.GetComponent<MeshRenderer>();
        if (tr != null) tr.sortingOrder = 52;
    }

    /// <summary>
    /// Redraws the bar and the damage-stage sprite from CurrentHp. Max(1, MaxHp) avoids division by
    /// zero and Clamp01 hides negative health. At 1500 of 3000 the ratio is 0.5, so the fill is
    /// half width, its colour sits halfway from red to green, and the damaged sprite shows.
    /// </summary>
    private void UpdateUI()
    {
        float ratio = Mathf.Clamp01((float)CurrentHp / Mathf.Max(1, MaxHp));

        // Update HP Bar fill
        if (_hpBarFill != null)
        {
            _hpBarFill.transform.localScale = new Vector3(_barWidth * 100f * ratio, _barHeight * 82f, 1f);
            var sr = _hpBarFill.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                // Red to Green gradient based on HP
                sr.color = Color.Lerp(Color.red, Color.green, ratio);
            }
        }

        // Update sprite based on damage stage (Damaged at or below 55%)
        if (!IsMovingNpc && SpriteRenderer != null && CurrentHp > 0)
        {
            // Reached only for destructibles with health above zero, so it never overwrites the
            // destroyed or loot sprite; NPC sprites are left to the patrol animation.
            if (ratio <= 0.55f && _sprDamaged != null)
            {
                SpriteRenderer.sprite = _sprDamaged;
            }
            else if (_sprIntact != null)
            {
                SpriteRenderer.sprite = _sprIntact;
            }
        }
    }

    /// <summary>
    /// Sets health from outside with no hit effects, rewards or respawn timer. Zero or less hides
    /// the object and disables its collider; positive health shows it again, resets the tint and
    /// redraws the bar. It finds the collider with GetComponent and leaves TargetReticle and
    /// MinimapIcon unchanged.
    /// </summary>
    public void SetHpDirectly(int hp)
    {
        CurrentHp = hp;
        if (CurrentHp <= 0)
        {
            CurrentHp = 0;
            IsActive = false;
            if (VisualContainer != null) VisualContainer.SetActive(false);
            if (SpriteRenderer != null) SpriteRenderer.enabled = false;
            var col = GetComponent<Collider2D>();
            if (col != null) col.enabled = false;
        }
        else
        {
            IsActive = true;
            if (VisualContainer != null) VisualContainer.SetActive(true);
            if (SpriteRenderer != null) 
            {
                SpriteRenderer.enabled = true;
                SpriteRenderer.color = Color.white;
            }
            var col = GetComponent<Collider2D>();
            if (col != null) col.enabled = true;
            UpdateUI();
        }
    }

    public void SetTargeted(bool active)
    {
        if (TargetReticle != null) TargetReticle.SetActive(active);
    }

    /// <summary>
    /// Applies damage like TakeDamage but does not touch the attacker's UI or targeting and does
    /// not call GiveReward, so a kill here only breaks the object and schedules the respawn. For
    /// example, 1200 damage on 3000 HP leaves 1800, a ratio of 0.6, so the intact sprite remains.
    /// </summary>
    public void ApplyNetworkDamage(GameObject attacker, int damage, int attackSlot = 0)
    {
        if (!IsActive) return;

        CurrentHp -= damage;
        UpdateUI();

        // A hit turns the NPC toward the attacker and starts the 0.36 s attack pose, which Update
        // plays before resuming patrol.
        if (IsMovingNpc && attacker != null)
        {
            Vector2 toAttacker = (Vector2)(attacker.transform.position - transform.position);
            _currentAngle = PirateAvatarController.GetAngleIndexFromVector(toAttacker);
            _attackAnimTimer = 0.36f;
            _combatPauseTimer = 2.5f;
        }

        PirateAvatarController.SpawnHitSparkEffect(transform.position);
        PirateAvatarController.SpawnFloatingDamageText(transform.position, damage, attackSlot > 0);

        // Health is floored at zero, and IsActive turns false so further damage calls return
        // early. The collider and markers are switched off before the break animation starts.
        if (CurrentHp <= 0)
        {
            CurrentHp = 0;
            IsActive = false;
            if (Collider != null) Collider.enabled = false;

            if (VisualContainer != null) VisualContainer.SetActive(false);
            if (TargetReticle != null) TargetReticle.SetActive(false);
            if (MinimapIcon != null) MinimapIcon.SetActive(false);

            StartCoroutine(BreakAndRespawnRoutine());
        }
        else
        {
            // Stopping the previous shake first keeps two routines from fighting over the position
            // and tint.
            if (_shakeCoroutine != null) StopCoroutine(_shakeCoroutine);
            _shakeCoroutine = StartCoroutine(HitShakeRoutine());
        }
    }

    /// <summary>
    /// Main damage path. It applies the same health, facing and effects as ApplyNetworkDamage,
    /// refreshes the attacker's target panel on every hit, and on the kill releases the attacker's
    /// targeting, hides the panel and pays rewards.
    /// </summary>
    public void TakeDamage(GameObject attacker, int damage, int attackSlot = 0)
    {
        if (!IsActive) return;

        CurrentHp -= damage;
        UpdateUI();

        if (IsMovingNpc && attacker != null)
        {
            Vector2 toAttacker = (Vector2)(attacker.transform.position - transform.position);
            _currentAngle = PirateAvatarController.GetAngleIndexFromVector(toAttacker);
            _attackAnimTimer = 0.36f;
            _combatPauseTimer = 2.5f;
        }

        // Update target UI panel in real time so player sees live health status
        if (attacker != null)
        {
            Player targetPlayerObj = attacker.GetComponent<Player>();
            if (targetPlayerObj != null && targetPlayerObj.CanvasController != null && SpriteRenderer != null && targetPlayerObj.CanvasController.DamageInfo1Parent != null)
            {
                targetPlayerObj.CanvasController.DamageInfo1Parent.SetActive(true);
                if (targetPlayerObj.CanvasController.DamageInfo1ShipImage != null)
                    targetPlayerObj.CanvasController.DamageInfo1ShipImage.sprite = SpriteRenderer.sprite;
                if (targetPlayerObj.CanvasController.DamageInfo1Nickname != null)
                    targetPlayerObj.CanvasController.DamageInfo1Nickname.text = ObjectName;
                    
                // Health is clamped to zero for display because CurrentHp can be negative until
                // the kill branch below floors it. For example, 500 HP hit for 800 shows 0 / 3000
                // and an empty red bar.
                float r = Mathf.Clamp01((float)Mathf.Max(0, CurrentHp) / (float)Mathf.Max(1, MaxHp));
                if (targetPlayerObj.CanvasController.DamageInfo1HpImage != null)
                {
                    targetPlayerObj.CanvasController.DamageInfo1HpImage.fillAmount = r;
                    targetPlayerObj.CanvasController.DamageInfo1HpImage.color = Color.Lerp(Color.red, Color.green, r);
                }
                if (targetPlayerObj.CanvasController.DamageInfo1HpText != null)
                    targetPlayerObj.CanvasController.DamageInfo1HpText.text = $"{Mathf.Max(0, CurrentHp)} / {MaxHp}";
            }
        }

        PirateAvatarController.SpawnHitSparkEffect(transform.position);
        PirateAvatarController.SpawnFloatingDamageText(transform.position, damage, attackSlot > 0);

        if (CurrentHp <= 0)
        {
            CurrentHp = 0;
            IsActive = false;
            if (Collider != null) Collider.enabled = false;

            if (VisualContainer != null) VisualContainer.SetActive(false);
            if (TargetReticle != null) TargetReticle.SetActive(false);
            if (MinimapIcon != null) MinimapIcon.SetActive(false);

            // Clears this object from the attacker's AttackSystem Target and NewTarget and stops
            // its shooting, so the attacker no longer holds the broken object as a target.
            if (attacker != null)
            {
                AttackSystem atkSys = attacker.GetComponent<AttackSystem>();
                if (atkSys != null)
                {
                    if (atkSys.Target == this.gameObject) atkSys.Target = null;
                    if (atkSys.NewTarget == this.gameObject) atkSys.NewTarget = null;
                    atkSys._shooting = false;
                }

                Player playerObj = attacker.GetComponent<Player>();
                if (playerObj != null && playerObj.CanvasController != null && playerObj.CanvasController.DamageInfo1Parent != null)
                {
                    playerObj.CanvasController.DamageInfo1Parent.SetActive(false);
                }
            }

            // Rewards go only to the attacker that landed the killing hit, and only through
            // TakeDamage.
            GiveReward(attacker);
            
            StartCoroutine(BreakAndRespawnRoutine());
        }
        else
        {
            if (_shakeCoroutine != null) StopCoroutine(_shakeCoroutine);
            _shakeCoroutine = StartCoroutine(HitShakeRoutine());
        }
    }

    /// <summary>
    /// Tints the sprite reddish and jitters the object around its position at the moment of the hit
    /// for 0.18 s, ending early if the object dies. The offsets stay within 0.0025 by 0.0015 units.
    /// </summary>
    private IEnumerator HitShakeRoutine()
    {
        float elapsed = 0f;
        float duration = 0.18f;
        Vector3 basePos = transform.localPosition;

        if (SpriteRenderer != null)
        {
            SpriteRenderer.color = new Color(1f, 0.55f, 0.55f, 1f);
        }

        while (elapsed < duration && IsActive)
        {
            elapsed += Time.deltaTime;
            float offsetX = Mathf.Sin(elapsed * 85f) * 0.0025f;
            float offsetY = Mathf.Cos(elapsed * 65f) * 0.0015f;
            transform.localPosition = basePos + new Vector3(offsetX, offsetY, 0f);
            yield return null;
        }

        // Destructibles snap back to spawn. NPCs are left where they are, since Update places them
        // again each frame once the attack pose ends.
        if (!IsMovingNpc) transform.localPosition = _spawnLocalPos;
        if (SpriteRenderer != null)
        {
            SpriteRenderer.color = Color.white;
        }
    }

    /// <summary>
    /// Plays the break, hides the body, waits, and then restores full health and visibility. A
    /// destructible with all its sprites shows the destroyed and then the loot sprite for 0.55 s
    /// each, so with the default RespawnSeconds it returns about 26.1 s after the kill. NPCs, and
    /// destructibles lacking a destroyed sprite, instead tip to -75 degrees while fading over 0.35
    /// s.
    /// </summary>
    private IEnumerator BreakAndRespawnRoutine()
    {
        // 1. Show Destroyed / Broken sprite and Loot crate sprite
        if (!IsMovingNpc && SpriteRenderer != null && _sprDestroyed != null)
        {
            SpriteRenderer.color = Color.white;
            SpriteRenderer.sprite = _sprDestroyed;

            yield return new WaitForSeconds(0.55f);

            if (_sprLoot != null)
            {
                SpriteRenderer.sprite = _sprLoot;
                yield return new WaitForSeconds(0.55f);
            }
        }
        else
        {
            // Animate NPC falling over or fading
            float elapsed = 0f;
            float collapseTime = 0.35f;
            while (elapsed < collapseTime)
            {
                elapsed += Time.deltaTime;
                float ratio = elapsed / collapseTime;
                transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(0f, -75f, ratio));
                if (SpriteRenderer != null) SpriteRenderer.color = new Color(1f, 1f, 1f, 1f - ratio);
                yield return null;
            }
        }

        // 2. Make inactive visually but KEEP IsActive = false to prevent server-authoritative overwrites
        if (SpriteRenderer != null) SpriteRenderer.enabled = false;
        // Rotation, position and scale are reset while the body is hidden, so the respawn starts
        // from the spawn pose.
        transform.localEulerAngles = Vector3.zero;
        transform.localPosition = _spawnLocalPos;
        transform.localScale = _initialLocalScale;

        // 3. Wait for respawn timer
        float waitTime = RespawnSeconds > 0f ? RespawnSeconds : 25f;
        yield return new WaitForSeconds(waitTime);

        // 4. Reset and broadcast respawn to all clients from server
        transform.localPosition = _spawnLocalPos;
        if (IsMovingNpc) PickNewPatrolPoint();
        CurrentHp = MaxHp;
        // IsActive turns true only after the wait, so damage calls and Update ignore the object
        // the whole time it is down.
        IsActive = true;

        if (SpriteRenderer != null)
        {
            SpriteRenderer.color = Color.white;
            // NPCs reappear with idle facing 3 until Update picks the patrol sprite on the next
            // frame.
            if (!IsMovingNpc && _sprIntact != null)
                SpriteRenderer.sprite = _sprIntact;
            else if (IsMovingNpc && _npcIdleAngles[3] != null)
                SpriteRenderer.sprite = _npcIdleAngles[3];
            SpriteRenderer.enabled = true;
        }

        if (Collider != null) Collider.enabled = true;
        if (VisualContainer != null) VisualContainer.SetActive(true);
        if (TargetReticle != null) TargetReticle.SetActive(false);
        if (MinimapIcon != null) MinimapIcon.SetActive(true);

        // Resets the bar to full width and green.
        UpdateUI();

        // Server broadcast to sync across all connected clients
        if (NetworkServer.active)
        {
            // Only the server announces the respawn, passing EntityId and MaxHp to
            // MapControllerNetwork's RPC. FindFirstObjectByType searches the scene on each
            // respawn.
            MapControllerNetwork mapCtrl = FindFirstObjectByType<MapControllerNetwork>();
            if (mapCtrl != null)
                mapCtrl.RpcBroadcastEntityRespawn(EntityId, MaxHp);
        }
    }

    /// <summary>
    /// Rolls loot for the attacker and credits it through the player's DatabaseController, then
    /// shows the same message in the kill feed and, when a PirateSceneUIManager exists, as a
    /// 4-second notification. It returns with no reward if the attacker, Player, canvas or database
    /// is missing. Limits come from PirateModeConfig.Instance, or from the defaults below when it
    /// is absent.
    /// </summary>
    private void GiveReward(GameObject attacker)
    {
        if (attacker == null) return;
        Player playerObj = attacker.GetComponent<Player>();
        if (playerObj == null || playerObj.CanvasController == null) return;

        DatabaseController db = playerObj.CanvasController.DatabaseController;
        if (db == null) return;

        PirateModeConfig cfg = PirateModeConfig.Instance;
        int gMin = cfg != null ? cfg.RewardGunpowderMin : 2;
        int gMax = cfg != null ? cfg.RewardGunpowderMax : 6;
        int hMin = cfg != null ? cfg.RewardHollowballMin : 250;
        int hMax = cfg != null ? cfg.RewardHollowballMax : 500;
        int eMin = cfg != null ? cfg.RewardEliteballMin : 100;
        int eMax = cfg != null ? cfg.RewardEliteballMax : 250;
        int pMin = cfg != null ? cfg.RewardPearlMin : 25;
        int pMax = cfg != null ? cfg.RewardPearlMax : 60;
        int goldMin = cfg != null ? cfg.RewardGoldMin : 5000;
        int goldMax = cfg != null ? cfg.RewardGoldMax : 15000;

        System.Collections.Generic.List<string> types = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<int> amounts = new System.Collections.Generic.List<int>();
        string msg;

        // Branch order matters: GoldOre, Rock and Chest are checked before IsMovingNpc, and the
        // last branch covers barrels, crates and any other type.
        if (ObjectType == "GoldOre")
        {
            // Random.Range with ints excludes the upper bound, hence the + 1 on most maxima. With
            // the defaults, gold ore gives 10000 to 30000 gold and 40 to 89 pearls, since the
            // pearl roll has no + 1.
            int gold = UnityEngine.Random.Range(goldMin * 2, goldMax * 2 + 1);
            int pearl = UnityEngine.Random.Range(pMin + 15, pMax + 30);
            types.Add("Gold"); amounts.Add(gold);
            types.Add("Pearl"); amounts.Add(pearl);
            // Replace turns commas into dots, so a grouped 12,345 becomes 12.345.
            msg = string.Format("⛏️ {0} kazıldı! +{1:N0} Altın, +{2} İnci!", ObjectName, gold, pearl).Replace(',', '.');
        }
        else if (ObjectType == "Rock")
        {
            // With the defaults this gives 4 to 10 gunpowder and 250 to 500 hollowballs.
            int gun = UnityEngine.Random.Range(gMin + 2, gMax + 5);
            int holl = UnityEngine.Random.Range(hMin, hMax + 1);
            types.Add("Gunpowder"); amounts.Add(gun);
            types.Add("Hollowball"); amounts.Add(holl);
            msg = string.Format("🪨 {0} parçalandı! +{1}x Barut, +{2} Oyuk Gülle!", ObjectName, gun, holl);
        }
        else if (ObjectType == "Chest")
        {
            int pearl = UnityEngine.Random.Range(pMin, pMax + 1);
            int gun = UnityEngine.Random.Range(gMin, gMax + 1);
            int elit = UnityEngine.Random.Range(eMin, eMax + 1);
            types.Add("Pearl"); amounts.Add(pearl);
            types.Add("Gunpowder"); amounts.Add(gun);
            types.Add("Eliteball"); amounts.Add(elit);
            msg = string.Format("👑 {0} açıldı! +{1} İnci, +{2}x Barut, +{3} Elit Gülle!", ObjectName, pearl, gun, elit);
        }
        else if (IsMovingNpc)
        {
            // With the defaults this gives 35 to 84 pearls, 5000 to 15000 gold and 100 to 250
            // eliteballs.
            int pearl = UnityEngine.Random.Range(pMin + 10, pMax + 25);
            int gold = UnityEngine.Random.Range(goldMin, goldMax + 1);
            int elit = UnityEngine.Random.Range(eMin, eMax + 1);
            types.Add("Pearl"); amounts.Add(pearl);
            types.Add("Gold"); amounts.Add(gold);
            types.Add("Eliteball"); amounts.Add(elit);
            msg = string.Format("⚔️ {0} etkisiz hale getirildi! +{1} İnci, +{2:N0} Altın, +{3} Elit Gülle!", ObjectName, pearl, gold, elit).Replace(',', '.');
        }
        else
        {
            int gun = UnityEngine.Random.Range(gMin, gMax + 1);
            int holl = UnityEngine.Random.Range(hMin, hMax + 1);
            // The harpoon count is fixed at 10 to 24 and ignores the config.
            int harp = UnityEngine.Random.Range(10, 25);
            types.Add("Gunpowder"); amounts.Add(gun);
            types.Add("Hollowball"); amounts.Add(holl);
            types.Add("Woodharpoon"); amounts.Add(harp);
            msg = string.Format("💥 {0} kırıldı! +{1}x Barut, +{2} Oyuk Gülle, +{3} Zıpkın!", ObjectName, gun, holl, harp);
        }

        // The two lists are passed in parallel, pairing types[i] with amounts[i].
        db.SwitchCaseUpdate(types, amounts, true, 0, false, false);
        playerObj.CanvasController.KillInfoTextWriter(msg);
        if (PirateSceneUIManager.Instance != null)
            PirateSceneUIManager.Instance.ShowNotification(msg, 4f);
    }
}
