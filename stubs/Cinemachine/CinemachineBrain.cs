// Stand-in for Cinemachine 2's CinemachineBrain and CinemachineCore: each LateUpdate the brain cuts (no blend) to the live virtual camera, copying its position, rotation and field of view onto its own camera.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, Linear }
        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time)
        {
            m_Style = style;
            m_Time = time;
        }
    }

    public class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }

        [Serializable] public class BrainEvent : UnityEvent<CinemachineBrain> { }

        /// <summary>Raised by each brain after it has placed its camera for the frame.</summary>
        public static BrainEvent CameraUpdatedEvent = new BrainEvent();
    }

    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>Raised when the live virtual camera changes, with (the camera left, the camera now live).</summary>
        [Serializable] public class VcamActivatedEvent : UnityEvent<ICinemachineCamera, ICinemachineCamera> { }

        public VcamActivatedEvent m_CameraActivatedEvent = new VcamActivatedEvent();
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

        private ICinemachineCamera live;

        public Camera OutputCamera => GetComponent<Camera>();
        public ICinemachineCamera ActiveVirtualCamera => CinemachineVirtualCameraBase.Top();

        private void LateUpdate()
        {
            var top = CinemachineVirtualCameraBase.Top();
            if (!ReferenceEquals(top, live))
            {
                var previous = live;
                live = top;
                m_CameraActivatedEvent.Invoke(previous, top);
            }
            if (top != null)
            {
                var state = top.State;
                transform.position = state.FinalPosition;
                transform.rotation = state.FinalOrientation;
                var camera = OutputCamera;
                if (top is CinemachineVirtualCamera vcam && camera != null) camera.fieldOfView = vcam.m_Lens.FieldOfView;
            }
            CinemachineCore.CameraUpdatedEvent.Invoke(this);
        }
    }
}
