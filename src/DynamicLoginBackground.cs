/*
 * Spawns ship images as children of this UI object and keeps them wandering along four diagonal
 * headings as an animated background. Start creates shipCount ships, cycling through shipDesigns
 * and the four headings by index. Update then moves each ship and turns it when it heads outward
 * past the bounds or its turn timer runs out. It also adds a small vertical bob and flips between
 * two animation frames. TurnShip and UpdateShipSprite share each ship's RoamingShipInstance state,
 * where dirIndex picks both the movement vector from ISO_DIRS and the matching sprite array.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DynamicLoginBackground : MonoBehaviour
{
    /// <summary>
    /// One ship look, with a sprite array per diagonal heading. UpdateShipSprite reads index 0 or 1
    /// of the array for the current heading.
    /// </summary>
    [System.Serializable]
    public class NpcShipDesign
    {
        public string name;

        // İzometrik 4 Yön (Her birinde 2 frame var)
        public Sprite[] tlFrames; // Sol Üst (Top-Left)
        public Sprite[] trFrames; // Sağ Üst (Top-Right)
        public Sprite[] blFrames; // Sol Alt (Bottom-Left)
        public Sprite[] brFrames; // Sağ Alt (Bottom-Right)
    }

    [Header("Gemi Tasarımları")]
    public List<NpcShipDesign> shipDesigns = new List<NpcShipDesign>();

    [Header("Ayarlar")]
    public int shipCount = 8; // Ekranda aynı anda kaç savaş gemisi uçsun?
    /// <summary>
    /// Speeds are in anchored UI units per second and are drawn uniformly between these limits,
    /// both at creation and on every turn.
    /// </summary>
    public float minSpeed = 50f;
    public float maxSpeed = 75f;

    // İzometrik eksenler (Kesin diyagonal)
    private static readonly Vector2[] ISO_DIRS = new Vector2[]
    {
        new Vector2(1f, 0.5f).normalized,   // Index 0: Sağa Giden (TR)
        new Vector2(-1f, 0.5f).normalized,  // Index 1: Sola Giden (TL)
        new Vector2(1f, -0.5f).normalized,  // Index 2: Aşağı Sağa Giden (BR)
        new Vector2(-1f, -0.5f).normalized  // Index 3: Aşağı Sola Giden (BL)
    };

    /// <summary>
    /// Runtime state for one ship. currentPos is the position without bobbing and is what the bound
    /// checks use. stateTimer counts seconds since the last turn and is compared against
    /// nextTurnTime.
    /// </summary>
    private class RoamingShipInstance
    {
        public RectTransform rect;
        public Image img;
        public NpcShipDesign design;

        public Vector2 currentPos;
        public int dirIndex;
        public Vector2 moveDir;
        public float speed;

        /// <summary>
        /// animTimer accumulates seconds toward the next frame flip, and currentFrame alternates
        /// between 0 and 1.
        /// </summary>
        public float animTimer;
        public int currentFrame;
        public float rockSeed;
        public float stateTimer;
        public float nextTurnTime;
    }

    private List<RoamingShipInstance> activeShips = new List<RoamingShipInstance>();

    /// <summary>
    /// Removes any ship objects already under this transform, counting down so the remaining child
    /// indices stay valid.
    /// </summary>
    void Awake()
    {
        // Varsa içindeki eski iskeletleri temizle
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child.name.StartsWith("RoamingShip_"))
            {
                Destroy(child.gameObject);
            }
        }
    }

    void Start()
    {
        // With no designs no ship is created, so Update exits at once on the empty list and
        // CreateShip's modulo never runs on a zero count.
        if (shipDesigns == null || shipDesigns.Count == 0) return;

        for (int i = 0; i < shipCount; i++)
        {
            CreateShip(i);
        }
    }

    void CreateShip(int index)
    {
        // Designs and headings are assigned round-robin. For example, index 5 with 3 designs takes
        // design 2 and heading 5 % 4 = 1 (up-left).
        NpcShipDesign design = shipDesigns[index % shipDesigns.Count];

        // Yepyeni bir obje oluşturuyoruz
        GameObject go = new GameObject("RoamingShip_" + index, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        go.transform.SetParent(transform, false);

        // 🔥 SÜPER KURAL: 
        // Canvas'taki 'VignetteOverlay' objesinin Hiyerarşideki sırasını (SiblingIndex) bulup,
        // gemimizi onun HEMEN ALTINA gönderiyoruz. Böylece Vignette her zaman gemilerin üstünde çizilir.
        Transform overlayTransform = transform.Find("VignetteOverlay");
        if (overlayTransform != null)
        {
            int overlayIndex = overlayTransform.GetSiblingIndex();
            go.transform.SetSiblingIndex(Mathf.Max(0, overlayIndex));
        }

        RectTransform rect = go.GetComponent<RectTransform>();

        // Anchor ve pivot merkezde
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);

        // 🔥 BOYUT: 110 x 110
        rect.sizeDelta = new Vector2(110, 110);

        // Yerel dönüşü sıfırla
        rect.localRotation = Quaternion.identity;
        rect.localEulerAngles = Vector3.zero;

        Image img = go.GetComponent<Image>();
        img.preserveAspect = true;
        // With raycasting off, the ships never block clicks meant for UI elements beneath them.
        img.raycastTarget = false;

        // 🔥 GÖRÜNÜM ALANI: Ekranın tamamı
        float boundW = 750f;   // Sağdan sola taşma sınırı
        float boundH = 380f;   // Alttan üste taşma sınırı

        // Ekranda rastgele bir başlangıç noktası bul
        Vector2 startPos = new Vector2(
            Random.Range(-boundW, boundW),
            Random.Range(-boundH, boundH)
        );

        // ISO_DIRS entries are (±1, ±0.5) normalized, about (±0.894, ±0.447). With 8 ships, each
        // heading gets two.
        int dirIdx = index % 4;

        // The random animTimer start and rockSeed phase keep the ships from flipping frames and
        // bobbing in lockstep. The first timed turn comes after 4.5 to 8.5 seconds.
        RoamingShipInstance ship = new RoamingShipInstance
        {
            rect = rect,
            img = img,
            design = design,
            currentPos = startPos,
            dirIndex = dirIdx,
            moveDir = ISO_DIRS[dirIdx],
            speed = Random.Range(minSpeed, maxSpeed),
            animTimer = Random.Range(0f, 0.22f),
            currentFrame = 0,
            rockSeed = Random.Range(0f, 100f),
            stateTimer = 0f,
            nextTurnTime = Random.Range(4.5f, 8.5f)
        };

        // Assigning the sprite here means the ship never shows an empty Image before its first
        // frame flip.
        UpdateShipSprite(ship);
        rect.anchoredPosition = startPos;

        activeShips.Add(ship);
    }

    void Update()
    {
        if (activeShips == null || activeShips.Count == 0) return;

        float boundW = 820f;   // Sınır aşımı (çok uçlarda gidince dönmesi için)
        float boundH = 430f;

        for (int i = 0; i < activeShips.Count; i++)
        {
            RoamingShipInstance ship = activeShips[i];
            // Skips any ship whose RectTransform has been destroyed.
            if (ship.rect == null) continue;

            // 1. Pozisyon Güncelleme
            ship.currentPos += ship.moveDir * (ship.speed * Time.deltaTime);
            ship.stateTimer += Time.deltaTime;

            // 2. Sınır Kontrolü (Çerçeveden Çıkınca İzometrik Dönüş Yap)
            bool shouldTurn = false;
            // A turn is triggered only while the ship still heads outward. Once it is past a bound
            // but moving back in, it is not turned again every frame.
            if (ship.currentPos.x > boundW && ship.moveDir.x > 0) shouldTurn = true;
            else if (ship.currentPos.x < -boundW && ship.moveDir.x < 0) shouldTurn = true;
            else if (ship.currentPos.y > boundH && ship.moveDir.y > 0) shouldTurn = true;
            else if (ship.currentPos.y < -boundH && ship.moveDir.y < 0) shouldTurn = true;

            if (shouldTurn || ship.stateTimer >= ship.nextTurnTime)
            {
                TurnShip(ship, boundW, boundH);
            }

            // 3. Su Üzerinde Zarif Dalga Sallanması
            float rockZ = Mathf.Sin(Time.time * 2.4f + ship.rockSeed) * 3.5f;
            ship.rect.anchoredPosition = new Vector2(ship.currentPos.x, ship.currentPos.y + rockZ);

            // Yerel dönüşü her karede sıfırla
            ship.rect.localEulerAngles = Vector3.zero;

            // 4. Canlı Animasyon
            ship.animTimer += Time.deltaTime;
            // Every 0.24 seconds the frame toggles between 0 and 1 and the sprite is refreshed.
            if (ship.animTimer >= 0.24f)
            {
                ship.animTimer = 0f;
                ship.currentFrame = (ship.currentFrame == 0) ? 1 : 0;
                UpdateShipSprite(ship);
            }
        }
    }

    /// <summary>
    /// Resets the turn timer with a fresh 5 to 10 second interval. It then drops every heading that
    /// would push the ship further out once it is beyond 70% of a bound (574 across, 301 up or
    /// down). For example, a ship at x = 830, y = 100 loses headings 0 and 2, leaving 1 and 3.
    /// </summary>
    void TurnShip(RoamingShipInstance ship, float boundW, float boundH)
    {
        ship.stateTimer = 0f;
        ship.nextTurnTime = Random.Range(5f, 10f);

        // Ekran dışına çıkmayı engellemek (veya çeşitlilik yaratmak) için durumlara göre yön seçelim:
        List<int> safeDirIndices = new List<int>();
        for (int j = 0; j < 4; j++)
        {
            Vector2 d = ISO_DIRS[j];
            // Eğer gemi bir kenara çok çok yakınsa, dışarı doğru vektörü dışlayalım
            if (ship.currentPos.x > boundW * 0.7f && d.x > 0) continue;
            if (ship.currentPos.x < -boundW * 0.7f && d.x < 0) continue;
            if (ship.currentPos.y > boundH * 0.7f && d.y > 0) continue;
            if (ship.currentPos.y < -boundH * 0.7f && d.y < 0) continue;

            safeDirIndices.Add(j);
        }

        // Eğer sınırdalarsa merkeze doğru bir yön döndür
        if (safeDirIndices.Count == 0)
        {
            Vector2 toCenter = -ship.currentPos;
            int bestIdx = 0;
            float maxDot = -999f;
            for (int j = 0; j < 4; j++)
            {
                float dot = Vector2.Dot(ISO_DIRS[j], toCenter.normalized);
                if (dot > maxDot)
                {
                    maxDot = dot;
                    bestIdx = j;
                }
            }
            ship.dirIndex = bestIdx;
        }
        else
        {
            // A heading other than the current one is preferred. The current heading is kept only
            // when it is the sole safe choice.
            List<int> diffDirIndices = safeDirIndices.FindAll(x => x != ship.dirIndex);
            ship.dirIndex = (diffDirIndices.Count > 0)
                ? diffDirIndices[Random.Range(0, diffDirIndices.Count)]
                : safeDirIndices[Random.Range(0, safeDirIndices.Count)];
        }

        ship.moveDir = ISO_DIRS[ship.dirIndex];
        ship.speed = Random.Range(minSpeed, maxSpeed);

        UpdateShipSprite(ship);
    }

    /// <summary>
    /// Maps dirIndex to the design's sprite array, with 0 as top-right, 1 top-left, 2 bottom-right
    /// and 3 bottom-left. The clamp lets single-sprite arrays work for both frames, and a null
    /// sprite leaves the previous one showing.
    /// </summary>
    void UpdateShipSprite(RoamingShipInstance ship)
    {
        if (ship.design == null || ship.img == null) return;

        Sprite[] dirSprites = null;
        switch (ship.dirIndex)
        {
            case 0: dirSprites = ship.design.trFrames; break;
            case 1: dirSprites = ship.design.tlFrames; break;
            case 2: dirSprites = ship.design.brFrames; break;
            case 3: dirSprites = ship.design.blFrames; break;
        }

        if (dirSprites != null && dirSprites.Length > 0)
        {
            int idx = Mathf.Clamp(ship.currentFrame, 0, dirSprites.Length - 1);
            if (dirSprites[idx] != null)
            {
                ship.img.sprite = dirSprites[idx];
            }
        }
    }
}
