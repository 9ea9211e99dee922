/*
 * Flies a visual-only projectile on a parabolic arc from its spawn point to a Target object, then
 * shows the hit feedback. Start records the start point and, for Index 0, whether the target was
 * already at zero Hp at launch. Update re-reads the target's position every frame so the arc
 * follows a moving target. On arrival it spawns the damage number, an explosion for dead targets,
 * and the death screen when the local player was sunk. Batch-mode instances destroy themselves at
 * once, and a timed DestroyMe removes a rocket that never arrives.
 */
using Mirror;
using TMPro;
using UnityEngine;

public class RocketMovement : MonoBehaviour
{
    public GameObject Player;
    public GameObject Target;
    public bool isGunpowder;
    public bool isArmor;
    public bool isCrit;
    /// <summary>
    /// Only written into the damage popup's text; this class changes no Hp.
    /// </summary>
    public int Damage;
    /// <summary>
    /// Only Index 0 samples target death and spawns popups, explosions and death screens; any other
    /// value just flies the arc and is destroyed.
    /// </summary>
    public int Index;

    private Vector3 startPosition;
    private Vector3 targetPosition;
    private Vector3 targetPositionReal;
    private float startTime;
    private float journeyLength;

    private bool _isMe;
    private bool _isDead;

    public bool IsHarpoon;
    #region Variables
    /// <summary>
    /// World units per second along the straight line; with the 7 second DestroyMe timer, a
    /// starting distance over 0.04 * 7 = 0.28 units is removed before arriving.
    /// </summary>
    private float Speed = 0.04f;
    /// <summary>
    /// The arc lift is heightOffset * Height, so the top of the arc sits 0.02 units above the
    /// straight line at progress 0.5.
    /// </summary>
    float Height = 0.02f; // Peak height of the rocket
    [UnityEngine.SerializeField]
    GameObject DamageAnimationPrefab;
    [UnityEngine.SerializeField]
    GameObject ExplosionPrefab;
    [UnityEngine.SerializeField]
    GameObject FireEffect;
    [UnityEngine.SerializeField]
    GameObject FireEffectCrit;

    #endregion
    void Awake()
    {
        // Headless builds show nothing, so the rocket removes itself before Start runs; Start,
        // Update and OnDestroy still check batch mode.
        if (Application.isBatchMode) { Destroy(gameObject); return; }
    }
    void Start()
    {
        if (Application.isBatchMode) return;

        startPosition = transform.position;
        // targetPosition drives the lerp and the popup placement, while targetPositionReal places
        // the fire effect; Update refreshes both together.
        targetPosition = new Vector3(Target.transform.position.x, Target.transform.position.y, Target.transform.position.z);
        targetPositionReal = new Vector3(Target.transform.position.x, Target.transform.position.y, Target.transform.position.z);
        startTime = Time.time;

        // Death is sampled once at launch: a target already at zero Hp gets the explosion on
        // arrival, and a local player target also gets the death screen.
        if (Index == 0)
        {
            Player player = Target.GetComponent<Player>();
            // An object carrying both NpcController and AdmiralController skips the npc branch and
            // is judged by the admiral branch.
            NpcController npc = Target.GetComponent<NpcController>();
            MonsterController monster = Target.GetComponent<MonsterController>();
            AdmiralController admiral = Target.GetComponent<AdmiralController>();
            TowerController tower = Target.GetComponent<TowerController>();

            if (player != null && player.Hp <= 0)
            {
                _isDead = true;
                if (NetworkClient.localPlayer.gameObject == Target) _isMe = true;
            }
            else if (npc != null && npc.Hp <= 0 && admiral == null)
            {
                _isDead = true;
            }
            else if (monster != null && monster.Hp <= 0)
            {
                _isDead = true;
            }
            else if (admiral != null && admiral.Hp <= 0)
            {
                _isDead = true;
            }
            else if (tower != null && tower.Hp <= 0)
            {
                _isDead = true;
            }
        }
        // Fixed at launch although targetPosition keeps moving, so arrival takes journeyLength /
        // Speed seconds, e.g. 0.1 / 0.04 = 2.5 s.
        journeyLength = Vector3.Distance(startPosition, targetPosition);

        // Fallback removal if arrival never happens; OnDestroy cancels the pending call when the
        // rocket goes earlier.
        Invoke("DestroyMe", 7.0f);
    }
    void DestroyMe()
    {
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        if (Application.isBatchMode) return;
        CancelInvoke("DestroyMe");
    }
    void Update()
    {
        if (Application.isBatchMode) return;
        if (Target != null)
        {
            // While the target exists the endpoint follows it; once it is destroyed the last known
            // position is kept.
            targetPosition = new Vector3(Target.transform.position.x, Target.transform.position.y, Target.transform.position.z);
            targetPositionReal = new Vector3(Target.transform.position.x, Target.transform.position.y, Target.transform.position.z);
        }
        float elapsedTime = Time.time - startTime;
        float progress = (elapsedTime * Speed) / journeyLength;

        if (progress >= 1.0f)
        {
            // Destroy the rocket or perform an action when it reaches the target
            if (Index == 0)
            {
                // The popup sits 0.0065 right of and 0.026 above the impact; its first child holds
                // the number, and that child's second child is the armor marker.
                var _damageAnimation = Instantiate(DamageAnimationPrefab, new Vector3(targetPosition.x + 0.0065f, targetPosition.y + 0.026f, targetPosition.z), Quaternion.identity);
                _damageAnimation.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().text = Damage.ToString();
                if (isArmor)
                {
                    _damageAnimation.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                }
                if (_isDead)
                {
                    Instantiate(ExplosionPrefab, new Vector3(targetPosition.x, targetPosition.y, targetPosition.z), Quaternion.identity);
                }
                if (_isMe)
                {
                    // With the target object already gone, the death goes to the scene's
                    // CanvasController under the localized SystemShip name.
                    if (Player && Target == null)
                    {
                        CanvasController cc = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        cc.IAmDied(cc.Localize("SystemShip"));
                    }
                    // The shooter's Player name is credited as the killer; a shooter without a
                    // Player component is reported as SystemShip.
                    try
                    {
                        CanvasController cc = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        if (Player.GetComponent<Player>() != null)
                        {
                            Target.GetComponent<Player>().IAmDied(Player.GetComponent<Player>().Name);
                        }
                        else if (Target != null)
                        {
                            Target.GetComponent<Player>().IAmDied(cc.Localize("SystemShip"));
                        }
                    }
                    catch
                    {
                        // Any exception in the attribution above falls back to crediting
                        // SystemShip, if the target still exists.
                        CanvasController cc = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        if (Target != null)
                        {
                            Target.GetComponent<Player>().IAmDied(cc.Localize("SystemShip"));
                        }
                    }
                    // WaterDead is shown through the target's own CanvasController, or the scene's
                    // one when the target is gone.
                    if (Target != null)
                    {
                        Target.GetComponent<Player>().CanvasController.WaterDead.SetActive(true);
                    }
                    else
                    {
                        CanvasController cc = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                        cc.WaterDead.SetActive(true);
                    }
                }
            }
            Destroy(gameObject);
        }
        else
        {
            // Calculate the height using a parabola for a smooth arc
            float heightOffset = 1 - Mathf.Pow(2 * progress - 1, 2);  // Parabola equation: 1 - (2x - 1)^2
            // Example: at progress 0.25 the offset is 1 - (-0.5)^2 = 0.75, lifting the rocket
            // 0.015 above the straight line; both ends get 0.
            Vector3 currentPosition = Vector3.Lerp(startPosition, targetPosition, progress);  // Interpolate the position
            currentPosition.y += heightOffset * Height;  // Adjust the height based on the parabola

            transform.position = currentPosition;  // Move the rocket

            // Early arrival for an arc that lands within 0.001 of the target before progress
            // reaches 1; this path also spawns the fire effect.
            if (Vector3.Distance(transform.position, targetPosition) < 0.001f)
            {
                if (Index == 0)
                {
                    if (FireEffect != null)
                    {
                        Instantiate(FireEffect, new Vector3(targetPositionReal.x, targetPositionReal.y + 0.0010659f, targetPositionReal.z), Quaternion.identity);
                    }
                    var _damageAnimation = Instantiate(DamageAnimationPrefab, new Vector3(targetPosition.x + 0.0065f, targetPosition.y + 0.026f, targetPosition.z), Quaternion.identity);
                    _damageAnimation.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().text = Damage.ToString();
                    if (isArmor)
                    {
                        _damageAnimation.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                    }
                    if (_isDead)
                    {
                        Instantiate(ExplosionPrefab, new Vector3(targetPosition.x, targetPosition.y, targetPosition.z), Quaternion.identity);
                    }
                    if (_isMe)
                    {
                        if (Player && Target == null)
                        {
                            CanvasController cc = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                            cc.IAmDied(cc.Localize("SystemShip"));
                            // Only this early-arrival path writes the YouWereSunk kill info line.
                            cc.KillInfoTextWriter(cc.Localize("YouWereSunk", cc.Localize("SystemShip")));
                        }
                        try
                        {
                            CanvasController cc = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                            if (Player.GetComponent<Player>() != null)
                            {
                                Target.GetComponent<Player>().IAmDied(Player.GetComponent<Player>().Name);
                            }
                            else if (Target != null)
                            {
                                Target.GetComponent<Player>().IAmDied(cc.Localize("SystemShip"));
                            }
                        }
                        catch
                        {
                            CanvasController cc = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                            if (Target != null)
                            {
                                Target.GetComponent<Player>().IAmDied(cc.Localize("SystemShip"));
                            }
                        }
                        if (Target != null)
                        {
                            Target.GetComponent<Player>().CanvasController.WaterDead.SetActive(true);
                        }
                        else
                        {
                            CanvasController cc = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                            cc.WaterDead.SetActive(true);
                        }
                    }
                }
                Destroy(gameObject);
            }
        }
    }
}
