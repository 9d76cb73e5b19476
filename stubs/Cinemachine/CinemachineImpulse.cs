// Stand-in for Cinemachine 2's impulse source and listener: plain settings; there is no picture to shake, so an impulse has no effect.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseDefinition
    {
        public enum ImpulseTypes { Uniform, Dissipating, Propagating }
        public enum ImpulseShapes { Custom, Recoil, Bump, Explosion, Rumble }

        public ImpulseTypes m_ImpulseType;
        public ImpulseShapes m_ImpulseShape;
        public float m_ImpulseDuration = 0.2f;
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public CinemachineImpulseDefinition m_ImpulseDefinition = new CinemachineImpulseDefinition();

        /// <summary>
        /// This stub's body is empty, whereas Cinemachine emits an impulse that listeners use to
        /// shake cameras.
        /// </summary>
        public void GenerateImpulseWithVelocity(Vector3 velocity) { }
    }

    public abstract class CinemachineExtension : MonoBehaviour { }

    public class CinemachineImpulseListener : CinemachineExtension
    {
        public CinemachineCore.Stage m_ApplyAfter = CinemachineCore.Stage.Aim;
        public int m_ChannelMask = 1;
        public float m_Gain = 1f;
        public bool m_UseCameraSpace = true;
    }
}
