/*
 * Holds the tunable settings for the pirate mode as an editable Unity asset: scene and map names,
 * arena bounds, entry ticket and countdown rules, combat and skill values, object health and
 * respawn times, and reward ranges. Other code reads them through the static Instance, which
 * resolves lazily and caches one shared object. The cache is filled from a Resources asset, else
 * from any already loaded asset of this type, else from a fresh default object, so Instance never
 * returns null.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PirateModeConfig", menuName = "PirateMode/Config", order = 1)]
public class PirateModeConfig : ScriptableObject
{
    /// <summary>
    /// Shared cache written by the getter, the setter and OnEnable; whichever writes last decides
    /// which config all readers see.
    /// </summary>
    private static PirateModeConfig _instance;
    public static PirateModeConfig Instance
    {
        get
        {
            if (_instance == null)
            {
                // Resources.Load finds an asset named PirateModeConfig inside a Resources folder
                // and yields null if there is none.
                _instance = Resources.Load<PirateModeConfig>("PirateModeConfig");

                if (_instance == null)
                {
                    // Searches every instance of this type already loaded in memory, including
                    // assets outside Resources; when several exist, the first one returned is
                    // taken.
                    PirateModeConfig[] assets = Resources.FindObjectsOfTypeAll<PirateModeConfig>();
                    if (assets.Length > 0)
                    {
                        _instance = assets[0];
                    }
                }

                if (_instance == null)
                {
                    // Last fallback: an in-memory object carrying the field defaults below, so
                    // settings work without any asset, but edits to it are not saved.
                    _instance = ScriptableObject.CreateInstance<PirateModeConfig>();
                }
            }
            return _instance;
        }
        // Lets callers swap the config directly; assigning null makes the next read run the lookup
        // chain again.
        set { _instance = value; }
    }

    private void OnEnable()
    {
        // Each enabled instance replaces the cached one, so a later loaded asset overrides the one
        // found by the getter.
        _instance = this;
    }

    [Header("1. Sahne & Harita Yapısı")]
    public string PirateSceneName = "PirateMap";
    public string MainSceneName = "LeagueOfSea";
    public string PirateMapName = "PirateMap";
    public Vector3 PirateMapWorldPosition = new Vector3(-12.0f, 12.0f, 0f);
    public Vector2 ArenaSize = new Vector2(1.2f, 1.0f);
    /// <summary>
    /// These bounds sit around PirateMapWorldPosition with half-extents 0.58 by 0.48, for example
    /// -12 - 0.58 = -12.58 and 12 - 0.48 = 11.52.
    /// </summary>
    public Vector2 MapBoundsMin = new Vector2(-12.58f, 11.52f);
    public Vector2 MapBoundsMax = new Vector2(-11.42f, 12.48f);

    [Header("2. Giriş Kuralları & Bilet")]
    public int TicketPricePearl = 1000;
    public long MinEntryPearlRequirement = 10000;
    public string TicketItemName = "PirateTicket";
    public string TicketUIName = "Korsan Adası Bileti";
    public int TicketPriceGold = 0;
    public float CountdownSeconds = 10.0f;
    public float ExitCountdownSeconds = 3.0f;
    public bool CancelOnDamage = true;
    public bool CancelOnMovement = true;
    public float MovementCancelThreshold = 0.012f;

    [Header("3. Savaş & Karakter İstatistikleri")]
    public bool UseShipHpAsStartingHp = true;
    public bool UseShipHollowballDamage = true;
    public int PirateMaxHp = 10000;
    public int SwordDamage = 1000;

    [Header("Saldırı 1: Kılıç Sallama (Temel Yakın Saldırı - Uzaktan Vuramaz!)")]
    public float SwordCooldown = 0.8f;
    public float SwordRange = 0.028f;
    public float SwordDamageMultiplier = 1.0f;

    [Header("Saldırı 2: İsabetli Atış / Barut Ateşi (Uzak Menzilli Skill)")]
    public float KickCooldown = 4.5f;
    public float KickRange = 0.14f;
    public float KickDamageMultiplier = 1.25f;

    [Header("Skill 1: Kasırga Kılıcı (Yakın Alan Saldırısı)")]
    public string Skill1Name = "Kasırga Kılıcı";
    public float Skill1Cooldown = 7.0f;
    public float Skill1Range = 0.032f;
    public float Skill1DamageMultiplier = 1.6f;

    [Header("Skill 2: Gölge Adım / Lanetli Kanca (Uzak Menzilden Atılıp Vurma)")]
    public string Skill2Name = "Gölge Adım";
    public float Skill2Cooldown = 9.0f;
    public float Skill2Range = 0.14f;
    public float Skill2DamageMultiplier = 1.55f;

    [Header("Skill 3: Korsan Siperi (Kalkan / Savuşturma)")]
    public string Skill3Name = "Korsan Siperi";
    public float Skill3Cooldown = 12.0f;
    public float Skill3Duration = 4.0f;
    public float Skill3DamageReduction = 0.50f;
    public float Skill3CounterDamageMultiplier = 1.35f;

    [Header("4. Ölüm & İnci Ödülü")]
    public long KillRewardPearl = 10000;

    [Header("5. NPC & Kesilebilir Sistemler")]
    public int DestructibleHp = 20;
    public int SkeletonNpcHp = 4500;
    public int MastObjectHp = 6000;
    public int ChestObjectHp = 3000;
    public int BarrelObjectHp = 2500;
    public int CannonObjectHp = 5000;

    public float DestructibleRespawnSeconds = 30.0f;
    public float SkeletonRespawnSeconds = 25.0f;
    public float MastRespawnSeconds = 35.0f;
    public float ChestRespawnSeconds = 30.0f;
    public float BarrelRespawnSeconds = 20.0f;
    public float CannonRespawnSeconds = 30.0f;

    [Header("NPC & Kesilebilir Ödülleri")]
    public int RewardGunpowderMin = 2;
    public int RewardGunpowderMax = 6;
    public int RewardHollowballMin = 250;
    public int RewardHollowballMax = 500;
    public int RewardEliteballMin = 100;
    public int RewardEliteballMax = 250;
    public int RewardPearlMin = 25;
    public int RewardPearlMax = 60;
    public int RewardGoldMin = 5000;
    public int RewardGoldMax = 15000;
}
