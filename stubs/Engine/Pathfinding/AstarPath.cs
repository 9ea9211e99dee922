// Stand-in for the A* Pathfinding Project's AstarPath: with no graph (it lived in the scene) every point is walkable water and a path is the straight line from start to end.
using Pathfinding;
using UnityEngine;

public class AstarPath
{
    public static readonly AstarPath active = new AstarPath();

    public AstarData data { get; } = new AstarData();

    public NNInfo GetNearest(Vector3 position) => GetNearest(position, NNConstraint.Default);

    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        return new NNInfo { node = new GraphNode { position = (Int3)position } };
    }

    public static void StartPath(Path path, bool pushToFront = false)
    {
        if (path is ABPath ab)
        {
            ab.vectorPath.Clear();
            ab.vectorPath.Add(ab.startPoint);
            ab.vectorPath.Add(ab.endPoint);
        }
        path.callback?.Invoke(path);
    }

    // There are no graphs to scan and no queued graph work: paths are computed when they are started.
    public void Scan(NavGraph graphToScan) { }
    public void Scan(NavGraph[] graphsToScan = null) { }
    public void FlushWorkItems() { }
}

namespace Pathfinding
{
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];
    }

    public abstract class NavGraph
    {
        public string name;
    }

    public class NNConstraint
    {
        public static NNConstraint Default => new NNConstraint();
    }

    public struct NNInfo
    {
        public GraphNode node;
    }

    public class GraphNode
    {
        public Int3 position;
        public bool Walkable { get; set; } = true;
    }

    public struct Int3
    {
        public const int Precision = 1000;
        public int x, y, z;

        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static explicit operator Int3(Vector3 v) =>
            new Int3((int)System.Math.Round(v.x * Precision), (int)System.Math.Round(v.y * Precision), (int)System.Math.Round(v.z * Precision));
        public static explicit operator Vector3(Int3 i) => new Vector3(i.x / (float)Precision, i.y / (float)Precision, i.z / (float)Precision);
    }
}
