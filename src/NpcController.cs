/*
 * Runs an NPC ship's health, retaliation and respawn cycle across server and clients with Mirror.
 * On the server, TakeDamage lowers the synced Hp, makes the attacker the target and opens an
 * 8-second combat window. During that window Update fires back through Fire whenever the cooldown
 * has run out and the target is in range; the hit lands on the server, and FireContinue replays a
 * projectile and a facing sprite on clients. At zero Hp the credited shooter gets the prizes, then
 * Respawn and Setter restore the NPC after 1.5 s and a further 1 s.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NpcController : NetworkBehaviour
{
    public NpcData NpcData;
    private NpcSpawnSystem npcSpawnSystem;
    private EventSpawnSystem eventSpawnSystem;
    [SerializeField] private Image HpIMG;
    [SerializeField] private TextMeshProUGUI NameTMP;
    public NpcMovementController NpcMovementController;
    [SerializeField] private NpcMovementController2 NpcMovementController2;
    public GameObject ProjectilePrefab;
    private float shootableDistance; // Saldýrý mesafesi
    private GameObject _target;
    private bool _inInvoke;
    private float shootTimer;
    public bool PVENPC;
    private int _lastShooterId;
    /// <summary>
    /// Starts far in the past, so any elapsed-time comparison against it already exceeds the
    /// 15-second hold on kill credit.
    /// </summary>
    private DateTime _lastShooterTime = DateTime.UtcNow - TimeSpan.FromDays(10);
    private GameObject _lastShooterObject;
    /// <summary>
    /// Keeps TakeDamage out of the death path from the moment Hp reaches zero until Setter revives
    /// the NPC.
    /// </summary>
    public bool isDead;
    
    /// <summary>
    /// Written only on the server; Mirror calls HpHook on clients when a new value arrives, which
    /// keeps the bar and the sprite variant current.
    /// </summary>
    [SyncVar(hook = nameof(HpHook))]
    public int Hp;
    /// <summary>
    /// Not synced, so each side fills it from NpcData; it sets both the bar ratio and the
    /// low-health threshold of FullHp / 3.
    /// </summary>
    public int FullHp;
    public string Name;

    public void UpdateHpVisual()
    {
        // Falls back to NpcData while FullHp is still unset, so OnStartClient or the hook can draw
        // the bar before Start has run.
        if (FullHp <= 0 && NpcData != null)
        {
            FullHp = NpcData.NpcHp;
        }

        if (FullHp > 0 && HpIMG != null)
        {
            // Example: Hp 25 of FullHp 100 gives a quarter-filled bar, tinted three quarters red
            // and one quarter green.
            HpIMG.fillAmount = Mathf.Clamp01((float)Hp / FullHp);
            HpIMG.color = Color.Lerp(Color.red, Color.green, (float)Hp / FullHp);
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        UpdateHpVisual();
    }

    #region NetworkServer

    void Start()
    {
        Name = NpcData.NpcName;
        FullHp = NpcData.NpcHp;
        if (isServer)
        {
            // Sadece sunucu áalýţýyorsa çalýţacak kodlar
            Hp = NpcData.NpcHp;
            // Range and the spawn systems used by Respawn are needed only on the server, so
            // clients leave them unset.
            shootableDistance = NpcData.NpcRange;
            npcSpawnSystem = FindAnyObjectByType<NpcSpawnSystem>();
            eventSpawnSystem = FindAnyObjectByType<EventSpawnSystem>();
        }
        
        NameTMP.text = NpcData.NpcName;
        UpdateHpVisual();
    }

    private void Update()
    {
        if (!isServer)
        {
            return;
        }

        // The cooldown keeps counting down outside combat, so the first shot of a new fight can go
        // out at once.
        shootTimer -= Time.deltaTime;
        // Firing needs an open combat window from TakeDamage, a known target, a live NPC and an
        // expired cooldown.
        if (!_inInvoke || _target == null || Hp <= 0 || shootTimer > 0)
        {
            return;
        }

        if (Vector2.Distance(transform.position, _target.transform.position) <= shootableDistance)
        {
            Fire();
        }
    }

    [Server]
    private void Fire()
    {
        // 6.25 seconds between shots.
        shootTimer = 6.25f;
        int damage = NpcData.NpcDamage;
        if (_target.GetComponent<AttackSystem>().isArmor)
        {
            // Integer maths: 40 becomes 38, but damage below 20 loses nothing, because 19 * 5 /
            // 100 is 0.
            damage = damage - (damage * 5 / 100);
        }
        // Damage lands here on the server; the projectile spawned by FireContinue carries the same
        // value to clients.
        _target.GetComponent<AttackSystem>().TakeDamageServer(_target, gameObject, damage);
        FireContinue(_target, damage);
    }

    /// <summary>
    /// Maps an angle to the diagonal of its 90-degree quadrant rather than to the nearest diagonal:
    /// -30 becomes 330 and returns 315, and 89 returns 45. Adding 360 first brings Atan2 results as
    /// low as -180 into range for %.
    /// </summary>
    float RoundToNearestAngle(float angle)
    {
        angle = (angle + 360) % 360;

        if (angle >= 0 && angle < 90)
        {
            return 45;
        }
        else if (angle >= 90 && angle < 180)
        {
            return 135;
        }
        else if (angle >= 180 && angle < 270)
        {
            return 225;
        }
        return 315;
    }
    #endregion NetworkServer

    #region ClientAndServer
    /// <summary>
    /// Sent by the server and run on each client, so each one spawns its own projectile; the
    /// parameter shadows the field, and the early return covers a null target.
    /// </summary>
    [ClientRpc]
    private void FireContinue(GameObject _target, int damage)
    {
        if (_target == null)
        {
            return;
        }

        var projectile = Instantiate(ProjectilePrefab, transform.position, Quaternion.identity);
        CannonballMovement cm = projectile.GetComponent<CannonballMovement>();
        cm.Index = 0;
        cm.Damage = damage;
        cm.isGunpowder = false;
        cm.isArmor = _target.GetComponent<AttackSystem>().isArmor;
        cm.Speed = 0.045f;
        cm.Player = gameObject;
        cm.Target = _target;
        // The vector points from the target to the NPC, so the angle is the NPC's bearing as seen
        // from the target.
        Vector2 direction = transform.position - _target.transform.position;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        var index2 = RoundToNearestAngle((float)angle);
        
        // The facing sprite changes only while the NPC stands within 0.1 of its destination.
        if (Vector2.Distance(NpcMovementController.destination, transform.position) <= 0.1f)
        {
            int index = 0;
            int index2_1 = 0;

            // Each diagonal gives a pair of sprite indexes, one chosen at random and the other
            // kept as the alternative: 315 and 135 give 1 or 3, and 45 and 225 give 0 or 2.
            if (index2 == 315)
            {
                index = UnityEngine.Random.Range(0, 2) == 0 ? 1 : 3;
                index2_1 = index == 1 ? 3 : 1;
            }
            else if (index2 == 225)
            {
                index = UnityEngine.Random.Range(0, 2) == 0 ? 0 : 2;
                index2_1 = index == 0 ? 2 : 0;
            }
            else if (index2 == 135)
            {
                index = UnityEngine.Random.Range(0, 2) == 0 ? 1 : 3;
                index2_1 = index == 1 ? 3 : 1;
            }
            else if (index2 == 45)
            {
                index = UnityEngine.Random.Range(0, 2) == 0 ? 0 : 2;
                index2_1 = index == 0 ? 2 : 0;
            }
            
            // Below a third of full Hp the same facings come from the low-health half, indexes 4
            // to 7; with FullHp 100 that means Hp 32 or less.
            if (Hp < (FullHp / 3))
            {
                index += 4;
                index2_1 += 4;
            }
            
            // The sprite is replaced only when it is neither candidate, so a ship already showing
            // one of the pair keeps it and doesn't flip at random on each shot.
            if (NpcMovementController2._spriteRenderer.sprite != NpcData.NpcSpriteList[index] && NpcMovementController2._spriteRenderer.sprite != NpcData.NpcSpriteList[index2_1])
            {
                NpcMovementController2._spriteRenderer.sprite = NpcData.NpcSpriteList[index];
                NpcMovementController2._lastIndex = index;
            }
        }
    }

    /// <summary>
    /// Moves _lastIndex into the normal or low-health half of the sprite list only when it sits in
    /// the wrong half, so repeated hits never push it past 7.
    /// </summary>
    public void HpHook(int oldValue, int newValue)
    {
        UpdateHpVisual();
        
        if (newValue < FullHp / 3)
        {
            // Sadece sprite deđiţtirme iţlemi yaptýrýlacak
            if (NpcMovementController2._lastIndex < 4)
            {
                NpcMovementController2._lastIndex += 4;
                NpcMovementController2._spriteRenderer.sprite =
                    NpcMovementController2.SpriteList[NpcMovementController2._lastIndex];
            }
        }
        else
        {
            if (NpcMovementController2._lastIndex >= 4)
            {
                NpcMovementController2._lastIndex -= 4;
                NpcMovementController2._spriteRenderer.sprite =
                    NpcMovementController2.SpriteList[NpcMovementController2._lastIndex];
            }
        }

        // The minimap marker hides only at exactly 0 Hp, which TakeDamage sets on death.
        NpcMinimapSpriteRenderer.enabled = newValue != 0;
    }
    #endregion ClientAndServer
    
    #region ServerOnly

    [SerializeField] private SpriteRenderer NpcMinimapSpriteRenderer;
    
    [Server]
    public void TakeDamage(GameObject Target,int Damage)
    {
        // Hits on a dead NPC are ignored until Setter revives it.
        if (Hp <= 0 || isDead)
        {
            return;
        }
        
        Hp = Hp - Damage;
        // Each hit halts wandering and retargets, so the NPC fires at the latest attacker.
        NpcMovementController.isStopped = true;
        _target = Target;
        
        // PVE kill credit: the first attacker holds it, and each hit from the holder refreshes it.
        // Another player takes it over only after 15 s without a hit from the holder; for example,
        // A hits at 0 s, B's hit at 10 s leaves the credit with A, and B's hit at 26 s takes it.
        // Targets need a Player component here.
        if (PVENPC)
        {
            if (_lastShooterId == 0)
            {
                _lastShooterId = Target.GetComponent<Player>().Id;
                _lastShooterTime = DateTime.UtcNow;
                _lastShooterObject = Target;
            }

            if (_lastShooterId == Target.GetComponent<Player>().Id)
            {
                _lastShooterTime = DateTime.UtcNow;
                _lastShooterObject = Target;
            }
            else if ((DateTime.UtcNow - _lastShooterTime).TotalSeconds > 15)
            {
                _lastShooterId = Target.GetComponent<Player>().Id;
                _lastShooterTime = DateTime.UtcNow;
                _lastShooterObject = Target;
            }
        }

        if (Hp <= 0)
        {
            if (isDead)
            {
                return;
            }

            isDead = true;
            CancelInvoke(nameof(MoveChecker));
            Hp = 0;
            // Outside PVE, credit goes to the hit that finished the NPC.
            if (PVENPC == false)
            {
                _lastShooterObject = Target;
            }

            if (_lastShooterObject != null)
            {
                AttackSystem AS = _lastShooterObject.GetComponent<AttackSystem>();
                var ident = _lastShooterObject.GetComponent<NetworkIdentity>();
                // Prizes go to the credited shooter's own client connection.
                AS.PrizeDisplay(ident.connectionToClient, NpcData.NpcPrizeKeysList, NpcData.NpcPrizeValuesList);
            }
            Invoke(nameof(Respawn), 1.5f);
        }
        else
        {
            // Restarting the 8-second timer on each hit keeps the NPC stopped and retaliating
            // until 8 s after the last hit.
            CancelInvoke(nameof(MoveChecker));
            Invoke(nameof(MoveChecker), 8f);
            _inInvoke = true;
        }
    }

    [Server]
    private void Respawn()
    {
        if (gameObject.tag == "EventNpc")
        {
            eventSpawnSystem.RespawnNpc(gameObject, NpcData.NpcMap, true);
        }
        else
        {
            npcSpawnSystem.RespawnNpc(gameObject,NpcData.NpcMap,true);
        }

        Invoke(nameof(Setter),1f);
    }

    [Server]
    private void Setter()
    {
        Hp = FullHp;
        _inInvoke = false;
        shootTimer = 0;
        isDead = false;
        _lastShooterId = 0;
        _lastShooterObject = null;
        
        NpcMovementController.isStopped = true;
        NpcMovementController.IdleBeforeNextMoveCaller();
    }
    #endregion ServerOnly

    #region MonoBehaviours

    /// <summary>
    /// Closes the combat window opened by TakeDamage and lets the NPC wander again.
    /// </summary>
    private void MoveChecker()
    {
        _inInvoke = false;
        NpcMovementController.isStopped = false;
    }

    #endregion MonoBehaviours
}
