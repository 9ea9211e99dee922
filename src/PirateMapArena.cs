using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the pirate island's destructible objects and NPCs. Server and clients build the same list
/// in the same order, so an EntityId (the index in that list) names the same object everywhere.
/// </summary>
public class PirateMapArena : MonoBehaviour
{
    public static PirateMapArena Instance;

    /// <summary>
    /// Object size on the island: a 128-pixel sprite at 100 pixels per unit becomes about 0.026
    /// world units, close to the 0.022 of a pirate.
    /// </summary>
    private const float EntityScale = 0.02f;

    // Type, shown name and place relative to the island's centre (PirateModeConfig.PirateMapWorldPosition).
    // Places stay inside the moving NPCs' patrol limits of x ±0.5 and y ±0.4.
    private static readonly (string Type, string Name, Vector2 Position)[] Layout =
    {
        ("Chest", "Erzak Sandığı", new Vector2(0.30f, 0.25f)),
        ("Chest", "Hazine Sandığı", new Vector2(-0.35f, -0.28f)),
        ("PowderBarrel", "Barut Fıçısı", new Vector2(0.15f, -0.20f)),
        ("PowderBarrel", "Barut Fıçısı", new Vector2(-0.20f, 0.30f)),
        ("RumCrate", "Rom Kasası", new Vector2(0.40f, -0.05f)),
        ("Rock", "Kaya", new Vector2(-0.42f, 0.05f)),
        ("GoldOre", "Altın Damarı", new Vector2(0.00f, 0.34f)),
        ("Skeleton", "İskelet Korsan", new Vector2(-0.12f, -0.10f)),
        ("Cutthroat", "Gırtlak Kesen", new Vector2(0.25f, 0.05f)),
        ("HeavyBrute", "Kaba Dev", new Vector2(-0.30f, -0.05f)),
    };

    private GameObject _arenaRoot;
    private readonly List<PirateDestructible> _entities = new List<PirateDestructible>();

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Loads a sprite from Resources; when the path holds a sliced sheet, the sprite named
    /// spriteName is taken, else the sheet's first. Returns null when nothing is found.
    /// </summary>
    public static Sprite LoadSpriteSafe(string path, string spriteName)
    {
        if (string.IsNullOrEmpty(path)) return null;

        try
        {
            Sprite sprite = Resources.Load<Sprite>(path);
            if (sprite != null) return sprite;

            Sprite[] sprites = Resources.LoadAll<Sprite>(path);
            if (sprites == null || sprites.Length == 0) return null;

            foreach (Sprite s in sprites)
            {
                if (s != null && s.name == spriteName) return s;
            }
            return sprites[0];
        }
        catch (Exception e)
        {
            Debug.LogWarning("[PirateMapArena] Sprite could not be loaded: " + path + " " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Builds the island once; later calls keep the objects and their state.
    /// </summary>
    public void BuildArena()
    {
        if (_arenaRoot != null) return;

        // Instance falls back to a config with the default values, so it is never null.
        PirateModeConfig cfg = PirateModeConfig.Instance;

        _arenaRoot = new GameObject("PirateArena");
        _arenaRoot.transform.SetParent(transform, false);
        _arenaRoot.transform.position = cfg.PirateMapWorldPosition;

        _entities.Clear();
        for (int i = 0; i < Layout.Length; i++)
        {
            _entities.Add(CreateEntity(i, Layout[i].Type, Layout[i].Name, Layout[i].Position, cfg));
        }
    }

    private PirateDestructible CreateEntity(int id, string type, string objectName, Vector2 position, PirateModeConfig cfg)
    {
        GameObject go = new GameObject("PirateEntity_" + id);
        go.transform.SetParent(_arenaRoot.transform, false);
        go.transform.localPosition = new Vector3(position.x, position.y, 0f);
        go.transform.localScale = new Vector3(EntityScale, EntityScale, 1f);
        // Clicks on "Enemy" objects make them the target (AttackSystem).
        go.tag = "Enemy";

        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sortingOrder = 90;
        CircleCollider2D col = go.AddComponent<CircleCollider2D>();
        col.radius = 0.6f;

        GameObject reticle = new GameObject("TargetReticle");
        reticle.transform.SetParent(go.transform, false);
        SpriteRenderer reticleSr = reticle.AddComponent<SpriteRenderer>();
        reticleSr.sprite = LoadSpriteSafe("Pictures/Circle", "Circle");
        reticleSr.color = new Color(0.978f, 1f, 0f, 1f);
        reticleSr.sortingOrder = 89;
        reticle.SetActive(false);

        PirateDestructible entity = go.AddComponent<PirateDestructible>();
        entity.EntityId = id;
        entity.ObjectType = type;
        entity.ObjectName = objectName;
        entity.IsMovingNpc = type == "Skeleton" || type == "Cutthroat" || type == "HeavyBrute";
        entity.SpriteRenderer = sr;
        entity.Collider = col;
        entity.TargetReticle = reticle;

        // Every enemy type uses the skeleton values; rocks and gold ore, which have no entry of
        // their own, use the general destructible values.
        switch (type)
        {
            case "Skeleton":
            case "Cutthroat":
            case "HeavyBrute":
                entity.MaxHp = cfg.SkeletonNpcHp;
                entity.RespawnSeconds = cfg.SkeletonRespawnSeconds;
                break;
            case "Chest":
                entity.MaxHp = cfg.ChestObjectHp;
                entity.RespawnSeconds = cfg.ChestRespawnSeconds;
                break;
            case "PowderBarrel":
            case "RumCrate":
                entity.MaxHp = cfg.BarrelObjectHp;
                entity.RespawnSeconds = cfg.BarrelRespawnSeconds;
                break;
            default:
                entity.MaxHp = cfg.DestructibleHp;
                entity.RespawnSeconds = cfg.DestructibleRespawnSeconds;
                break;
        }
        entity.CurrentHp = entity.MaxHp;

        return entity;
    }

    /// <summary>
    /// Current HP of every entity, indexed by EntityId.
    /// </summary>
    public int[] GetAllEntityHps()
    {
        int[] hps = new int[_entities.Count];
        for (int i = 0; i < _entities.Count; i++)
        {
            hps[i] = _entities[i] != null ? _entities[i].CurrentHp : 0;
        }
        return hps;
    }

    /// <summary>
    /// Takes the server's HP list (GetAllEntityHps) on entry. It is applied one frame later, after
    /// freshly built entities have run their Start, which resets them to full HP.
    /// </summary>
    public void SyncEntityHps(int[] hps)
    {
        if (hps == null) return;
        BuildArena();
        StartCoroutine(SyncEntityHpsNextFrame(hps));
    }

    private IEnumerator SyncEntityHpsNextFrame(int[] hps)
    {
        yield return null;

        for (int i = 0; i < hps.Length && i < _entities.Count; i++)
        {
            PirateDestructible entity = _entities[i];
            if (entity != null && entity.CurrentHp != hps[i])
            {
                entity.SetHpDirectly(hps[i]);
            }
        }
    }

    public PirateDestructible GetEntityById(int id)
    {
        if (id < 0 || id >= _entities.Count) return null;
        return _entities[id];
    }
}
