/*
 * Gives Cinemachine cameras an earthquake-style shake by firing a series of short random impulses
 * whose strength fades out over a set duration. Awake sets up the required impulse source to emit
 * uniform rumble kicks of KickDuration seconds. It also adds an impulse listener to every virtual
 * camera in the scene that lacks one, so the kicks reach those cameras. Shake starts a coroutine
 * that sends one kick per interval, and any shake already running is stopped first.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;
[RequireComponent(typeof(CinemachineImpulseSource))]
public class CameraShake : MonoBehaviour
{
    [SerializeField] private float duration = 0.5f;
    [SerializeField] private float magnitude = 0.15f;
    [SerializeField] private float frequency = 25f;

    private const float KickDuration = 0.08f; // seconds for each impulse “kick”
    private CinemachineImpulseSource impulseSource;
    private Coroutine shakeCoroutine;

    private void Awake()
    {
        impulseSource = GetComponent<CinemachineImpulseSource>();
        ConfigureImpulseSource();
        EnsureImpulseListenersOnVirtualCameras();
    }

    private void ConfigureImpulseSource()
    {
        impulseSource.m_ImpulseDefinition.m_ImpulseType = CinemachineImpulseDefinition.ImpulseTypes.Uniform;
        impulseSource.m_ImpulseDefinition.m_ImpulseShape = CinemachineImpulseDefinition.ImpulseShapes.Rumble;
        impulseSource.m_ImpulseDefinition.m_ImpulseDuration = KickDuration;
    }
    
    private void EnsureImpulseListenersOnVirtualCameras()
    {
        // Only virtual cameras that exist when Awake runs are found here, so a camera created
        // later gets no listener from this component.
        var vcams = FindObjectsOfType<CinemachineVirtualCameraBase>();
        foreach (var vcam in vcams)
        {
            if (!vcam.GetComponent<CinemachineImpulseListener>())
            {
                var listener = vcam.gameObject.AddComponent<CinemachineImpulseListener>();
                listener.m_Gain = 1f;
                // The mask selects channel bit 0 only, so the listener reacts to impulses sent on
                // the first channel.
                listener.m_ChannelMask = 1 << 0;
                listener.m_UseCameraSpace = true;
                listener.m_ApplyAfter = CinemachineCore.Stage.Noise;
            }
        }
    }

    public void Shake()
    {
        Shake(duration, magnitude, frequency);
    }

    public void Shake(float duration, float magnitude, float frequency)
    {
        // A new request restarts the shake from full strength instead of stacking a second
        // coroutine on the first.
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
        }
        //use cinemachine impulse
        shakeCoroutine = StartCoroutine(EarthquakeRoutine(duration, magnitude, frequency));

    }

    private IEnumerator EarthquakeRoutine(float duration, float magnitude, float frequency)
    {
        // The interval is the time between kicks. For example, frequency 25 gives 0.04 s. The
        // clamp also keeps values below 1 (including 0) at one kick per second, which avoids a
        // division by zero.
        float interval = 1f / Mathf.Max(1f, frequency);
        float elapsed = 0f;

        // A duration of zero or less fires no kicks. With the defaults of 0.5 s and 0.04 s,
        // elapsed steps 0, 0.04, … 0.48, giving about 13 kicks. Halfway through, SmoothStep(0.5)
        // is 0.5, so the kick strength is half of magnitude.
        while (elapsed < duration)
        {
            // Amplitude ease-out (1 → 0)
            float fade = 1f - Mathf.SmoothStep(0f, 1f, elapsed / duration);

            // Random planar (local XY) shake
            Vector3 rand = new Vector3(UnityEngine.Random.Range(-1f, 1f),
                UnityEngine.Random.Range(-1f, 1f),
                0f).normalized * (magnitude * fade);

            // Fire a short “kick” lasting KickDuration
            impulseSource.GenerateImpulseWithVelocity(rand);

            elapsed += interval;
            yield return new WaitForSeconds(interval);
        }

        // Clearing the handle means a later Shake call does not try to stop a coroutine that has
        // already finished.
        shakeCoroutine = null;
    }

    
    //used by unity hookups for inspector
    public void TestCameraShake()
    {
        Shake();
    }
}
