/*
 * Moves an NPC between random walkable points near its map's position. The server idles for 1–3 s,
 * picks a walkable point inside a small box, writes it to the synced destination and queues a path
 * request; the callback clears the waiting flag and releases movement. Clients receive the
 * destination through MovementChanged, ask AILerp for a path a quarter second later and step along
 * it in FixedUpdate while isStopped, which NpcController also sets, stays false.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using Mirror;

public class NpcMovementController : NetworkBehaviour
{
    /// <summary>
    /// Stops a second MovementChecker from queueing a request until OnPathComputed clears it.
    /// </summary>
    private bool _waitingForPath;
    public List<Vector3> _serverPath = new List<Vector3>();
    public NpcData _npcData;
    [SyncVar(hook = nameof(MovementChanged))]
    public Vector3 destination;
    public float speed;
    public AILerp AILerp;
    [SyncVar]
    public bool isStopped;
    private GameObject _TGO;
    private MapPositions MapPositions;
    public float x1;
    public float x2;
    public float y1;
    public float y2;
    public Vector3 _randomPosition;
    public int _currentPathIndex;
    public bool _nearby;
    
    private void NearbyCheck()
    {
        if (CheckIfPlayerNearby())
        {
            _nearby = true;
        }
        else
        {
            _nearby = false;
        }
    }
    bool CheckIfPlayerNearby()
    {
        // Any connection observing this NPC under Mirror's interest management counts as a player
        // nearby.
        return netIdentity.observers.Count > 0;
    }

    private void Start()
    {
        // Needs a child named TGO under the first child; its rotation carries the heading that
        // NpcMovementController2 reads.
        _TGO = transform.GetChild(0).Find("TGO").gameObject;
        speed = _npcData.NpcSpeed;
        AILerp.speed = _npcData.NpcSpeed;
        
        nextPosition = transform.position;
    }

    public override void OnStartServer()
    {
        if (!isServer)
        {
            return;
        }
        MapPositions = GameObject.Find("MapPositions").GetComponent<MapPositions>();
        // The box is 1.2 wide and 1.0 tall around the map's position: a centre of (10, 4) gives x
        // from 9.4 to 10.6 and y from 3.5 to 4.5.
        x1 = MapPositions.mapPositions[_npcData.NpcMap].x - 0.6f;
        x2 = MapPositions.mapPositions[_npcData.NpcMap].x + 0.6f;
        y1 = MapPositions.mapPositions[_npcData.NpcMap].y - 0.5f;
        y2 = MapPositions.mapPositions[_npcData.NpcMap].y + 0.5f;
        
        // Starts stopped; the first path callback releases it.
        isStopped = true;

        GameObject.Find("NpcMovementManager").GetComponent<NpcMovementManager>().RegisterNpc(this);
        
        InvokeRepeating(nameof(NearbyCheck),0.5f,0.5f);
        StartCoroutine(IdleBeforeNextMove());
    }

    Vector3 nextPosition;
    Quaternion nextRotation;

    void FixedUpdate()
    {
        // A dedicated server skips this, while a host still runs it.
        if (isServerOnly)
        {
            return;
        }

        if (isStopped)
        {
            return;
        }

        AILerp.MovementUpdate(Time.fixedDeltaTime,out nextPosition, out nextRotation);
        AILerp.previousPosition1 = nextPosition;
        AILerp.simulatedRotation = nextRotation;
        nextPosition.z = 0;
        _TGO.transform.rotation = nextRotation;
    }

    void LateUpdate()
    {
        if (isServerOnly)
        {
            return;
        }

        // Eases toward nextPosition only once within 0.05 units of it; farther away the transform
        // is left as it is.
        if (Vector2.Distance(transform.position, nextPosition) > 0.05f)
        {
            return;
        }
        transform.position = Vector3.Lerp(transform.position,nextPosition, Time.deltaTime * 20);
    }
    
    public void MovementChanged(Vector3 oldValue,Vector3 newValue)
    {
        if (isServerOnly)
        {
            return;
        }
        // Path search follows 0.25 s later.
        AILerp.destination = newValue;
        destination = newValue;
        Invoke(nameof(MovementInvoke),0.25f);
    }

    private void MovementInvoke()
    {
        AILerp.SearchPath();
    }

    public void StartMovement()
    {
        StartCoroutine(MovementChecker());
    }

    /// <summary>
    /// Does nothing while moving, so a respawn restarts wandering only on a stopped NPC.
    /// </summary>
    public void IdleBeforeNextMoveCaller()
    {
        if (isStopped)
        {
            StartCoroutine(IdleBeforeNextMove());
        }
    }
    
    private IEnumerator IdleBeforeNextMove()
    {
        isStopped = true;
        float time = Random.Range(1f, 3f);
        yield return new WaitForSeconds(time);
        StartCoroutine(MovementChecker());
    }

    private IEnumerator MovementChecker()
    {
        if (_waitingForPath)
        {
            yield break;
        }
        _waitingForPath = true;
        while (true)
        {
            // Retries every 0.01 s until the graph node nearest the point is walkable.
            _randomPosition = new Vector3(Random.Range(x1, x2), Random.Range(y1, y2), 0);
            if (AstarPath.active.GetNearest(_randomPosition).node.Walkable)
            {
                break;
            }
            yield return new WaitForSeconds(0.01f);
        }
        destination = _randomPosition;
        _serverPath.Clear();
        PathRequestManager.Instance.Enqueue(new PathRequest
        {
            AILerp = AILerp,
            Target = destination,
            OnPathReady = OnPathComputed
        });
    }

    private void OnPathComputed(List<Vector3> pathPoints)
    {
        _serverPath = pathPoints;
        _currentPathIndex = 0;
        _waitingForPath = false;
        isStopped = false;
    }

    // SyncVar accessors (what Mirror's weaver generates)
    public bool NetworkisStopped { get => isStopped; set => isStopped = value; }
}
