/*
 * Timeline clip asset that sets up a camera orbit around a scene transform. It resolves the orbit
 * point and virtual camera from exposed references through the graph's resolver. It then copies
 * the speed, radius, offsets and starting angle into a new CinemachineOrbitBehaviour, which moves
 * the camera each frame.
 */
using Cinemachine;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.Cinemachine
{
    [System.Serializable]
    public class CinemachineOrbitAsset : PlayableAsset
    {
        [SerializeField]
        private ExposedReference<Transform> orbitPoint;
        
        [SerializeField]
        private ExposedReference<CinemachineVirtualCamera> vCam;

        /// <summary>
        /// Degrees per second added to the orbit angle; 30 gives one full circle every 12 seconds.
        /// </summary>
        [SerializeField]
        private float orbitSpeed = 30f;
        
        [SerializeField]
        private float orbitRadius = 5f;
        
        [SerializeField]
        private Vector3 cameraPosOffset = Vector3.zero;

        [SerializeField] 
        private Vector3 cameraRotOffset = Vector3.zero;
        
        /// <summary>
        /// In degrees: 0 places the camera on the point's +X side, and 90 places it on the +Z side.
        /// </summary>
        [SerializeField]
        private float startingAngle;
        
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<CinemachineOrbitBehaviour>.Create(graph);

            var behaviour = playable.GetBehaviour();
            behaviour.orbitPoint = orbitPoint.Resolve(graph.GetResolver());
            behaviour.vCam = vCam.Resolve(graph.GetResolver());
            
            behaviour.orbitSpeed = orbitSpeed;
            behaviour.orbitRadius = orbitRadius;
            behaviour.cameraPosOffset = cameraPosOffset;
            behaviour.cameraRotOffset = cameraRotOffset;
            behaviour.angle = startingAngle;
            
            return playable;
        }
    }
}
