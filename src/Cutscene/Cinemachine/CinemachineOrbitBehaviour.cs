/*
 * Moves a Cinemachine virtual camera around a transform in a horizontal circle on every processed
 * frame and points the camera at it. If no camera was resolved from the clip, it falls back to the
 * object bound to the track. With no camera or no orbit point, it does nothing.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.Cinemachine
{
    public class CinemachineOrbitBehaviour : PlayableBehaviour
    {
        public Transform orbitPoint;
        public float orbitSpeed = 30f;
        public float orbitRadius = 5f;
        public Vector3 cameraPosOffset;
        public Vector3 cameraRotOffset;
        public float angle;

        
        public CinemachineVirtualCamera vCam;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (vCam == null)
            {
                vCam = playerData as CinemachineVirtualCamera;
            }

            if (vCam == null || orbitPoint == null)
            {
                return;
            }

            // Advances by frame time rather than the playable's time, and the angle is never
            // wrapped; the trig calls accept any angle.
            angle += orbitSpeed * Time.deltaTime;

            // Example: at angle 90 with radius 5, the camera sits 0 along X and 5 along Z from the
            // point, at the point's height, before the offset is added.
            var x = orbitPoint.position.x + Mathf.Cos(angle * Mathf.Deg2Rad) * orbitRadius;
            var z = orbitPoint.position.z + Mathf.Sin(angle * Mathf.Deg2Rad) * orbitRadius;

            vCam.transform.position = new Vector3(x, orbitPoint.position.y, z) + cameraPosOffset;
            vCam.transform.LookAt(orbitPoint);
            // Applied after LookAt, so a nonzero offset turns the camera away from facing the
            // point exactly.
            vCam.transform.rotation = Quaternion.Euler(vCam.transform.rotation.eulerAngles + cameraRotOffset);
        }
    }
}
