/*
 * Moves each registered NPC a fixed step toward its current path waypoint on every physics tick.
 * FixedUpdate copies positions, targets, speeds and a stopped flag into temporary native arrays,
 * runs MoveJob over them in parallel and waits for it. It then writes the moved positions back to
 * the transforms and advances an NPC's path index when it reaches a waypoint. The arrays are
 * created and disposed inside the same FixedUpdate call.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public class NpcMovementManager : MonoBehaviour
{
    public List<NpcMovementController> NpcMovementControllers = new();

    private NativeArray<float2> _positions;
    private NativeArray<float2> _targets;
    private NativeArray<float> _speeds;
    private NativeArray<bool> _isStopped;

    private void Start() { } 

    public void RegisterNpc(NpcMovementController npc)
    {
        // Contains keeps an NPC from being listed twice, which would move it twice per tick.
        if (!NpcMovementControllers.Contains(npc))
            NpcMovementControllers.Add(npc);
    }

    private void FixedUpdate()
    {
        // Destroyed controllers compare equal to null in Unity, so they are pruned before indices
        // are built; index i then means the same NPC in the list and in all four arrays.
        NpcMovementControllers.RemoveAll(npc => npc == null);
        int count = NpcMovementControllers.Count;
        if (count == 0) return;

        _positions = new NativeArray<float2>(count, Allocator.TempJob);
        _targets = new NativeArray<float2>(count, Allocator.TempJob);
        _speeds = new NativeArray<float>(count, Allocator.TempJob);
        _isStopped = new NativeArray<bool>(count, Allocator.TempJob);

        for (int i = 0; i < count; i++)
        {
            var npc = NpcMovementControllers[i];
            _positions[i] = new float2(npc.transform.position.x, npc.transform.position.y);
            _speeds[i] = npc.speed;
            // An NPC that is stopped or not flagged _nearby is skipped by both the job and the
            // write-back loop.
            _isStopped[i] = npc.isStopped || !npc._nearby;

            if (npc._serverPath != null && npc._currentPathIndex < npc._serverPath.Count)
            {
                var target = npc._serverPath[npc._currentPathIndex];
                _targets[i] = new float2(target.x, target.y);
            }
        }

        var job = new MoveJob
        {
            Positions = _positions,
            Targets = _targets,
            Speeds = _speeds,
            IsStopped = _isStopped,
            DeltaTime = Time.fixedDeltaTime
        };

        // Complete blocks the main thread until every batch of 64 indices has run, so the arrays
        // can be read straight away.
        var handle = job.Schedule(count, 64);
        handle.Complete();

        for (int i = 0; i < count; i++)
        {
            if (_isStopped[i]) continue;

            var npc = NpcMovementControllers[i];
            npc.transform.position = new Vector3(_positions[i].x, _positions[i].y, 0);

            // The job snaps onto the target once it is within one step, so a reached waypoint
            // shows up here as zero distance. For example, speed 2 with a 0.02 s step moves 0.04
            // per tick, so an NPC 0.03 away lands exactly on the waypoint.
            if (math.distance(_positions[i], _targets[i]) <= 0.001f)
            {
                npc.transform.position = new float3(_targets[i].x, _targets[i].y, 0f);
                npc._currentPathIndex++;
                if (npc._serverPath == null || npc._currentPathIndex >= npc._serverPath.Count)
                {
                    npc.isStopped = true;
                    npc.IdleBeforeNextMoveCaller();
                }
            }
        }

        _positions.Dispose();
        _targets.Dispose();
        _speeds.Dispose();
        _isStopped.Dispose();
    }
}

[BurstCompile]
public struct MoveJob : IJobParallelFor
{
    public NativeArray<float2> Positions;
    [ReadOnly] public NativeArray<float2> Targets;
    [ReadOnly] public NativeArray<float> Speeds;
    [ReadOnly] public NativeArray<bool> IsStopped;
    public float DeltaTime;

    /// <summary>
    /// Moves one NPC straight toward its target by speed times DeltaTime. When the target is within
    /// that step it snaps onto the target rather than overshooting.
    /// </summary>
    public void Execute(int index)
    {
        if (IsStopped[index]) return;

        float2 pos = Positions[index];
        float2 target = Targets[index];
        float speed = Speeds[index];

        float2 toTarget = target - pos;
        float dist = math.length(toTarget);
        float moveStep = speed * DeltaTime;

        if (dist <= moveStep || dist < 0.001f)
        {
            Positions[index] = target;
            return;
        }

        Positions[index] = pos + (toTarget / dist) * moveStep;
    }
}
