// Stand-in for Cinemachine's virtual camera: holds Follow, LookAt and the lens, and keeps its x/y on Follow each LateUpdate.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 5f };

        void LateUpdate()
        {
            if (Follow != null) transform.position = new Vector3(Follow.position.x, Follow.position.y, transform.position.z);
        }
    }
}
