/*
 * Runs A* path searches on behalf of AILerp agents and hands the resulting waypoint lists back to
 * callers. Enqueue puts requests on a concurrent queue, and Update starts a search for each of
 * them. Each finished search's result goes onto a second queue, which Update drains at up to 50
 * actions per frame.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Pathfinding;
using UnityEngine;

public class PathRequest
{
    public AILerp AILerp;
    public Vector3 Target;
    public Action<List<Vector3>> OnPathReady;
}

public class PathRequestManager : MonoBehaviour
{
    public static PathRequestManager Instance;

    private readonly ConcurrentQueue<PathRequest> _pendingRequests = new();
    private readonly ConcurrentQueue<Action> _mainThreadActions = new();

    private int _activePathCount;

    private void Awake()
    {
        // A second instance destroys its own GameObject, so Instance keeps the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void Update()
    {
        int processed = 0;
        // The cap of 50 spreads the callbacks over frames, and any extra actions wait for the next
        // Update.
        while (processed < 50 && _mainThreadActions.TryDequeue(out var action))
        {
            action();
            processed++;
        }

        while (_pendingRequests.TryDequeue(out var request))
            ProcessRequest(request);
    }

    private void ProcessRequest(PathRequest req)
    {
        var path = ABPath.Construct(req.AILerp.transform.position, req.Target);
        // Claim keeps the pooled path from being recycled until vectorPath has been copied;
        // Release then returns it.
        path.Claim(this);
        Interlocked.Increment(ref _activePathCount);

        path.callback = (completedPath) =>
        {
            Interlocked.Decrement(ref _activePathCount);

            List<Vector3> points;
            // A failed search still invokes OnPathReady, but with an empty list.
            if (completedPath.error)
            {
                points = new List<Vector3>();
                Debug.LogWarning($"[PathRequest] Path error: {completedPath.errorLog}");
            }
            else
            {
                points = new List<Vector3>(completedPath.vectorPath);
            }

            completedPath.Release(this, false);

            PostToMainThread(() =>
            {
                req.AILerp.destination = req.Target;
                req.OnPathReady?.Invoke(points);
            });
        };

        AstarPath.StartPath(path);
    }

    public void Enqueue(PathRequest request)
    {
        _pendingRequests.Enqueue(request);
    }

    private void PostToMainThread(Action action)
    {
        _mainThreadActions.Enqueue(action);
    }
}
