// Stand-in for the A* Pathfinding Project's AILerp: follows its path (a straight line to destination) at speed, repaths every repathRate seconds, and moves its transform itself when canMove is set.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class AILerp : MonoBehaviour
    {
        public float speed = 3f;
        public bool canSearch = true;
        public float repathRate = 0.5f;
        public bool canMove = true;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public float rotationSpeed = 10f;
        public Vector3 destination = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

        // Kept public as the scripts set them after each MovementUpdate.
        public Vector3 previousPosition1;
        public Vector3 simulatedPosition;
        public Quaternion simulatedRotation = Quaternion.identity;

        List<Vector3> points;
        float distance;
        float lastRepath = float.NegativeInfinity;

        Vector3 position => updatePosition ? transform.position : simulatedPosition;

        void Awake()
        {
            simulatedPosition = previousPosition1 = transform.position;
            simulatedRotation = transform.rotation;
        }

        void Update()
        {
            if (canSearch && Time.time - lastRepath >= repathRate) SearchPath();
            if (canMove)
            {
                MovementUpdate(Time.deltaTime, out Vector3 nextPosition, out Quaternion nextRotation);
                previousPosition1 = simulatedPosition = nextPosition;
                simulatedRotation = nextRotation;
                if (updatePosition) transform.position = nextPosition;
                if (updateRotation) transform.rotation = nextRotation;
            }
        }

        public void SearchPath()
        {
            if (float.IsPositiveInfinity(destination.x)) return;
            lastRepath = Time.time;
            AstarPath.StartPath(ABPath.Construct(position, destination, OnPathComplete));
        }

        void OnPathComplete(Path p) => SetPath(p, false);

        public void SetPath(Path path, bool updateDestination = true)
        {
            points = path == null || path.error ? null : new List<Vector3>(path.vectorPath);
            distance = 0f;
            if (updateDestination && path is ABPath ab) destination = ab.endPoint;
        }

        public void Teleport(Vector3 newPosition, bool clearPath = true)
        {
            if (clearPath) points = null;
            simulatedPosition = previousPosition1 = newPosition;
            if (updatePosition) transform.position = newPosition;
            if (clearPath) SearchPath();
        }

        public void MovementUpdate(float deltaTime, out Vector3 nextPosition, out Quaternion nextRotation)
        {
            if (updatePosition) simulatedPosition = transform.position;
            if (updateRotation) simulatedRotation = transform.rotation;
            nextRotation = simulatedRotation;
            if (points == null || points.Count == 0)
            {
                nextPosition = simulatedPosition;
                return;
            }
            distance += deltaTime * speed;
            nextPosition = PointAt(distance, out Vector3 direction);
            if (direction != Vector3.zero)
            {
                // Rotation is always about the z axis, with local up along the travel direction,
                // as in AILerp's YAxisForward orientation; this stub has no orientation setting.
                // For example, a direction of (1, 0) gives atan2 0° minus 90, so -90°.
                var target = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f);
                nextRotation = Quaternion.Slerp(simulatedRotation, target, deltaTime * rotationSpeed);
            }
        }

        // The point at the given distance along the path, clamped to its end, and the direction of that segment.
        Vector3 PointAt(float d, out Vector3 direction)
        {
            direction = Vector3.zero;
            for (int i = 0; i < points.Count - 1; i++)
            {
                Vector3 seg = points[i + 1] - points[i];
                float len = seg.magnitude;
                if (len <= 0f) continue;
                direction = seg / len;
                if (d <= len) return points[i] + direction * d;
                d -= len;
            }
            return points[points.Count - 1];
        }
    }
}
