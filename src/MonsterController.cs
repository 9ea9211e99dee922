/*
 * Keeps a server-side hit-point pool for a killable NPC and mirrors it to clients through a hooked
 * SyncVar that redraws the health bar. TakeDamage lowers Hp and, for PVE NPCs, tracks a kill owner
 * that another attacker can take only after 15 seconds without hits from the current owner. On
 * death it sends the prize to the rewarded player's connection and, after 1.2 s, hands the object
 * to NpcSpawnSystem. One second after that, it restores Hp and clears the death and ownership
 * state.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MonsterController : NetworkBehaviour
{
    public NpcData NpcData;
    [SyncVar(hook = nameof(HpHook))] public int Hp;
    public int FullHp;
    public string Name;
    [SerializeField] private Image HpIMG;
    [SerializeField] TextMeshProUGUI NameTMP;
    NpcSpawnSystem npcSpawnSystem;
    public GameObject _target;
    public bool PVENPC;
    int _lastShooterId;
    GameObject _lastShooterObject;
    public bool isDead;
    public Sprite DamageInfoSprite;
    Color darkGreen = new Color(0f, 0.55f, 0f);
    /// <summary>
    /// Starts ten days in the past, so any elapsed-time check against it exceeds the 15-second
    /// takeover window.
    /// </summary>
    System.DateTime _lastShooterTime = System.DateTime.UtcNow - System.TimeSpan.FromDays(10);

    public void UpdateHpVisual()
    {
        // The hook can fire before Start sets FullHp, so this falls back to the data value; while
        // FullHp is still 0, the bar is left untouched.
        if (FullHp <= 0 && NpcData != null)
        {
            FullHp = NpcData.NpcHp;
        }

        if (FullHp > 0 && HpIMG != null)
        {
            // Example: Hp 30 of 120 gives a fill of 0.25 and a colour a quarter of the way from
            // red to green; Color.Lerp clamps its factor too.
            HpIMG.fillAmount = Mathf.Clamp01((float)Hp / FullHp);
            HpIMG.color = Color.Lerp(Color.red, Color.green, (float)Hp / FullHp);
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        UpdateHpVisual();
    }

    void Start()
    {
        Name = NpcData.NpcName;
        FullHp = NpcData.NpcHp;
        if (isServer)
        {
            // Only the server sets Hp; clients receive it through the SyncVar.
            Hp = NpcData.NpcHp;
            npcSpawnSystem = FindAnyObjectByType<NpcSpawnSystem>();
        }

        NameTMP.text = NpcData.NpcName;

        // Başlangıçta HP bar güncelle
        UpdateHpVisual();
    }

    public void HpHook(int oldValue, int newValue)
    {
        UpdateHpVisual();
    }

    [Server]
    public void TakeDamage(GameObject Target, int Damage)
    {
        // Hp stays at 0 and isDead stays true until Setter runs, so hits during the respawn delay
        // are ignored.
        if (Hp <= 0 || isDead) return;

        Hp -= Damage;
        _target = Target;

        // --- KS / KS Steal yönetimi ---
        if (PVENPC)
        {
            // Eğer henüz owner yoksa ilk vuran kazanır
            if (_lastShooterId == 0)
            {
                // A zero id means no owner yet. On this path, Target must carry a Player
                // component.
                _lastShooterId = Target.GetComponent<Player>().Id;
                _lastShooterTime = System.DateTime.UtcNow;
                _lastShooterObject = Target;
            }

            // Eğer aynı oyuncu tekrar vuruyorsa sahipliği koru
            if (_lastShooterId == Target.GetComponent<Player>().Id)
            {
                _lastShooterTime = System.DateTime.UtcNow;
                _lastShooterObject = Target;
            }
            else
            {
                // Farklı oyuncu geldi → 15 saniye dolmuşsa sahiplik değişir
                if ((System.DateTime.UtcNow - _lastShooterTime).TotalSeconds > 15)
                {
                    // Example: if owner A hits at 0 s, B's hit at 10 s leaves A as owner; if A
                    // then stops hitting, B's hit at 16 s takes ownership.
                    _lastShooterId = Target.GetComponent<Player>().Id;
                    _lastShooterTime = System.DateTime.UtcNow;
                    _lastShooterObject = Target;
                }
            }
        }

        // --- Ölüm durumu ---
        if (Hp <= 0)
        {
            if (isDead) return; // tek sefer çalışsın
            isDead = true;
            // Overkill is clamped, so the synced value never drops below zero.
            Hp = 0;

            // Outside PVE mode, the killing blow decides the reward.
            if (!PVENPC) _lastShooterObject = Target;

            // The prize goes to the owner's client connection, even if another player landed the
            // final hit.
            if (_lastShooterObject != null)
                _lastShooterObject.GetComponent<AttackSystem>().PrizeDisplay(_lastShooterObject.GetComponent<NetworkIdentity>().connectionToClient, NpcData.NpcPrizeKeysList, NpcData.NpcPrizeValuesList);
            // Respawn and Setter are invoked by string name, so renaming either method silently
            // breaks the respawn cycle.
            Invoke("Respawn", 1.2f);
        }
    }

    [Server]
    private void Respawn()
    {
        // Passes the object and its stored map key to the NpcSpawnSystem found in Start; Setter
        // follows one second later.
        npcSpawnSystem.RespawnNpc(gameObject, NpcData.NpcMap, false);
        Invoke("Setter", 1f);
    }

    [Server]
    private void Setter()
    {
        // Restores full health, which the SyncVar hook redraws on clients, and clears ownership so
        // the next attacker claims the kill.
        Hp = FullHp;
        isDead = false;
        _lastShooterId = 0;
        _lastShooterObject = null;
    }
}
