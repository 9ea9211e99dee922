using Pathfinding;
using Mirror;
using UnityEngine;

/// <summary>
/// Wanders an object this client owns: every recalculateInterval seconds it picks a walkable node
/// near its current position and hands it to both AILerp and PlayerMovementController.
/// </summary>
public class MinionAstarTester : NetworkBehaviour
{
    public float recalculateInterval = 3f;
    private float timer;

    private AILerp aiLerp;
    private PlayerMovementController pmc;

    void Start()
    {
        aiLerp = GetComponent<AILerp>();
        pmc = GetComponent<PlayerMovementController>();
    }

    void Update()
    {
        // Runs only on the owning client and never for the local player object itself.
        if (!isOwned) return;
        if (isLocalPlayer) return;

        // timer starts at 0, so the first target is picked on the first owned frame.
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            SimulatePlayerClick();
            timer = recalculateInterval;
        }
    }

    private void SimulatePlayerClick()
    {
        // Rastgele bir dünya pozisyonu oluştur
        Vector3 randomTarget = transform.position + new Vector3(
            Random.Range(-0.25f, 0.25f),
            Random.Range(-0.25f, 0.25f),
            0
        );

        // Bu pozisyona en yakın yürünebilir noktayı al
        NNInfo nearest = AstarPath.active.GetNearest(randomTarget);

        // Eğer yürünebilirse hedef olarak ata
        if (nearest.node != null && nearest.node.Walkable)
        {
            // Graph'ın en yakın üzerindeki pozisyonu al
            Vector3 nodePos = (Vector3)nearest.node.position;

            // AILerp destination'ı set et
            aiLerp.destination = nodePos;

            // PlayerMovementController'daki destination'ı da güncelle
            if (pmc != null)
            {
                pmc.Destination = nodePos;
            }
        }
    }
}
