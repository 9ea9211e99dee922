/*
 * Runs a networked defence tower: the server picks the nearest valid enemy, applies damage, and
 * tells clients to spawn a cannonball. It also tracks hit points, death, repair and the upgrade
 * timer. State is held in Mirror SyncVars, and their hooks update sprite, name, health bar, fire
 * effect and upgrade animation on clients. Health changes are written to IslandMap as "Number:Hp"
 * strings. When a tower falls, IslandMap is told which fleet took it.
 */
using UnityEngine;
using Mirror;
using TMPro;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Globalization;

public class TowerController : NetworkBehaviour
{
    public GameObject ProjectilePrefab;
    public IslandController IslandController;

    [SyncVar]
    public IslandMap IslandMap;
    [SyncVar]
    public int FullHp;
    [SyncVar(hook = nameof(HpHook))]
    public int Hp;
    [SyncVar]
    public string Number;
    [SyncVar(hook = nameof(LevelHook))]
    public int Level;
    [SyncVar]
    public int UpgradeLevel;
    [SyncVar(hook = nameof(EndTimeHook))]
    public string UpgradeEndTime;
    [SyncVar]
    public System.DateTime LastDamageTime;

    public SpriteRenderer TowerSprite;
    public Image TowerHpIMG;
    public TextMeshProUGUI TowerNameTMP;
    public string KillerFleetTag;

    private System.DateTime LastRepairTime;
    public float fireCooldown;

    private float shootableDistance = 0.08f;
    public LayerMask Layer;

    public GameObject UpgradeAnim;
    public Sprite TowerDamageInfoSprite;
    public GameObject FireEffect;

    private bool CheckIfPlayerNearby()
    {
        // True when at least one client is observing this object; the attack loop does nothing
        // while it is false.
        return netIdentity.observers.Count > 0;
    }

    private Dictionary<int, string> TowerLevelNameDict = new Dictionary<int, string>()
    {
        {0,""},
        {1,"Meiner" },
        {2,"Idris" },
        {3,"Cadoc" },
        {4,"Cadoc" },
        {5,"Cadoc" }
    };

    public List<Sprite> TowerLevelSpriteDict = new List<Sprite>();

    /// <summary>
    /// On the server, FullHp comes from the tower features at the current Level. Child 0 and the
    /// collider are hidden at zero Hp, so a dead tower can't be seen or hit.
    /// </summary>
    private void Start()
    {
        if(isServer)
        {
            FullHp = IslandController.CanvasController.FleetController.TowerFeatures[Level].Hp;
        }
        if (Hp <= 0)
        {
            transform.GetChild(0).gameObject.SetActive(false);
            GetComponent<CapsuleCollider2D>().enabled = false;
        }
        else
        {
            transform.GetChild(0).gameObject.SetActive(true);
            GetComponent<CapsuleCollider2D>().enabled = true;
            float percentHp = (float)Hp / (float)FullHp;
            TowerHpIMG.fillAmount = percentHp;
            TowerNameTMP.text = "<color=#FFFF00>[" + IslandMap.Tag + "]</color> Tower - " + Number;
        }
        if(!isServer)
            name = "T" + Number;

        if (!isServer)
        {
            return;
        }

        // Backdating both timestamps by two minutes lets repair and the first damage notification
        // run without an initial wait.
        LastRepairTime = System.DateTime.UtcNow - System.TimeSpan.FromMinutes(2);
        LastDamageTime = System.DateTime.UtcNow - System.TimeSpan.FromMinutes(2);
        // The first shot comes no sooner than about five seconds after spawn. The 0.5 s polling
        // only checks whether firing is allowed.
        fireCooldown = 5;
        InvokeRepeating(nameof(AttackLogicRoutine), 0.5f, 0.5f);
    }

    void AttackLogicRoutine()
    {
        if (!CheckIfPlayerNearby())
            return;

        if (Hp > 0 && fireCooldown <= 0)
        {
            ExecuteTowerLogic();
        }
    }


    void Update()
    {
        // Cooldown runs only on the server and stops while the tower is dead.
        if (!isServer || Hp <= 0)
            return;

        if (fireCooldown > 0)
        {
            fireCooldown -= Time.deltaTime;
        }
    }

    void ExecuteTowerLogic()
    {
        // Searches within 0.08 world units on the configured layers.
        Collider2D[] playersInRange = Physics2D.OverlapCircleAll(transform.position, shootableDistance, Layer);
        if (playersInRange.Length == 0)
            return;

        GameObject closestEnemy = null;
        Player enemyPlayer = null;
        AttackSystem enemyAttackSystem = null;
        float closestDistanceSqr = Mathf.Infinity;

        foreach (Collider2D col in playersInRange)
        {
            // Skips the tower's own fleet, players without a fleet, admin-tagged players and the
            // ADM fleet. The closest of the rest is chosen by squared distance, and only those
            // with an AttackSystem can be chosen.
            if (!col.CompareTag("Enemy")) continue;
            if (!col.TryGetComponent(out Player p) || p.Hp <= 0) continue;
            if (p.tag == "Admin") continue;
            if (p.Fleet == "NOFLEET") continue;
            if (p.Fleet == "ADM") continue;
            if (p.Fleet == IslandMap.Tag) continue;

            Vector3 dir = (col.transform.position - transform.position);
            float distSqr = dir.sqrMagnitude;
            if (distSqr < closestDistanceSqr && col.TryGetComponent(out AttackSystem targetAttack))
            {
                closestDistanceSqr = distSqr;
                closestEnemy = col.gameObject;
                enemyPlayer = p;
                enemyAttackSystem = targetAttack;
            }
        }

        if (closestEnemy != null)
        {
            PerformAttack(closestEnemy, enemyPlayer, enemyAttackSystem);
        }
    }

    void PerformAttack(GameObject target, Player p, AttackSystem targetAttack)
    {
        // Armoured targets take 90% damage, truncated to int: 25 becomes 22.
        int DamageToEnemy = IslandController.CanvasController.FleetController.TowerFeatures[Level].Damage;
        if (targetAttack.isArmor)
            DamageToEnemy = (int)(DamageToEnemy * 0.9f);

        // Damage is applied on the server before clients are told to draw the shot.
        targetAttack.TakeDamageServer(target, gameObject, DamageToEnemy);
        FireContinue(target, DamageToEnemy);

        fireCooldown = 5;
    }
    [ClientRpc]
    void FireContinue(GameObject _target, int damage)
    {
        if (_target == null)
            return;

        GameObject projectile = Instantiate(ProjectilePrefab, transform.position, Quaternion.identity);
        CannonballMovement cannonball = projectile.GetComponent<CannonballMovement>();

        cannonball.Index = 0;
        cannonball.Damage = damage;
        cannonball.isGunpowder = false;
        cannonball.isArmor = _target.GetComponent<AttackSystem>().isArmor;
        cannonball.Speed = 0.065f;
        cannonball.Player = gameObject;
        cannonball.Target = _target;
    }
    public void HpHook(int oldValue, int newValue)
    {
        // Also runs through the accessor setter on the server.
        if (newValue <= 0)
        {
            transform.GetChild(0).gameObject.SetActive(false);
            GetComponent<CapsuleCollider2D>().enabled = false;
        }
        else
        {
            transform.GetChild(0).gameObject.SetActive(true);
            float percentHp = (float)Hp / (float)FullHp;
            TowerHpIMG.fillAmount = percentHp;
            GetComponent<CapsuleCollider2D>().enabled = true;
        }
        // The fire effect shows at or below a third of FullHp, using integer division: with FullHp
        // 100, Hp 33 shows fire. Zero Hp also shows it.
        if(Hp <= FullHp/3)
        {
            FireEffect.SetActive(true);
        }
        else
        {
            FireEffect.SetActive(false);
        }
    }

    public void LevelHook(int oldValue, int newValue)
    {
        // TowerLevelSpriteDict must have an entry for every level used. TowerLevelNameDict covers
        // keys 0 to 5, so any other level throws.
        TowerSprite.sprite = TowerLevelSpriteDict[newValue];
        TowerNameTMP.text = "<color=#FFFF00>[" + IslandMap.Tag + "]</color> " + TowerLevelNameDict[newValue] + " - " + Number;
    }

    [Server]
    public void TakeDamage(GameObject Target, int Damage)
    {
        // Hits on a dead tower are ignored, so death is handled once.
        if (Hp <= 0)
            return;
        Hp = Hp - Damage;
        IslandMap.UpdateJson(string.Format("{0}:{1}", Number, Hp));
        if(Hp <= 0)
        {
            // Only the first fleet to bring Hp to zero is credited. The death handling runs one
            // second later.
            if (KillerFleetTag == "" || KillerFleetTag == null)
            {
                KillerFleetTag = Target.GetComponent<Player>().Fleet;
                Hp = 0;
                Invoke("TowerDead", 1);
            }
        }
        // Island notifications are sent at most once per 30 seconds of damage.
        if ((DateTime.UtcNow-LastDamageTime).TotalSeconds >= 30)
        {
            LastDamageTime = DateTime.UtcNow;
            IslandMap.CheckNotification();
        }
    }

    [Server]
    public void TowerDead()
    {
        Level = 0;
        IslandMap.UpdateJson(Number + ":0");
        IslandMap.UpdateMapData("TowerHp" + Number, 0);
        IslandMap.UpdateMapData("TowerLevel" + Number, 0);
        // Number must be a plain integer, or int.Parse throws.
        IslandMap.UpdateMapDataLevel("TowerLevel" + Number, 0, int.Parse(Number));

        // With no killer fleet recorded, capture is given to "ADM".
        if (KillerFleetTag == null || KillerFleetTag.Trim() == "" || string.Empty.Equals(KillerFleetTag.Trim()))
            KillerFleetTag = "ADM";

        IslandMap.IslandCaptureControl(KillerFleetTag);
    }

    public bool ControlCanUpgrade()
    {
        if (UpgradeEndTime != null && UpgradeEndTime != "")
        {
            // Expects "dd-MM-yyyy HH:mm:ss" and compares it with UTC time. Any other format throws
            // FormatException. An empty end time means upgrading is allowed.
            var timeOfUpgrade = System.DateTime.ParseExact(UpgradeEndTime, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            var serverTime = System.DateTime.UtcNow;
            var _difference = serverTime - timeOfUpgrade;
            if (_difference.TotalSeconds > 0)
                return true;
            else
                return false;
        }
        return true;
    }

    public void SetTowerNameLocal()
    {
        TowerNameTMP.text = "<color=#FFFF00>[" + IslandMap.Tag + "]</color> Tower - " + Number;
    }

    public void RepairTower()
    {
        if (!isServer)
            return;
        // Heals only a damaged tower above level 0, two minutes after its last hit and at least 29
        // seconds after its last repair. The amount is capped at FullHp: with FullHp 1000, Hp 950
        // and a level rate of 100, it adds 50.
        if(Hp >= 0 && Hp < FullHp)
        {
            if ((System.DateTime.UtcNow - LastDamageTime).TotalMinutes >= 2) {
                if ((System.DateTime.UtcNow - LastRepairTime).TotalSeconds >= 29 && Level > 0)
                {
                    int repairPointPerLevel = IslandController.TowerRepairHpLevel[Level];
                    if (Hp + repairPointPerLevel > FullHp)
                        repairPointPerLevel = FullHp - Hp;
                    Hp = Hp + repairPointPerLevel;
                    IslandMap.UpdateJson(string.Format("{0}:{1}", Number, Hp));
                    LastRepairTime = System.DateTime.UtcNow;
                }
            }
        }
    }

    public void EndTimeHook(string oldValue, string newValue)
    {
        if (string.IsNullOrEmpty(newValue))
        {
            UpgradeAnim.SetActive(false);
            return;
        }
        // The upgrade animation shows while the end time is still ahead of UTC now.
        var timeOfUpgrade = System.DateTime.ParseExact(newValue, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        var serverTime = System.DateTime.UtcNow;
        if (timeOfUpgrade > serverTime)
            UpgradeAnim.SetActive(true);
        else
            UpgradeAnim.SetActive(false);
    }

    // SyncVar accessors (what Mirror's weaver generates)
    public IslandMap NetworkIslandMap { get => IslandMap; set => IslandMap = value; }
    public int NetworkFullHp { get => FullHp; set => FullHp = value; }
    /// <summary>
    /// These setters call the hook only when the value actually changes.
    /// </summary>
    public int NetworkHp { get => Hp; set { if (Hp == value) return; int old = Hp; Hp = value; HpHook(old, value); } }
    public string NetworkNumber { get => Number; set => Number = value; }
    public int NetworkLevel { get => Level; set { if (Level == value) return; int old = Level; Level = value; LevelHook(old, value); } }
    public int NetworkUpgradeLevel { get => UpgradeLevel; set => UpgradeLevel = value; }
    public string NetworkUpgradeEndTime { get => UpgradeEndTime; set { if (UpgradeEndTime == value) return; string old = UpgradeEndTime; UpgradeEndTime = value; EndTimeHook(old, value); } }
}
