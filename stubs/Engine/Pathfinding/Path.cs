// Stand-in for the A* Pathfinding Project's paths: an ABPath from a start to an end point, filled by AstarPath.StartPath.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public OnPathDelegate callback;
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
        public string errorLog = "";

        // Paths are not pooled here, so claiming and releasing keep nothing.
        public void Claim(object o) { }
        public void Release(object o, bool silent = false) { }
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null) =>
            new ABPath { startPoint = start, endPoint = end, callback = callback };
    }
}
