/*
 * Relays the recharge animation event to the current player's PlayerController. The controller is
 * cached in Start, so the event must not fire before Start runs.
 */
namespace TormeTec
{
    using UnityEngine;


    public class ToolAnimationEvent : MonoBehaviour
    {
        PlayerController playerController;
        void Start() {
            playerController = Devdog.General2.PlayerManager.currentPlayer.GetComponent<PlayerController>();
        }

        public void RechargeAnimationFinished() {
            playerController.RechargeAnimationFinished();
        }

    }
}
