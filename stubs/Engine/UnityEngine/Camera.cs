// Stand-in for Unity's Camera and Screen: a plain orthographic mapping between screen, viewport and world around the camera's position.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float nearClipPlane { get; set; } = 0.3f;

        // The enabled camera on an active object tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                var cams = GameObject.AllObjects.ToList()
                    .Where(go => go != null && go.activeInHierarchy)
                    .SelectMany(go => go.GetComponents<Camera>())
                    .Where(c => c != null && c.enabled).ToList();
                // Falling back to any enabled camera differs from Unity, whose Camera.main is null
                // when no enabled camera is tagged MainCamera.
                return cams.FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }

        public int pixelWidth => (int)System.Math.Round(rect.width * Screen.width);
        public int pixelHeight => (int)System.Math.Round(rect.height * Screen.height);
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (v.x * 2f - 1f) * orthographicSize * aspect, c.y + (v.y * 2f - 1f) * orthographicSize, c.z + v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3(((w.x - c.x) / (orthographicSize * aspect) + 1f) * 0.5f, ((w.y - c.y) / orthographicSize + 1f) * 0.5f, w.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s) =>
            ViewportToWorldPoint(new Vector3((s.x - rect.x * Screen.width) / pixelWidth, (s.y - rect.y * Screen.height) / pixelHeight, s.z));

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = WorldToViewportPoint(w);
            return new Vector3(rect.x * Screen.width + v.x * pixelWidth, rect.y * Screen.height + v.y * pixelHeight, v.z);
        }
    }

    public sealed class Screen
    {
        /// <summary>
        /// These sizes are fixed at 1920 by 1080, while Unity reports the real window or display
        /// size.
        /// </summary>
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }
}
