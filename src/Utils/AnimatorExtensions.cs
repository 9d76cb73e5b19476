/*
 * Extension methods on Unity's Animator that set a trigger or bool parameter and then wait, frame
 * by frame with UniTask, until a named state on base layer 0 has started and finished playing.
 * Each method sets its parameter first, then polls the state info each frame. Callers await the
 * returned UniTask. All state checks use layer 0 and match states by name.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Utils
{
    public static class AnimatorExtensions
    {
        

        /// <summary>
        /// Waits until Animator enters, runs, and completes the named animation.
        /// Stops if Animator is destroyed or deactivated during the wait.
        /// </summary>
        public static async UniTask TriggerAndWaitForAnimationNew(this Animator animator, string animationName, float timeoutSeconds = 5f)
        {
            // Returns at once with a warning when there is nothing to animate; no trigger is set
            // in that case.
            if (animator == null || !animator.gameObject.activeInHierarchy)
            {
                Debug.LogWarning($"[TriggerAndWaitForAnimation] Animator is null or inactive for '{animationName}'");
                return;
            }

            animator.SetTrigger(animationName);

            // ----- Step 1: Wait until animation starts (with timeout) -----
            float elapsed = 0f;
            // Step 1 ends in one of three ways. Reaching the state breaks to step 2. Hitting the
            // timeout returns and skips step 2. A destroyed or deactivated animator ends this
            // loop, and step 2's loop then does not run either.
            while (animator != null && animator.gameObject.activeInHierarchy)
            {
                await UniTask.Yield();
                // elapsed sums frame times after each yield, so with the default 5 seconds at 60
                // fps the method gives up after about 300 frames.
                elapsed += Time.deltaTime;

                AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(0);
                // A transition into the state counts as entered, so a slow blend does not have to
                // finish before step 2 begins.
                bool inAnim = current.IsName(animationName) ||
                              (animator.IsInTransition(0) && animator.GetNextAnimatorStateInfo(0).IsName(animationName));

                if (inAnim) break;

                if (elapsed >= timeoutSeconds)
                {
                    Debug.LogWarning($"[TriggerAndWaitForAnimation] Timed out waiting to enter '{animationName}'");
                    return;
                }
            }

            // ----- Step 2: Wait until animation ends or Animator is destroyed/deactivated -----
            while (animator != null && animator.gameObject.activeInHierarchy)
            {
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                bool inAnim = info.IsName(animationName);

                // Done when the state has played through once (normalizedTime 1 or more), or when
                // the animator has left it and is not mid-transition; no timeout applies here.
                if ((inAnim && info.normalizedTime >= 1f) ||
                    (!inAnim && !animator.IsInTransition(0)))
                    break;

                await UniTask.Yield();
            }
        }
        
        /// <summary>
        /// Same goal without the activeInHierarchy checks. The start wait ends on reaching the
        /// state, after 5 seconds of Time.time, or when the animator is destroyed, and the end wait
        /// then runs in every case.
        /// </summary>
        public static async UniTask TriggerAndWaitForAnimation(this Animator animator, string animationName)
        {
            animator.SetTrigger(animationName);

            // Give Unity one frame to process the trigger
            await UniTask.Yield();

            // Wait until the animation starts
            float startTime = Time.time;
            await UniTask.WaitUntil(() =>
                !animator || Time.time - startTime >= 5f ||
                animator.GetCurrentAnimatorStateInfo(0).IsName(animationName));


            // Wait until the animation completes
            await UniTask.WaitUntil(() =>
            {
                if (animator)
                    return (animator.GetCurrentAnimatorStateInfo(0).IsName(animationName) &&
                           animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) ||
                           (!animator.GetCurrentAnimatorStateInfo(0).IsName(animationName) && !animator.IsInTransition(0));

                // A destroyed animator ends the wait instead of polling forever.
                return true;
            }
            );
        }

        /// <summary>
        /// animationName is used both as the bool parameter and as the state name to wait for.
        /// </summary>
        public static async UniTask SetBoolAndWaitForAnimation(this Animator animator, string animationName, bool value)
        {
            animator.SetBool(animationName, value);

            // Give Unity one frame to process the trigger
            await UniTask.Yield();

            // Wait until the animation starts

            float startTime = Time.time;
            await UniTask.WaitUntil(() =>
                !animator || Time.time - startTime >= 5f ||
                animator.GetCurrentAnimatorStateInfo(0).IsName(animationName));


            // Wait until the animation completes
            await UniTask.WaitUntil(() =>
            {
                if (animator)
                    return (animator.GetCurrentAnimatorStateInfo(0).IsName(animationName) &&
                           animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) ||
                           (!animator.GetCurrentAnimatorStateInfo(0).IsName(animationName) && !animator.IsInTransition(0));

                return true;
            }
            );
        }

        /// <summary>
        /// Unlike the other methods, the bool parameter and the awaited state are named separately.
        /// </summary>
        public static async UniTask SetBoolAndWaitForDifferentAnimation(this Animator animator, string parameterName, string waitingAnimationName, bool value)
        {
            animator.SetBool(parameterName, value);

            // Give Unity one frame to process the trigger
            await UniTask.Yield();

            // Wait until the animation starts

            await UniTask.WaitUntil(() =>
                animator &&
                animator.GetCurrentAnimatorStateInfo(0).IsName(waitingAnimationName) && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);


            // Waits the state's full length in seconds from the frame it was first seen
            // unfinished, not only the part still left to play.
            await UniTask.Delay(TimeSpan.FromSeconds(animator.GetCurrentAnimatorStateInfo(0).length));
        }
    }
}
