/*
 * Raises the static OnAnimationComplete event with "PageForward" or "PageBack" when the
 * TurnPageForward or TurnPageBack state exits; other states raise nothing.
 */
using System;
using UnityEngine;

public class PageAnimationStateBehaviour : StateMachineBehaviour
{
    public static event Action<string> OnAnimationComplete;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.IsName("TurnPageForward")) OnAnimationComplete?.Invoke("PageForward");
        else if (stateInfo.IsName("TurnPageBack")) OnAnimationComplete?.Invoke("PageBack");
    }
}
