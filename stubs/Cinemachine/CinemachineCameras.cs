// Stand-in for Cinemachine 2's virtual cameras (ICinemachineCamera, CinemachineVirtualCameraBase, CinemachineVirtualCamera, CinemachineFreeLook): plain state; the camera's state is its own transform.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        CameraState State { get; }
        GameObject VirtualCameraGameObject { get; }
    }

    public struct CameraState
    {
        public Vector3 FinalPosition { get; internal set; }
        public Quaternion FinalOrientation { get; internal set; }
    }

    public struct LensSettings
    {
        public float FieldOfView;
    }

    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public int m_Priority = 10;
        public Transform m_LookAt;
        public Transform m_Follow;

        public int Priority { get => m_Priority; set => m_Priority = value; }
        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public Transform Follow { get => m_Follow; set => m_Follow = value; }
        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;
        /// <summary>
        /// The state is just this object's transform here, and Follow, LookAt, the lens and any
        /// Body or Aim behaviour are ignored, whereas Cinemachine computes the state through its
        /// pipeline.
        /// </summary>
        public virtual CameraState State => new CameraState { FinalPosition = transform.position, FinalOrientation = transform.rotation };

        private static readonly List<CinemachineVirtualCameraBase> activeInOrder = new List<CinemachineVirtualCameraBase>();

        /// <summary>The enabled virtual camera on an active object with the highest Priority; on a tie, the one that became active last.</summary>
        internal static CinemachineVirtualCameraBase Top()
        {
            var now = Object.FindObjectsOfType<CinemachineVirtualCameraBase>().Where(v => v.isActiveAndEnabled).ToList();
            activeInOrder.RemoveAll(v => !now.Contains(v));
            activeInOrder.AddRange(now.Where(v => !activeInOrder.Contains(v)));
            CinemachineVirtualCameraBase best = null;
            foreach (var vcam in activeInOrder)
                if (best == null || vcam.Priority >= best.Priority) best = vcam;
            return best;
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60f };
    }

    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        public AxisState m_XAxis = new AxisState { m_MaxSpeed = 300f };
        public AxisState m_YAxis = new AxisState { Value = 0.5f, m_MaxSpeed = 2f };
    }
}

namespace Cinemachine.Utility
{
    public static class UnityVectorExtensions { }
}
