/*
 * When the server starts, scans every non-null A* graph not named "Grid Graph". It scans all
 * graphs instead when none qualify, and returns early if there is no active AstarPath or no graph
 * data.
 */
using Mirror;
using UnityEngine;
using Pathfinding;
using System.Collections.Generic;

public class ServerMovementSystem : NetworkBehaviour
{
    public override void OnStartServer()
    {
        if (AstarPath.active == null || AstarPath.active.data == null || AstarPath.active.data.graphs == null)
        {
            return;
        }

        List<NavGraph> mapGraphs = new List<NavGraph>();

        foreach (var graph in AstarPath.active.data.graphs)
        {
            if (graph != null && graph.name != "Grid Graph")
            {
                mapGraphs.Add(graph);
            }
        }

        // If the grid graph is the only graph, the fallback scans everything, the grid included.
        if (mapGraphs.Count > 0)
        {
            AstarPath.active.Scan(mapGraphs.ToArray());
            UnityEngine.Debug.Log($"[ServerMovementSystem] Scanned {mapGraphs.Count} valid map graphs.");
        }
        else
        {
            AstarPath.active.Scan();
        }
    }
}
