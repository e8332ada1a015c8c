/*
 * Animator state behaviour that, when its state exits, tells the PlayerController above the
 * animated object that unequipping has finished.
 */
using UnityEngine;

namespace TormeTec
{
    public class UnequipBehaviour : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            PlayerController controller = animator.transform.GetComponentInParent<PlayerController>();
            controller.UnequipFinished();
        }
    }
}
