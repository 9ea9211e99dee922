// Stand-in for Unity's 2D physics: ray and circle queries and trigger callbacks as plain geometry over the live 2D colliders' world shapes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = new Vector3(size.x * 0.5f, size.y * 0.5f, size.z * 0.5f); }
        public Vector3 size { get => new Vector3(extents.x * 2f, extents.y * 2f, extents.z * 2f); set => extents = new Vector3(value.x * 0.5f, value.y * 0.5f, value.z * 0.5f); }
        public Vector3 min { get => new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z); set => SetMinMax(value, max); }
        public Vector3 max { get => new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z); set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = new Vector3((max.x - min.x) * 0.5f, (max.y - min.y) * 0.5f, (max.z - min.z) * 0.5f);
            center = new Vector3(min.x + extents.x, min.y + extents.y, min.z + extents.z);
        }
        public override string ToString() => $"Center: {center}, Extents: {extents}";
    }

    public struct LayerMask
    {
        private int m_Mask;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // Unity's built-in layers; user layers have no names here.
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);
    }

    /// <summary>
    /// Unity's RaycastHit2D also reports point, normal and fraction, and converts to bool, giving
    /// true when something was hit. This one holds only the collider and the distance, so a test
    /// such as if (hit) does not compile against it.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public enum CapsuleDirection2D { Vertical = 0, Horizontal = 1 }

    public class Collider2D : Behaviour
    {
        // Every collider made, in order, so the queries need not walk all objects.
        internal static readonly List<Collider2D> All = new List<Collider2D>();
        public Collider2D() { All.Add(this); }

        public bool isTrigger;
        public Vector2 offset;
        public Bounds bounds
        {
            get
            {
                var s = WorldShape();
                float z = transform.position.z;
                if (s == null) return new Bounds(transform.position, new Vector3(0f, 0f, 0f));
                var b = new Bounds();
                b.SetMinMax(new Vector3(s.MinX, s.MinY, z), new Vector3(s.MaxX, s.MaxY, z));
                return b;
            }
        }

        // The collider's shape in world space, or null when it has none.
        internal virtual Shape2D WorldShape() => null;
        internal Vector2 World(float x, float y) { Vector3 p = transform.TransformPoint(new Vector3(offset.x + x, offset.y + y, 0f)); return new Vector2(p.x, p.y); }
        internal float ScaleX => Math.Abs(transform.lossyScale.x);
        internal float ScaleY => Math.Abs(transform.lossyScale.y);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        internal override Shape2D WorldShape()
        {
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            return Shape2D.Poly(new[] { new[] { World(-hx, -hy), World(hx, -hy), World(hx, hy), World(-hx, hy) } });
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Shape2D WorldShape()
        {
            Vector2 c = World(0f, 0f);
            return Shape2D.Capsule(c, c, radius * Math.Max(ScaleX, ScaleY));
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);
        public CapsuleDirection2D direction = CapsuleDirection2D.Vertical;
        internal override Shape2D WorldShape()
        {
            Vector2 c = World(0f, 0f);
            float sx = size.x * ScaleX, sy = size.y * ScaleY;
            bool vertical = direction == CapsuleDirection2D.Vertical;
            float r = (vertical ? sx : sy) * 0.5f;
            float half = Math.Max(0f, (vertical ? sy : sx) * 0.5f - r);
            Vector3 axis = vertical ? transform.up : transform.right;
            return Shape2D.Capsule(new Vector2(c.x - axis.x * half, c.y - axis.y * half), new Vector2(c.x + axis.x * half, c.y + axis.y * half), r);
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> _paths = new List<Vector2[]> { new Vector2[0] };
        public int pathCount
        {
            get => _paths.Count;
            set { while (_paths.Count < value) _paths.Add(new Vector2[0]); if (value < _paths.Count) _paths.RemoveRange(value, _paths.Count - value); }
        }
        public void SetPath(int index, Vector2[] points)
        {
            if (index >= pathCount) pathCount = index + 1;
            _paths[index] = (Vector2[])points.Clone();
        }
        internal override Shape2D WorldShape()
        {
            var polys = _paths.Where(p => p.Length > 0).Select(p => p.Select(v => World(v.x, v.y)).ToArray()).ToArray();
            return polys.Length == 0 ? null : Shape2D.Poly(polys);
        }
    }

    // A world-space shape: polygons (even-odd over all paths) or a capsule (segment A-B swept by radius R; a circle when A == B).
    internal sealed class Shape2D
    {
        public Vector2[][] Polys;
        public float Ax, Ay, Bx, By, R;
        public float MinX, MinY, MaxX, MaxY;

        public static Shape2D Poly(Vector2[][] polys)
        {
            var s = new Shape2D { Polys = polys, MinX = float.MaxValue, MinY = float.MaxValue, MaxX = float.MinValue, MaxY = float.MinValue };
            foreach (var p in polys) foreach (var v in p)
            {
                s.MinX = Math.Min(s.MinX, v.x); s.MinY = Math.Min(s.MinY, v.y);
                s.MaxX = Math.Max(s.MaxX, v.x); s.MaxY = Math.Max(s.MaxY, v.y);
            }
            return s;
        }

        public static Shape2D Capsule(Vector2 a, Vector2 b, float r) => new Shape2D
        {
            Ax = a.x, Ay = a.y, Bx = b.x, By = b.y, R = r,
            MinX = Math.Min(a.x, b.x) - r, MinY = Math.Min(a.y, b.y) - r, MaxX = Math.Max(a.x, b.x) + r, MaxY = Math.Max(a.y, b.y) + r
        };

        private IEnumerable<(float, float, float, float)> Edges()
        {
            foreach (var p in Polys)
                for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
                    yield return (p[j].x, p[j].y, p[i].x, p[i].y);
        }

        public bool Contains(float px, float py)
        {
            if (Polys == null) return SegPointDist(Ax, Ay, Bx, By, px, py) <= R;
            bool inside = false;
            foreach (var (x1, y1, x2, y2) in Edges())
                if ((y1 > py) != (y2 > py) && px < (x2 - x1) * (py - y1) / (y2 - y1) + x1) inside = !inside;
            return inside;
        }

        public bool BoxesTouch(Shape2D o) => MinX <= o.MaxX && o.MinX <= MaxX && MinY <= o.MaxY && o.MinY <= MaxY;

        public bool Overlaps(Shape2D o)
        {
            if (!BoxesTouch(o)) return false;
            if (Polys == null && o.Polys == null) return SegSegDist(Ax, Ay, Bx, By, o.Ax, o.Ay, o.Bx, o.By) <= R + o.R;
            if (Polys == null) return o.Overlaps(this);
            if (o.Polys == null)
                return Contains(o.Ax, o.Ay) || Edges().Any(e => SegSegDist(e.Item1, e.Item2, e.Item3, e.Item4, o.Ax, o.Ay, o.Bx, o.By) <= o.R);
            if (o.Polys.Any(p => p.Any(v => Contains(v.x, v.y))) || Polys.Any(p => p.Any(v => o.Contains(v.x, v.y)))) return true;
            var oe = o.Edges().ToList();
            return Edges().Any(e => oe.Any(f => SegSegDist(e.Item1, e.Item2, e.Item3, e.Item4, f.Item1, f.Item2, f.Item3, f.Item4) <= 0f));
        }

        // Distance along the ray (unit direction) to where it enters the shape, or -1.
        public float RayEntry(float ox, float oy, float dx, float dy)
        {
            if (Contains(ox, oy)) return 0f;
            float best = float.MaxValue;
            void Seg(float x1, float y1, float x2, float y2)
            {
                float ex = x2 - x1, ey = y2 - y1, den = dx * ey - dy * ex;
                if (Math.Abs(den) < 1e-12f) return;
                float t = ((x1 - ox) * ey - (y1 - oy) * ex) / den, u = ((x1 - ox) * dy - (y1 - oy) * dx) / den;
                if (t >= 0f && u >= 0f && u <= 1f) best = Math.Min(best, t);
            }
            void Circle(float cx, float cy)
            {
                float fx = ox - cx, fy = oy - cy, b = fx * dx + fy * dy, c = fx * fx + fy * fy - R * R, disc = b * b - c;
                if (disc < 0f) return;
                float t = -b - (float)Math.Sqrt(disc);
                if (t >= 0f) best = Math.Min(best, t);
            }
            if (Polys != null) foreach (var (x1, y1, x2, y2) in Edges()) Seg(x1, y1, x2, y2);
            else
            {
                Circle(Ax, Ay); Circle(Bx, By);
                float lx = Bx - Ax, ly = By - Ay, len = (float)Math.Sqrt(lx * lx + ly * ly);
                if (len > 0f)
                {
                    float nx = -ly / len * R, ny = lx / len * R;
                    Seg(Ax + nx, Ay + ny, Bx + nx, By + ny); Seg(Ax - nx, Ay - ny, Bx - nx, By - ny);
                }
            }
            return best == float.MaxValue ? -1f : best;
        }

        private static float SegPointDist(float ax, float ay, float bx, float by, float px, float py)
        {
            float ex = bx - ax, ey = by - ay, l2 = ex * ex + ey * ey;
            float t = l2 > 0f ? Math.Clamp(((px - ax) * ex + (py - ay) * ey) / l2, 0f, 1f) : 0f;
            float qx = ax + t * ex - px, qy = ay + t * ey - py;
            return (float)Math.Sqrt(qx * qx + qy * qy);
        }

        private static float Cross(float ax, float ay, float bx, float by, float cx, float cy) => (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);

        private static float SegSegDist(float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy)
        {
            float d1 = Cross(ax, ay, bx, by, cx, cy), d2 = Cross(ax, ay, bx, by, dx, dy);
            float d3 = Cross(cx, cy, dx, dy, ax, ay), d4 = Cross(cx, cy, dx, dy, bx, by);
            if (((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f))) return 0f;
            return Math.Min(Math.Min(SegPointDist(ax, ay, bx, by, cx, cy), SegPointDist(ax, ay, bx, by, dx, dy)),
                            Math.Min(SegPointDist(cx, cy, dx, dy, ax, ay), SegPointDist(cx, cy, dx, dy, bx, by)));
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        // The enabled colliders on live, active objects in the given layers, with their world shapes.
        private static List<(Collider2D col, Shape2D shape)> Live(int layerMask)
        {
            var list = new List<(Collider2D, Shape2D)>();
            Collider2D.All.RemoveAll(c => c.destroyed || (c.gameObject != null && c.gameObject.destroyed));
            foreach (Collider2D c in Collider2D.All.ToList())
            {
                GameObject go = c.gameObject;
                if (go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0 || !c.enabled) continue;
                Shape2D s = c.WorldShape();
                if (s != null) list.Add((c, s));
            }
            return list;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var all = RaycastAll(origin, direction, distance, layerMask);
            return all.Length > 0 ? all[0] : default;
        }

        // A zero direction tests the origin point; results are ordered by distance, then by the lowest z.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            float len = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            float dx = len > 0f ? direction.x / len : 0f, dy = len > 0f ? direction.y / len : 0f;
            var hits = new List<RaycastHit2D>();
            foreach (var (c, s) in Live(layerMask))
            {
                float t = len > 0f ? s.RayEntry(origin.x, origin.y, dx, dy) : (s.Contains(origin.x, origin.y) ? 0f : -1f);
                if (t < 0f || t > distance) continue;
                hits.Add(new RaycastHit2D { collider = c, distance = t });
            }
            // Unity sorts RaycastAll results by distance only; ordering ties by the lowest z is
            // extra to this stub.
            return hits.OrderBy(h => h.distance).ThenBy(h => h.collider.transform.position.z).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Shape2D circle = Shape2D.Capsule(point, point, radius);
            return Live(layerMask).Where(e => e.shape.Overlaps(circle)).Select(e => e.col).OrderBy(c => c.transform.position.z).ToArray();
        }

        private struct Pair
        {
            public Collider2D A, B;
        }

        private sealed class PairComparer : IEqualityComparer<Pair>
        {
            public bool Equals(Pair x, Pair y) =>
                (ReferenceEquals(x.A, y.A) && ReferenceEquals(x.B, y.B)) || (ReferenceEquals(x.A, y.B) && ReferenceEquals(x.B, y.A));
            public int GetHashCode(Pair p) => RuntimeHelpers.GetHashCode(p.A) ^ RuntimeHelpers.GetHashCode(p.B);
        }

        private static HashSet<Pair> _touching = new HashSet<Pair>(new PairComparer());

        // Once per frame: OnTriggerEnter2D / OnTriggerStay2D / OnTriggerExit2D for pairs of overlapping colliders where one is a trigger.
        internal static void Step()
        {
            // Unlike Unity, no Rigidbody2D is looked for, so two colliders without rigidbodies
            // still get trigger messages. Every layer is taken and the layer collision matrix is
            // not applied, so layers that Unity would keep apart still trigger each other here.
            var live = Live(AllLayers);
            var now = new HashSet<Pair>(new PairComparer());
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var (a, sa) = live[i];
                    var (b, sb) = live[j];
                    if ((a.isTrigger || b.isTrigger) && !ReferenceEquals(a.gameObject, b.gameObject) && sa.Overlaps(sb))
                        now.Add(new Pair { A = a, B = b });
                }
            var before = _touching;
            _touching = now;
            foreach (var p in now.ToList()) Send(p, before.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var p in before.Where(p => !now.Contains(p)).ToList()) Send(p, "OnTriggerExit2D");
        }

        private static void Send(Pair p, string message)
        {
            Deliver(p.A, p.B, message);
            Deliver(p.B, p.A, message);
        }

        // As in Unity, the message goes to every MonoBehaviour on the object, disabled ones included.
        private static void Deliver(Collider2D self, Collider2D other, string message)
        {
            GameObject go = self.gameObject;
            if (go == null || !go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                if (mb != null) Messages.Send(mb, message, other);
        }
    }
}
