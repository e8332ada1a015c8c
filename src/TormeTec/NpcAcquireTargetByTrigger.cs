/*
 * Hands the player's transform to an NpcController while the player is inside this object's
 * trigger collider, and clears it when the player leaves.
 */
using UnityEngine;

namespace TormeTec
{
    /// <summary>
    /// Makes an NPC face the player when the player enters the specified trigger collider
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class NpcAcquireTargetByTrigger : MonoBehaviour
    {
        [SerializeField] private NpcController npcController;
        [SerializeField] private bool standOnAcquisition;

        void Start()
        {
            // If no controller is assigned in the inspector, the nearest one up the hierarchy is
            // used.
            if (npcController == null)
                npcController = GetComponentInParent<NpcController>();
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player")) 
                npcController.SetLookTarget(other.transform, standOnAcquisition);
        }
        
        /// <summary>
        /// The look target is cleared without a stand flag, so the NPC keeps its current pose.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player")) 
                npcController.SetLookTarget(null);
        }
    }
}
