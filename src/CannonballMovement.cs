/*
 * Animates one projectile on the client from its spawn point to a target GameObject along an arc,
 * then spawns hit effects when it lands. Start captures the positions and applies the heal,
 * harpoon or firework look. For the shot whose Index equals CannonCount, Start also records
 * whether the target was already at zero Hp. It then schedules SetStart after Cooldown, plus a
 * fallback DestroyMe. Update waits for SetStart, follows the moving target, and on landing shows
 * the damage number, an explosion and the local defeat screen before destroying itself. Instances
 * in headless batch mode are discarded.
 */
using System;
using Mirror;
using TMPro;
using UnityEngine;

public class CannonballMovement : MonoBehaviour
{
    /// <summary>
    /// Travel speed in world units per second along the straight path. The default is 0.045, so a
    /// shot over 0.09 units takes 2 seconds after its Cooldown. Fireworks replace it with 0.07 in
    /// Start.
    /// </summary>
    public float Speed = 45.0f / 1000;
    /// <summary>
    /// Peak extra height added at the middle of the flight; harpoons flatten it to 0.005.
    /// </summary>
    public float Height = 2f;
    public GameObject Player;
    public GameObject Target;
    /// <summary>
    /// These flags only change how the damage-number popup looks on landing.
    /// </summary>
    public bool isGunpowder, isArmor, isCrit;
    public int Damage;
    /// <summary>
    /// Only the shot whose Index equals CannonCount produces hit effects, death checks and the
    /// defeat screen. Other shots in a volley just fly and disappear.
    /// </summary>
    public int Index;
    private Vector3 startPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// Target position without the randomWaiter offset, used to place the fire effect and harpoon
    /// hit directly on the target.
    /// </summary>
    private Vector3 targetPositionReal;
    private float startTime;
    private float journeyLength;
    /// <summary>
    /// Offset added to both the start and target coordinates; landing effects subtract it again so
    /// they sit on the unshifted target.
    /// </summary>
    private float randomWaiter;
    private bool _isMe;
    private bool _isDead;
    public bool IsHarpoon;
    public SpriteRenderer CannonSpriteRenderer;
    public Sprite HealballSprite;

    [SerializeField] private GameObject DamageAnimationPrefab;

    [SerializeField] private GameObject ExplosionPrefab;

    [SerializeField] private GameObject FireEffect;

    [SerializeField] private GameObject FireEffectCrit;
    public bool IsFirework, IsHeal;
    /// <summary>
    /// Seconds to wait after Start before the flight begins; it also pushes back the fallback
    /// destruction by the same amount.
    /// </summary>
    public float Cooldown;
    public int CannonCount;
    /// <summary>
    /// Set by SetStart; Update does nothing until it is true.
    /// </summary>
    private bool _isStarted = false;

    private void Awake()
    {
        // In batch mode nothing is drawn, so the projectile is removed at once; Start, Update and
        // OnDestroy also return early in that case.
        if (Application.isBatchMode)
        {
            Destroy(gameObject);
        }
    }

    private void SetStart()
    {
        // Time origin for fracComplete, set only when the delayed flight begins, so the Cooldown
        // wait does not count as travel time.
        startTime = Time.time;
        _isStarted = true;
    }

    /// <summary>
    /// Six tints, one picked at random for each firework shot in Start.
    /// </summary>
    private Color[] fireworkColors = new Color[]
    {
        new Color(1f, 0f, 0f),
        new Color(1f, 0.5f, 0f),
        new Color(1f, 1f, 0f),
        new Color(0f, 1f, 0f),
        new Color(0f, 1f, 1f),
        new Color(1f, 0.75f, 0.8f),
    };
    private void Start()
    {
        if (Application.isBatchMode)
        {
            return;
        }

        transform.position = new Vector3(transform.position.x + randomWaiter,
            transform.position.y + randomWaiter, transform.position.z);
        startPosition = transform.position;
        // Both target positions are sampled here so journeyLength can be computed; Update
        // refreshes them while the target exists.
        targetPosition = new Vector3(Target.transform.position.x + randomWaiter,
            Target.transform.position.y + randomWaiter, Target.transform.position.z);
        targetPositionReal = new Vector3(Target.transform.position.x, Target.transform.position.y,
            Target.transform.position.z);
        if (IsHarpoon)
        {
            Height = 0.005f;
        }

        if (IsHeal)
        {
            // 204/255 is 0.8, giving a light blue tint.
            CannonSpriteRenderer.color = new Color(0.0f / 255.0f, 204.0f / 255.0f, 255.0f / 255.0f);
            gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            CannonSpriteRenderer.sprite = HealballSprite;
        }

        if (IsFirework)
        {
            Speed = 0.07f;
            CannonSpriteRenderer.color = fireworkColors[UnityEngine.Random.Range(0, fireworkColors.Length)];
        }

        // The Hp checks run once, at spawn, so _isDead reflects the target's state when the volley
        // was fired, not when it lands.
        if (Index == CannonCount)
        {
            var p = Target.GetComponent<Player>();
            var n = Target.GetComponent<NpcController>();
            var m = Target.GetComponent<MonsterController>();
            var a = Target.GetComponent<AdmiralController>();
            var t = Target.GetComponent<TowerController>();
            if (p != null && p.Hp <= 0)
            {
                _isDead = true;
                // _isMe is set only when the dead target is a Player that is also the local Mirror
                // client's player object, so only that client shows the defeat screen.
                if (NetworkClient.localPlayer.gameObject == Target)
                {
                    _isMe = true;
                }
            }
            else if (a != null && a.Hp <= 0)
            {
                _isDead = true;
            }
            else if (n != null && n.Hp <= 0 && a == null)
            {
                // An NPC that also has an AdmiralController is judged only by the admiral branch
                // above.
                _isDead = true;
            }
            else if (m != null && m.Hp <= 0)
            {
                _isDead = true;
            }
            else if (t != null && t.Hp <= 0)
            {
                _isDead = true;
            }
        }

        // journeyLength is fixed here and Vector2 ignores z. Because fracComplete depends only on
        // elapsed time, the flight always lasts journeyLength / Speed seconds, even if the target
        // moves.
        journeyLength = Vector2.Distance(startPosition, targetPosition);
        Invoke("SetStart", Cooldown);
        // Fallback destruction 7 seconds after the flight begins, in case neither landing check in
        // Update fires.
        Invoke("DestroyMe", 7 + Cooldown);
    }

    private void DestroyMe()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (Application.isBatchMode)
        {
            return;
        }

        // Cancels the pending DestroyMe once the object is already being destroyed by a landing.
        CancelInvoke("DestroyMe");
    }


    private void Update()
    {
        if (Application.isBatchMode)
        {
            return;
        }

        if (!_isStarted)
        {
            return;
        }

        // The shot follows the target each frame. If the target has been destroyed, the last known
        // positions are kept and the shot lands there.
        if (Target != null)
        {
            targetPosition = new Vector3(Target.transform.position.x + randomWaiter,
                Target.transform.position.y + randomWaiter, Target.transform.position.z);
            targetPositionReal = new Vector3(Target.transform.position.x, Target.transform.position.y,
                Target.transform.position.z);
        }

        // Вычисляем прогресс интерполяции между начальной и конечной позицией снаряда
        float fracComplete = (Time.time - startTime) * Speed / journeyLength;

        // Если дошли до конечной позиции, уничтожаем ядро
        if (fracComplete >= 1f)
        {
            if (Index == CannonCount)
            {
                if (IsHarpoon)
                {
                    AudioManager.PlayHarpoonHit(targetPositionReal);
                    MonsterBloodEffect.Spawn(targetPositionReal);
                }

                if (FireEffect != null && IsHeal == false)
                {
                    // The fire effect sits on the real target position raised by 0.0010659, and is
                    // skipped for heal shots.
                    Instantiate(FireEffect, new Vector3(targetPositionReal.x, targetPositionReal.y + 0.0010659f, targetPositionReal.z), Quaternion.identity);
                }
                // The damage popup is placed slightly right of and above the unshifted target.
                // Child 0 is its text, whose children 0 and 1 are switched on for gunpowder and
                // armor.
                GameObject damageAnimation = Instantiate(DamageAnimationPrefab,
                    new Vector3(targetPosition.x + 0.0065f - randomWaiter,
                        targetPosition.y + 0.026f - randomWaiter, targetPosition.z), Quaternion.identity);
                damageAnimation.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().text =
                    Damage.ToString();
                if (isGunpowder)
                {
                    damageAnimation.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                    damageAnimation.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().color =
                        new Color(255.0f, 255.0f, 0);
                }

                if (isArmor)
                {
                    damageAnimation.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                }

                if (isCrit)
                {
                    damageAnimation.transform.localScale = new Vector3(0.000135f, 0.000135f, 0.000135f);
                    damageAnimation.GetComponent<DamageAnimation>().IsCrit = true;
                }

                // This runs after the gunpowder color, so a heal shot's number is green even when
                // isGunpowder is also set.
                if (IsHeal)
                {
                    damageAnimation.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().color =
                        new Color(0, 1f, 0);
                }

                if (_isDead)
                {
                    // The explosion appears only when the target was already at zero Hp at spawn.
                    Instantiate(ExplosionPrefab,
                        new Vector3(targetPosition.x - randomWaiter, targetPosition.y - randomWaiter,
                            targetPosition.z), Quaternion.identity);
                }

                // Defeat handling for the local player; the Target null and Player null cases are
                // routed to the owner or system-ship name and the canvas found by name.
                if (_isMe)
                {
                    if (Target == null)
                    {
                        var canvasController =
                            GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        // The killer name is the shooter's Player name when the shooter still
                        // exists and has a Player component; otherwise it is the localized
                        // SystemShip label.
                        string killer = Player && Player.GetComponent<Player>() != null
                            ? Player.GetComponent<Player>().Name
                            : canvasController.Localize("SystemShip");
                        canvasController.IAmDied(killer);
                        canvasController.KillInfoTextWriter(
                            canvasController.Localize("YouWereSunk", killer));

                    }

                    // If Player is null, Player.GetComponent throws, and the catch block reports
                    // the kill as SystemShip instead.
                    try
                    {
                        CanvasController canvasController =
                            GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        if (Player.GetComponent<Player>() != null)
                        {
                            Target.GetComponent<Player>().IAmDied(Player.GetComponent<Player>().Name);
                        }
                        else if (Target != null)
                        {
                            Target.GetComponent<Player>().IAmDied(canvasController.Localize("SystemShip"));
                        }

                    }
                    catch
                    {
                        var canvasController =
                            GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        if (Target != null)
                        {
                            Target.GetComponent<Player>().IAmDied(canvasController.Localize("SystemShip"));
                        }
                    }

                    // The WaterDead overlay comes from the target player's own CanvasController
                    // while the target exists; otherwise it comes from the scene object named
                    // CanvasController.
                    if (Target != null)
                    {
                        Target.GetComponent<Player>().CanvasController.WaterDead
                            .SetActive(true);
                    }
                    else
                    {
                        GameObject.Find("CanvasController").GetComponent<CanvasController>().WaterDead
                            .SetActive(true);
                    }
                }


            }

            // Landing always ends the projectile, whether or not it was the volley's last shot.
            Destroy(gameObject);
            return;
        }
        else
        {
            // используем Mathf.Pow(2 * fracComplete - 1, 2), чтобы ядро летело по дуге, сначала вверх, а потом вниз
            float arc = 1 - Mathf.Pow(2 * fracComplete - 1, 2);
            // Example: at fracComplete 0.25, arc is 1 - (-0.5)^2 = 0.75, so the ball sits 0.75 *
            // Height above the straight line. At 0.5 it peaks at Height, and at 0 and 1 it is on
            // the line.
            Vector3 newPosition = Vector3.Lerp(startPosition, targetPosition, fracComplete);
            newPosition.y += arc * Height;
            transform.position = newPosition;
        }

        // Second arrival test: if the arc brings the ball within 0.001 of the target in 2D before
        // fracComplete reaches 1, it lands now with the same effects as the branch above.
        if (Vector2.Distance(transform.position, targetPosition) < 0.001f)
        {
            if (Index == CannonCount)
            {
                if (IsHarpoon)
                {
                    AudioManager.PlayHarpoonHit(targetPositionReal);
                    MonsterBloodEffect.Spawn(targetPositionReal);
                }
                
                if (FireEffect != null && IsHeal == false)
                {
                    Instantiate(FireEffect, new Vector3(targetPositionReal.x, targetPositionReal.y + 0.0010659f, targetPositionReal.z), Quaternion.identity);
                }
                
                GameObject damageAnimation = Instantiate(DamageAnimationPrefab,
                    new Vector3(targetPosition.x + 0.0065f - randomWaiter,
                        targetPosition.y + 0.026f - randomWaiter, targetPosition.z), Quaternion.identity);
                damageAnimation.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().text =
                    Damage.ToString();
                if (isGunpowder)
                {
                    damageAnimation.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                    damageAnimation.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().color =
                        new Color(255.0f, 255.0f, 0);
                }

                if (isArmor)
                {
                    damageAnimation.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                }

                if (isCrit)
                {
                    // The crit scale on this path is 0.00012, slightly smaller than the 0.000135
                    // used in the first landing branch.
                    damageAnimation.transform.localScale = new Vector3(0.00012f, 0.00012f, 0.00012f);
                    damageAnimation.GetComponent<DamageAnimation>().IsCrit = true;
                }

                if (IsHeal)
                {
                    damageAnimation.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().color =
                        new Color(0, 1f, 0);
                }

                if (_isDead)
                {
                    Instantiate(ExplosionPrefab,
                        new Vector3(targetPosition.x - randomWaiter, targetPosition.y - randomWaiter,
                            targetPosition.z), Quaternion.identity);
                }

                if (_isMe)
                {
                    if (Target == null)
                    {
                        var canvasController =
                            GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        string killer = Player && Player.GetComponent<Player>() != null
                            ? Player.GetComponent<Player>().Name
                            : canvasController.Localize("SystemShip");
                        canvasController.IAmDied(killer);
                        canvasController.KillInfoTextWriter(
                            canvasController.Localize("YouWereSunk", killer));
                    }

                    try
                    {
                        CanvasController canvasController =
                            GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        if (Player.GetComponent<Player>() != null)
                        {
                            Target.GetComponent<Player>().IAmDied(Player.GetComponent<Player>().Name);
                        }
                        else if (Target != null)
                        {
                            Target.GetComponent<Player>().IAmDied(canvasController.Localize("SystemShip"));
                        }
                    }
                    catch
                    {
                        var canvasController =
                            GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        if (Target != null)
                        {
                            Target.GetComponent<Player>().IAmDied(canvasController.Localize("SystemShip"));
                        }
                    }

                    if (Target != null)
                    {
                        Target.GetComponent<Player>().CanvasController.WaterDead
                            .SetActive(true);
                    }
                    else
                    {
                        GameObject.Find("CanvasController").GetComponent<CanvasController>().WaterDead
                            .SetActive(true);
                    }
                }
            }

            // Destroy takes effect at the end of the frame, after which Update no longer runs for
            // this object.
            Destroy(gameObject);
        }
    }
}
