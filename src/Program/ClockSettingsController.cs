/*
 * Drives an analog clock face and a moon-phase icon on a UI canvas. The hands are set by rotating
 * the hour and minute images about Z. UpdateClock does this at once. AnimateClock does it over
 * several frames, running one coroutine at a time and easing from the hands' current rotation to
 * the target. The moon icon comes from turning a DateTime into a Julian date, reducing it to a
 * fraction of the lunar cycle, mapping that to a DEMoonPhase and looking up its sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace Program
{
    public class ClockSettingsController : SerializedMonoBehaviour
    {
        [SerializeField] private Image minuteImage;

        [SerializeField] private Image hourImage;

        [SerializeField] private Image moonPhaseImage;

        /// <summary>
        /// Filled in the inspector through Odin serialization. UpdateMoonPhase indexes it directly,
        /// so every phase GetDEMoonPhase can return needs an entry or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        [SerializeField] [OdinSerialize] private Dictionary<DEMoonPhase, Sprite> moonPhaseSprites = new();

        private Coroutine animationCoroutine;

        /// <summary>
        /// Updates the clock.
        /// </summary>
        public void UpdateClock(int hour, int minute, bool perfectHour = false)
        {
            // Calculate angles
            float minuteAngle = (-6) * minute; // -(360/60) * minute

            // Negative angles turn the hands clockwise. Example: hour 3, minute 30 gives -90 - 15
            // = -105 degrees, halfway between 3 and 4, while perfectHour keeps -90. Hour 15 gives
            // -450, which points the same way as -90.
            float hourAngle = perfectHour
                ? -30 * hour // -(360/12) * hour
                : -30 * hour - (0.5f * minute); // Hour angle adjusted by minutes

            // Apply rotations directly
            hourImage.rectTransform.localRotation = Quaternion.Euler(0f, 0f, hourAngle);
            minuteImage.rectTransform.localRotation = Quaternion.Euler(0f, 0f, minuteAngle);
        }

        /// <summary>
        /// Smoothly animates the clock to the target time.
        /// </summary>
        public void AnimateClock(int targetHour, int targetMinute, float speedMultiplier, bool perfectHour = false)
        {
            // Stopping the old coroutine keeps two loops from writing the same transforms. The new
            // one starts from wherever the hands were left.
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
            }

            // Calculate angles
            float targetMinuteAngle = (-6) * targetMinute; // -(360/60) * minute

            float targetHourAngle = perfectHour
                ? -30 * targetHour // -(360/12) * hour
                : -30 * targetHour - (0.5f * targetMinute); // Hour angle adjusted by minutes

            animationCoroutine = StartCoroutine(AnimateClockCoroutine(targetHourAngle, targetMinuteAngle, speedMultiplier));
        }

        /// <summary>
        /// Moves both hands from their current Z rotation to the targets over about 1 /
        /// speedMultiplier seconds. It writes an eased angle each frame, then writes the exact
        /// targets and clears the handle.
        /// </summary>
        private IEnumerator AnimateClockCoroutine(float targetHourAngle, float targetMinuteAngle, float speedMultiplier)
        {
            // Get current angles
            float startHourAngle = hourImage.rectTransform.localRotation.eulerAngles.z;
            float startMinuteAngle = minuteImage.rectTransform.localRotation.eulerAngles.z;

            // Calculate delta to prevent half-circle rotation
            float deltaHourAngle = Mathf.Abs(Mathf.DeltaAngle(startHourAngle, targetHourAngle));
            float deltaMinuteAngle = Mathf.Abs(Mathf.DeltaAngle(startMinuteAngle, targetMinuteAngle));

            // Check for exact 180-degree rotation
            bool rotateHourClockwiseOnly = Mathf.Approximately(deltaHourAngle, 180f);
            bool rotateMinuteClockwiseOnly = Mathf.Approximately(deltaMinuteAngle, 180f);

            // Calculate angle difference, enforcing clockwise rotation if needed
            float hourAngleDelta = AdjustIfForcedClockwise(startHourAngle, targetHourAngle, rotateHourClockwiseOnly);
            float minuteAngleDelta = AdjustIfForcedClockwise(startMinuteAngle, targetMinuteAngle, rotateMinuteClockwiseOnly);

            // Animation parameters
            float elapsedTime = 0f;

            while (elapsedTime < 1f)
            {
                // Progress is a 0-to-1 fraction, not seconds: with speedMultiplier 2 the move
                // takes about half a second. The clamp keeps the last frame's overshoot from
                // pushing the easing past 1.
                elapsedTime += Time.deltaTime * speedMultiplier;

                // Smoothly transition angles using an easing function
                float easedProgress = EaseInOutCubic(Mathf.Clamp01(elapsedTime)); // Apply easing

                float hourAngle = startHourAngle + hourAngleDelta * easedProgress;
                float minuteAngle = startMinuteAngle + minuteAngleDelta * easedProgress;

                hourImage.rectTransform.localRotation = Quaternion.Euler(0f, 0f, hourAngle);
                minuteImage.rectTransform.localRotation = Quaternion.Euler(0f, 0f, minuteAngle);

                yield return null;
            }

            // Ensure final angles are exact at the end
            hourImage.rectTransform.localRotation = Quaternion.Euler(0f, 0f, targetHourAngle);
            minuteImage.rectTransform.localRotation = Quaternion.Euler(0f, 0f, targetMinuteAngle);
            animationCoroutine = null;
        }

        // Easing function: Ease In-Out Cubic
        private static float EaseInOutCubic(float t)
        {
            return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3) / 2f;
        }

        /// <summary>
        /// Returns the signed turn from start to end. When forced, a positive (anticlockwise) turn
        /// is swapped for the equal negative one, so +180 becomes -180. Negative turns pass through
        /// unchanged.
        /// </summary>
        internal static float AdjustIfForcedClockwise(float start, float end, bool forceClockwise)
        {
            float delta = Mathf.DeltaAngle(start, end);
            if (forceClockwise)
            {
                // Ensure clockwise (negative) rotation
                return delta > 0f ? delta - 360f : delta;
            }
            return delta;
        }
        
        

        /// <summary>
        /// Updates the moonphase.
        /// 
        /// </summary>
        public void UpdateMoonPhase(DateTime date)
        {
            DEMoonPhase moonPhase = GetDEMoonPhase(date);

            moonPhaseImage.sprite = moonPhaseSprites[moonPhase];
        }

        /// <summary>
        /// Calculates the moon phase.
        ///
        /// https://www.subsystems.us/uploads/9/8/9/4/98948044/moonphase.pdf
        /// 
        /// </summary>
        public static DEMoonPhase GetDEMoonPhase(DateTime date)
        {
            double j = GetJulianDate(date) - 2451550.1;

            double lunarCycle = 29.53058867;

            double phase = j / lunarCycle;

            // Keeping only the fractional part puts the phase in [0, 1) even for earlier dates.
            // Example: 2000-01-01 00:00 has Julian date 2451544.5, so j = -5.6, phase is about
            // -0.19 and then 0.81, a waning crescent.
            phase = phase - Math.Floor(phase);

            // Bands: below 0.03 is new, then waxing crescent to 0.22, first quarter to 0.28,
            // waxing gibbous to 0.47, full to 0.53, waning gibbous to 0.72, last quarter to 0.78
            // and waning crescent to 0.97. Above that it is new again, so new moon wraps around 0.
            if (phase < 0.47)
            {
                if (phase < 0.22)
                {
                    return phase < 0.03 ? DEMoonPhase.NewMoon : DEMoonPhase.WaxingCrescent;
                }

                
                return phase < 0.28 ? DEMoonPhase.FirstQuarter : DEMoonPhase.WaxingGibbous;
            }

            if (phase < 0.72)
            {
                return phase < 0.53 ? DEMoonPhase.FullMoon : DEMoonPhase.WaningGibbous;
            }
            

            if (phase <= 0.97)
            {
                return phase < 0.78 ? DEMoonPhase.LastQuarter : DEMoonPhase.WaningCrescent;
            }

            return DEMoonPhase.NewMoon;
        }

        private static double GetJulianDate(DateTime date)
        {
            int year = date.Year;
            int month = date.Month;
            double day = date.Day + (date.Hour / 24.0) + (date.Minute / 1440.0) + (date.Second / 86400.0);

            // January and February count as months 13 and 14 of the previous year, as the standard
            // Julian date formula requires.
            if (month <= 2)
            {
                year -= 1;
                month += 12;
            }

            int A = year / 100;
            int B = 2 - A + (A / 4);

            double Jd = Math.Floor(365.25 * (year + 4716)) + Math.Floor(30.6001 * (month + 1)) + day + B - 1524.5;

            return Jd;
        }
    }
}
