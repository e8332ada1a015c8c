/*
 * Forwards the input model's animation event to the linked ItemCrafter's server finishing handler.
 */
using UnityEngine;

namespace TormeTec
{
    public class ItemCrafterAnimationAlert : MonoBehaviour
    {
        public ItemCrafter itemCrafter;

        public void CraftingAnimationFinished()
        {
            itemCrafter.Server_CraftingAnimationFinished();
        }
    }
}
