using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class RespawnRequest
{
    public GameObject NpcGo;
    public string Map;
    public System.Action<GameObject, string> OnProcess; // Hangi işlem yapılacağını belirtir
}

public class RespawnManager : MonoBehaviour
{
    public static RespawnManager Instance;
    /// <summary>
    /// This limits how many respawn routines start per frame, not how many finish.
    /// </summary>
    public int maxRespawnsPerFrame = 3; // Karede en fazla kaç işlem yapılsın?

    private Queue<RespawnRequest> _queue = new Queue<RespawnRequest>();

    /// <summary>
    /// The last Awake wins; there is no duplicate check.
    /// </summary>
    void Awake() => Instance = this;

    public void Enqueue(RespawnRequest request)
    {
        _queue.Enqueue(request);
    }

    void Update()
    {
        // Kuyrukta bekleyen işlem varsa
        if (_queue.Count > 0)
        {
            // Belirlenen sayı kadar işlemi bu karede halledeceğiz
            int processCount = 0;
            while (_queue.Count > 0 && processCount < maxRespawnsPerFrame)
            {
                var req = _queue.Dequeue();
            
                // İşlemi tetikle
                req.OnProcess?.Invoke(req.NpcGo, req.Map);

                processCount++;
            }
        }
    }
}
