/*
 * Animator state behaviour that passes each OnStateMove tick's state info to an optional assigned
 * callback.
 */
using System;
using UnityEngine;

public class ActionActor : StateMachineBehaviour
{
	public Action<AnimatorStateInfo> p_onStateMove;

	public override void OnStateMove (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateMove (animator, stateInfo, layerIndex);
		if (null != p_onStateMove) {
			p_onStateMove (stateInfo);
		}
	}
}
