using Pathfinding;
using Mirror;
using UnityEngine;

/// <summary>
/// Client-to-server position sync. The owning client sends its position and the server checks it
/// before applying. The server publishes ServerPosition, and other clients pull their copy toward
/// it.
/// </summary>
public class PlayerMovementController2 : NetworkBehaviour
{
    PlayerMovementController _pmc;
    [SyncVar] public Vector2 ServerPosition;
    [SyncVar] public bool HasServerPosition;

    public Player Player;
    public Pathfinding.AILerp aILerp;

    private MapPositions _mapPositions;

    // throttle: client -> server pozisyon gönderme
    private float _lastSendTime = -10f;
    private Vector2 _lastSentPos;
    private bool _hasSentInitialPos;

    // server: son authoritative pozisyon alındıktan ne kadar süre geçti
    private float _lastServerSyncTime = -10f;

    // reddedilen hareket teletafi için (log throttle)
    private float _lastRejectLogTime = -10f;

    void Awake()
    {
        if (Player == null) Player = GetComponent<Player>();
        if (aILerp == null) aILerp = GetComponent<AILerp>();
        _pmc = GetComponent<PlayerMovementController>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Server spawn ile simülasyona girer; sunucu pozisyonu zaten otoritatif.
        // Sync var'a ilk değeri hemen basalım ki diğer client'lar DefaultPos'a düşmesin.
        var spawnPos = new Vector2(transform.position.x, transform.position.y);
        // Seeding the SyncVars at spawn gives remote clients a valid position before the first
        // UpdatePosition tick. _lastServerSyncTime also seeds the dt used by the step check in
        // CmdSyncPosition.
        ServerPosition = spawnPos;
        HasServerPosition = true;
        _lastServerSyncTime = Time.time;
        var mapObj = GameObject.Find("MapPositions");
        if (mapObj != null) _mapPositions = mapObj.GetComponent<MapPositions>();
        // Publishes the transform every 0.1 s, starting 0.1 s after spawn.
        InvokeRepeating(nameof(UpdatePosition), 0.1f, 0.1f);
    }

    // PlayerPortal gibi script'ler sunucuda pozisyon setler; sync var'ı da bunlar yakalayacak diye update.
    [Server]
    public void ServerNotifyTeleport(Vector3 pos)
    {
        var p = new Vector3(pos.x, pos.y, 0);
        transform.position = p;
        ServerPosition = new Vector2(p.x, p.y);
        HasServerPosition = true;
        _lastServerSyncTime = Time.time;
        // The AILerp interpolation state is reset so it does not glide back from the old position.
        if (aILerp != null)
        {
            aILerp.previousPosition1 = p;
            aILerp.simulatedPosition = p;
        }
    }

    [Server]
    void UpdatePosition()
    {
        // Sunucu sadece otoritatif pozisyonu SYNC_VAR'a yazar; transform'u ezmez (client RPC yolu en üstte Target ile gidiyor)
        ServerPosition = new Vector2(transform.position.x, transform.position.y);
        if (!HasServerPosition) HasServerPosition = true;
    }

    void Update()
    {
        // Only a pure client sends for its own player. A host's player already moves on the
        // server.
        if (!isLocalPlayer || !isClient || isServer) return;
        var curPos = new Vector2(transform.position.x, transform.position.y);
        float now = Time.time;
        bool movedEnough = !_hasSentInitialPos || Vector2.Distance(curPos, _lastSentPos) > 0.002f;
        bool keepAlive = (now - _lastSendTime) >= 0.5f; // boşta olsa da 0.5 sn'de bir gönder
        // While moving, the client sends at most once per 0.08 s (about 12 per second). While
        // idle, it sends once per 0.5 s. Because _lastSendTime starts at -10, the first frame
        // always sends.
        if ((movedEnough && (now - _lastSendTime) >= 0.08f) || keepAlive)
        {
            _hasSentInitialPos = true;
            _lastSentPos = curPos;
            _lastSendTime = now;
            string mapToSend = Player != null && !string.IsNullOrEmpty(Player.Map) ? Player.Map : "";
            CmdSyncPosition(curPos, mapToSend);
        }
    }

    [Command]
    void CmdSyncPosition(Vector2 clientPos, string clientMap)
    {
        // NaN / Infinity guard - NaN tüm komparatörleri false döndürür
        if (float.IsNaN(clientPos.x) || float.IsNaN(clientPos.y) ||
            float.IsInfinity(clientPos.x) || float.IsInfinity(clientPos.y)) return;
        // An empty map on either side skips the mismatch check. Only two different non-empty maps
        // drop the update.
        string mapToUse = Player != null && !string.IsNullOrEmpty(Player.Map) ? Player.Map : "";
        if (!string.IsNullOrEmpty(mapToUse) && !string.IsNullOrEmpty(clientMap) && clientMap != mapToUse) return;

        if (_mapPositions == null)
        {
            var m = GameObject.Find("MapPositions");
            if (m != null) _mapPositions = m.GetComponent<MapPositions>();
        }
        string context = !string.IsNullOrEmpty(mapToUse) ? mapToUse : clientMap;
        // The position must lie within 0.95 on each axis of the map's reference point. Otherwise
        // it is dropped silently, with no correction sent back.
        if (_mapPositions != null && !string.IsNullOrEmpty(context) && _mapPositions.mapPositions.ContainsKey(context))
        {
            var mp = _mapPositions.mapPositions[context];
            if (Mathf.Abs(clientPos.x - mp.x) > 0.95f || Mathf.Abs(clientPos.y - mp.y) > 0.95f)
                return;
        }

        // Kinematik doğrulama: mevcut sunucu pozisyonundan istenen pozisyona max adım
        Vector2 serverPos = new Vector2(transform.position.x, transform.position.y);
        float dist = Vector2.Distance(serverPos, clientPos);
        // Example: an update 0.01 s after the last accepted one still counts as 0.05 s, and a gap
        // of 5 s counts as 2 s.
        float dt = Mathf.Clamp(Time.time - _lastServerSyncTime, 0.05f, 2f);
        float speed = _pmc != null && _pmc.FullSpeed > 0f ? _pmc.FullSpeed : 0.05f;
        if (_pmc != null && _pmc.OnSpeedUp) speed *= 1.6f; // speed-up item'ı için pay
        if (Player != null && Player.Admin) speed = Mathf.Max(speed, 0.3f); // admin'ler için ciddi pay
        // Max move = speed * dt * 4 + 0.2 payı (ağ gecikmesi + jitter için)
        float maxDist = Mathf.Max(0.25f, speed * dt * 4f + 0.2f);
        if (dist > maxDist)
        {
            // Sınırlı rate ile reject log
            if (Time.time - _lastRejectLogTime > 2f)
            {
                _lastRejectLogTime = Time.time;
                Debug.LogWarning($"[PMC2] Rejected step for {(Player != null ? Player.Name : name)} on {context}: dist={dist:F3} > max={maxDist:F3} (srv={serverPos}, cli={clientPos})");
            }
            // Client'ı authoritative sunucu pozisyonuna Target RPC'yle çek.
            if (connectionToClient != null) TargetCorrectPosition(connectionToClient, serverPos);
            return;
        }

        // Geçerli mesafe — hareket geçerli, uygula
        Vector3 newPos = new Vector3(clientPos.x, clientPos.y, 0);
        transform.position = newPos;
        ServerPosition = clientPos;
        HasServerPosition = true;
        // Only accepted moves reset this time. Repeated rejections therefore widen dt, and with it
        // the allowed step, up to the 2 s cap.
        _lastServerSyncTime = Time.time;
        if (aILerp != null)
        {
            aILerp.previousPosition1 = newPos;
            aILerp.simulatedPosition = newPos;
        }
    }

    /// <summary>
    /// Sunucu kararını client'a bildirir; client AILerp reset yapar.
    /// </summary>
    [TargetRpc]
    void TargetCorrectPosition(NetworkConnectionToClient conn, Vector2 serverPos)
    {
        // A TargetRpc reaches only the owning connection, and the guard limits it to the local
        // player object.
        if (!isLocalPlayer) return;
        var p = new Vector3(serverPos.x, serverPos.y, 0);
        transform.position = p;
        if (aILerp != null)
        {
            // The path is cleared so AILerp does not keep following a route from the rejected
            // position.
            aILerp.Teleport(p, true);
            // Yeni yolu da hedef pozisyonumuzdan tetikleyelim
            if (_pmc != null && Vector2.Distance(serverPos, _pmc.Destination) > 0.01f)
            {
                aILerp.destination = new Vector3(_pmc.Destination.x, _pmc.Destination.y, 0);
                aILerp.SearchPath();
            }
        }
        // Later sends wait until the client has moved more than 0.002 from the corrected point, or
        // until the 0.5 s keep-alive.
        _lastSentPos = serverPos; // bizim throttle'ımız geçici kapansın
    }

    void LateUpdate()
    {
        // Sunucuda ilk pozisyon sync var'ı aktif olduktan sonra client tarafı da pozisyonu yakalasın
        if (!isClient || isServer || isLocalPlayer) return;
        if (!HasServerPosition) return;

        // PirateMap Start-portal kampamentinde: server placement + portal; client Target ataması simülasyonla uçuşmayı bozabiliyordu.
        if (Player != null && Player.Map == "PirateMap") return;

        float dist = Vector2.Distance(new Vector2(transform.position.x, transform.position.y), ServerPosition);
        // A gap over 0.25 snaps to the server position. A gap between 0.005 and 0.25 eases by
        // 10×deltaTime per frame, about 17% of the gap at 60 fps. A gap of 0.005 or less is left
        // alone.
        if (dist > 0.25f)
        {
            // Çok uzaksa (server teleport vb.): sunucu pozisyonuna direkt teleport
            var p = new Vector3(ServerPosition.x, ServerPosition.y, 0);
            transform.position = p;
            if (aILerp != null)
            {
                aILerp.Teleport(p, true);
            }
        }
        else if (dist > 0.005f)
        {
            // Hafif sapma: sunucu pozisyonuna yumuşak lerp
            var target = new Vector3(ServerPosition.x, ServerPosition.y, 0);
            Vector3 amt = Vector3.Lerp(transform.position, target, Mathf.Clamp01(Time.deltaTime * 10f));
            amt.z = 0;
            transform.position = amt;
            // Only previousPosition1 is updated, so AILerp carries on from the eased point.
            if (aILerp != null) aILerp.previousPosition1 = amt;
        }
    }
}
