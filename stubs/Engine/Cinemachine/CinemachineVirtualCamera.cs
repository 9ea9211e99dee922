// Stand-in for Cinemachine's virtual camera: the scripts hold it in their inspector fields and use none of its members.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour { }
}
