/*
 * Runs a networked NPC that fights back when hit. The server tracks its health and the damage each
 * player deals. After any hit it stops moving and fires at a nearby player every four seconds,
 * until eight seconds pass without further damage. Shots apply damage on the server, then a client
 * RPC spawns a visual cannonball and may turn the NPC's sprite toward the target. On death the
 * server splits item prizes by damage share, awards a last-hit prize, then destroys the NPC or,
 * for event NPCs, respawns and resets it.
 */
using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdmiralController : NetworkBehaviour
{
    public NpcData NpcData;
    public GameObject ProjectilePrefab;
    
    /// <summary>
    /// Server code writes it through NetworkHp, which also runs HpHook on the server; clients get
    /// the hook from Mirror's SyncVar.
    /// </summary>
    [SyncVar(hook = nameof(HpHook))] public int Hp;
    public int FullHp;
    public string Name;
    [SerializeField] private Image HpIMG;
    [SerializeField] private TextMeshProUGUI NameTMP;
    [SerializeField] private NpcMovementController NpcMovementController;
    [SerializeField] private NpcMovementController2 NpcMovementController2;
    
    public bool IsEventNpc;
    
    private float shootableDistance;
    private GameObject _target;
    public DateTime _lastTookDamage;
    private bool canFire = true;
    /// <summary>
    /// True during the retaliation window opened by TakeDamage; while set, Update fires whenever
    /// the cooldown allows, and MoveChecker clears it.
    /// </summary>
    private bool _inInvoke;
    /// <summary>
    /// Seconds until the next shot; Fire sets it to 4 and Update counts it down to 0.
    /// </summary>
    private float shootTimer;
    private Color darkGreen = new Color(0f, 0.55f, 0f);

    private bool isDead;

    /// <summary>
    /// Cumulative damage per player Id since spawn or the last Setter reset; GivePrizes turns it
    /// into each player's share.
    /// </summary>
    private Dictionary<int, int> PlayerIdDamage = new();
    
    private EventSpawnSystem eventSpawnSystem;

    public LayerMask Layer;
    
    
    void Start()
    {
        Name = NpcData.NpcName;
        FullHp = NpcData.NpcHp;
        // Health, range and the event spawner are used only by server-side combat; clients get Hp
        // through the SyncVar.
        if (isServer)
        {
            NetworkHp = NpcData.NpcHp;
            shootableDistance = NpcData.NpcRange;
            _lastTookDamage = DateTime.UtcNow;
            if (IsEventNpc)
            {
                eventSpawnSystem = FindAnyObjectByType<EventSpawnSystem>();
            }
        }

        NameTMP.text = NpcData.NpcName;
        UpdateHpVisual();
    }
    
    public void UpdateHpVisual()
    {
        // Guard: if FullHp is zero, try to read from NpcData so UI won't divide by zero
        if (FullHp <= 0 && NpcData != null)
        {
            FullHp = NpcData.NpcHp;
        }

        if (FullHp > 0 && HpIMG != null)
        {
            // Hp 50 of FullHp 100 gives half fill and a colour midway between red and green.
            HpIMG.fillAmount = Mathf.Clamp01((float)Hp / FullHp);
            HpIMG.color = Color.Lerp(Color.red, Color.green, (float)Hp / FullHp);
        }
    }
    
    public override void OnStartClient()
    {
        base.OnStartClient();
        // Redraws the bar from the Hp the client received when the object spawned.
        UpdateHpVisual();
    }

    private void Update()
    {
        if (!isServer) return;

        if (_inInvoke && canFire && Hp > 0) Fire();
        
        shootTimer -= Time.deltaTime;
        if (shootTimer <= 0)
        {
            canFire = true;
            shootTimer = 0;
        }
    }

    [Server]
    private void Fire()
    {
        // The cooldown starts before the search, so a scan that finds nobody still waits four
        // seconds before retrying.
        canFire = false;
        shootTimer = 4f;
        _target = null;
        Collider2D[] _detectedTargets =
            Physics2D.OverlapCircleAll(transform.position, shootableDistance, Layer);
        if (_detectedTargets.Length == 0) return;
        
        float closestDistance = Mathf.Infinity;
        
        // Any finite squared distance is below Infinity and the loop breaks at once, so the first
        // collider in the array that is tagged Enemy and has a Player becomes the target.
        foreach (Collider2D _detectedTarget in _detectedTargets)
        {
            if (_detectedTarget.CompareTag("Enemy") && _detectedTarget.TryGetComponent(out Player _))
            {
                if ((_detectedTarget.transform.position - transform.position).sqrMagnitude < closestDistance)
                {
                    _target = _detectedTarget.gameObject;
                    break;
                }
            }
        }
        if (_target == null) return;

        int damage = NpcData.NpcDamage; 

        if (_target.GetComponent<AttackSystem>().isArmor)
        {
            // Integer maths trims five percent, rounded down: 100 becomes 95, while 19 stays 19
            // because 95 / 100 is 0.
            damage -= damage * 5 / 100;
        }
        
        // Damage is applied here on the server; FireContinue only draws the shot on clients.
        _target.GetComponent<AttackSystem>().TakeDamageServer(_target, gameObject, damage);
        FireContinue(_target, damage);
    }

    private float RoundToNearestAngle(float angle)
    {
        // Atan2 gives -180 to 180, so adding 360 before the modulo yields 0 to 360; the result is
        // that quadrant's diagonal, e.g. -30 becomes 330 and returns 315.
        angle = (angle + 360) % 360;

        if (angle >= 0 && angle < 90)
            return 45;
        else if (angle >= 90 && angle < 180)
            return 135;
        else if (angle >= 180 && angle < 270)
            return 225;
        else
            return 315;
    }
    
    [ClientRpc]
    private void FireContinue(GameObject _target, int damage)
    {
        if (_target == null) return;
        GameObject _missile2 = Instantiate(ProjectilePrefab, transform.position, Quaternion.identity);
        _missile2.GetComponent<CannonballMovement>().Index = 0;
        _missile2.GetComponent<CannonballMovement>().Damage = damage;
        _missile2.GetComponent<CannonballMovement>().isGunpowder = false;
        _missile2.GetComponent<CannonballMovement>().isArmor = _target.GetComponent<AttackSystem>().isArmor;
        _missile2.GetComponent<CannonballMovement>().Speed = .045f;
        _missile2.GetComponent<CannonballMovement>().Player = gameObject;
        _missile2.GetComponent<CannonballMovement>().Target = _target;

        // The vector points from the target to this NPC; the quadrant of its angle picks which
        // pair of facing sprites to use.
        Vector2 direction = transform.position - _target.transform.position;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        float roundedAngle = RoundToNearestAngle(angle);
        
        // The sprite changes only once the NPC is within 0.1 units of its movement destination.
        if (Vector2.Distance(NpcMovementController.destination,transform.position) <= 0.1f)
        {
            int index = 0;
            int index2 = 0;
            // Angles 315 and 135 pick randomly between sprites 1 and 3, angles 225 and 45 between
            // 0 and 2; index2 holds the other sprite of the pair.
            if (roundedAngle == 315)
            {
                index = UnityEngine.Random.Range(0, 2) == 0 ? 1 : 3;
                index2 = index == 1 ? 3 : 1;
            }
            else if (roundedAngle == 225)
            {
                index = UnityEngine.Random.Range(0, 2) == 0 ? 0 : 2;
                index2 = index == 0 ? 2 : 0;
            }
            else if (roundedAngle == 135)
            {
                index = UnityEngine.Random.Range(0, 2) == 0 ? 1 : 3;
                index2 = index == 1 ? 3 : 1;
            }
            else if (roundedAngle == 45)
            {
                index = UnityEngine.Random.Range(0, 2) == 0 ? 0 : 2;
                index2 = index == 0 ? 2 : 0;
            }
            
            // Below a third of FullHp both candidates shift into the damaged set, 4 to 7, using
            // the same integer threshold as HpHook.
            if (Hp < FullHp /3)
            {
                index += 4;
                index2 += 4;
            }

            // If the current sprite is already either candidate it is kept, so the NPC does not
            // flip between them on each shot.
            if (NpcMovementController2._spriteRenderer.sprite != NpcData.NpcSpriteList[index] && NpcMovementController2._spriteRenderer.sprite != NpcData.NpcSpriteList[index2])
            {
                NpcMovementController2._spriteRenderer.sprite = NpcData.NpcSpriteList[index];
                NpcMovementController2._lastIndex = index;
            }
        }
    }

    public void HpHook(int oldValue, int newValue)
    {
        UpdateHpVisual();

        // FullHp / 3 is integer division: with FullHp 100 the threshold is 33, so Hp 32 swaps to
        // the damaged sprite at _lastIndex + 4 and Hp 33 swaps back; the checks keep _lastIndex
        // within 0 to 3 or 4 to 7.
        if (newValue < FullHp / 3)
        {
            if (NpcMovementController2._lastIndex < 4)
            {
                NpcMovementController2._lastIndex +=4;
                NpcMovementController2._spriteRenderer.sprite
                    = NpcMovementController2.SpriteList[NpcMovementController2._lastIndex];
            }
        }
        else
        {
            if (NpcMovementController2._lastIndex >= 4)
            {
                NpcMovementController2._lastIndex -=4;
                NpcMovementController2._spriteRenderer.sprite
                    = NpcMovementController2.SpriteList[NpcMovementController2._lastIndex];
            }
        }
    }

    [Server]
    public void TakeDamage(GameObject Target, int Damage)
    {
        // Hits after death are ignored, so prizes and the removal timer are set up only once.
        if (Hp <= 0 || isDead) return;
        
        NetworkHp = Hp - Damage;
        NpcMovementController.NetworkisStopped = true; //Hasar alır almaz yerinde duracak
        // Damage is recorded before the death check, so the killing blow counts toward the
        // killer's prize share.
        AddPlayerToDict(Target, Damage);
        if (Hp <= 0)
        {
            if (isDead) return; // Tekrar ölmesini engeller
            isDead = true; // Ölürse sadece 1 kez ölsün diye
            
            // MoveChecker, Respawn, Destroyer and Setter are called by name through Invoke, so
            // renaming any of them breaks this timing.
            CancelInvoke("MoveChecker");
            // An overkill hit leaves Hp negative; this sets the synced value to 0.
            NetworkHp = 0;
            try
            {
                GivePrizes();
                GiveLastHitPrize(Target);
            }
            catch{}
            _inInvoke = false;
            
            if (IsEventNpc)
            {
                Invoke("Respawn", 1.5F);
            }
            else {
                Invoke("Destroyer", 1f);
            }
            return;
        }

        // Each hit restarts the eight-second window, so the NPC stays stopped and firing until
        // eight seconds pass without damage.
        CancelInvoke("MoveChecker");
        Invoke("MoveChecker", 8f);
        _inInvoke = true;
    }

    [Server]
    public void Destroyer()
    {
        Destroy(gameObject);
    }

    [Server]
    private void Respawn()
    {
        if(gameObject.tag == "EventNpc")
        {
            eventSpawnSystem.RespawnNpc(gameObject, NpcData.NpcMap, true);
        }
        else
        {
            eventSpawnSystem.RespawnNpc(gameObject, NpcData.NpcMap, true);
        }
        // Setter runs one second after the respawn call, 2.5 seconds after death in total.
        Invoke("Setter", 1f);
    }

    [Server]
    private void Setter()
    {
        // Clearing damage, restoring Hp and clearing isDead start a fresh fight; shootTimer 0 lets
        // the next retaliation fire at once.
        PlayerIdDamage.Clear();
        NetworkHp = FullHp;
        _inInvoke = false;
        shootTimer = 0;
        isDead = false;
        NpcMovementController.NetworkisStopped = true; // Tekrar biraz durup sonra gidecek

        NpcMovementController.IdleBeforeNextMoveCaller();
    }
    
    [Server]
    private void AddPlayerToDict(GameObject player, int damage)
    {
        // Keyed by the Player component's Id, which GivePrizes later turns back into the object
        // name "P" plus that Id.
        int id = player.GetComponent<Player>().Id;
        if (PlayerIdDamage.ContainsKey(id))
        {
            PlayerIdDamage[id] += damage;
        }
        else
        {
            PlayerIdDamage.Add(id, damage);
        }
    }

    [Server]
    private void GiveLastHitPrize(GameObject target)
    {
        // Skips both the announcement and the prize when either list is empty.
        if (NpcData.NpcLastHitPrizeKeysList.Count == 0 || NpcData.NpcLastHitPrizeValuesList.Count == 0) return;
        LastHitAnnouncement(target.GetComponent<Player>().Name, "Ice Pearl");
        target.GetComponent<AttackSystem>().GetAdmiralLastHitPrize(target.GetComponent<NetworkIdentity>().
                connectionToClient,NpcData.NpcLastHitPrizeKeysList,NpcData.NpcLastHitPrizeValuesList, NpcData.NpcName);
    }

    [Server]
    private void GivePrizes()
    {
        var itemKeys = NpcData.NpcPrizeKeysList;

        foreach (var entry in PlayerIdDamage)
        {
            int playerId = entry.Key;
            int damageDealt = entry.Value;

            // Players are looked up by object name; one who is gone, lacks an AttackSystem or has
            // no client connection gets nothing.
            GameObject player = GameObject.Find("P" + playerId);
            if (player == null) continue;

            var attackSystem = player.GetComponent<AttackSystem>();
            if (attackSystem == null) continue;

            // The share is damage over full NPC HP, and each quantity is floored: 250 of 1000 HP
            // gives 0.25, so a base of 10 pays 2.
            float damagePercent = (float)damageDealt / NpcData.NpcHp;

            // Item Ödülleri
            List<int> itemValues = new();

            foreach (var baseItemQty in NpcData.NpcPrizeValuesList)
            {
                int adjustedQty = Mathf.FloorToInt(baseItemQty * damagePercent);
                itemValues.Add(adjustedQty);
            }

            var conn = player.GetComponent<NetworkIdentity>().connectionToClient;
            if (conn != null)
            {
                attackSystem.GetAdmiralPrize(conn, itemKeys, itemValues);
            }
        }
    }

    private void MoveChecker()
    {
        _inInvoke = false;
        // Ends the retaliation window and lets the movement controller move again.
        NpcMovementController.NetworkisStopped = false;
    }

    [ClientRpc]
    public void LastHitAnnouncement(string playerName, string npcName)
    {
        // Runs on every client; the text is localized under LastHitPrize with the player and prize
        // names, then coloured yellow.
        var canvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
        canvasController.KillInfoTextWriter($"<color=#FFFF00>{canvasController.Localize("LastHitPrize", playerName, npcName)}</color>");
    }

    // SyncVar accessors (what Mirror's weaver generates)
    public int NetworkHp { get => Hp; set { if (Hp == value) return; int old = Hp; Hp = value; HpHook(old, value); } }
}
