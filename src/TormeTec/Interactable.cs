/*
 * A one-shot, non-networked interaction point that works only after Activate has run. A player
 * must hold one of the listed tool types and at least one of the required item. Using it plays an
 * animator trigger and a sound, takes one of the item, and marks it done. GetMessage applies the
 * same checks in the same order as OnTriggerUsed, so the prompt names whatever blocks use. Once
 * Interacted is set both methods return early, so it cannot be used twice.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Devdog.General2;
using Devdog.Rucksack.Items;

namespace TormeTec
{
    public class Interactable : MonoBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
    {
        [SerializeField]
        private ToolType[] toolTypes;

        [SerializeField]
        private bool drainToolCharge;

        [SerializeField]
        private DsItemDefinition itemRequired;

        [SerializeField]
        private Animator interactAnimator;

        [SerializeField]
        private AudioClip interactSound;

        [SerializeField]
        private float interactVolume;

        [SerializeField]
        private string interactVerbage;

        public bool Interacted { get; private set; }

        /// <summary>
        /// Stays false until Activate runs, so an unactivated object neither prompts nor reacts.
        /// </summary>
        private bool activated = false;

        public void Activate()
        {
            activated = true;
        }

        /// <summary>
        /// Restores the finished state by playing the animator trigger and setting Interacted, with
        /// no sound, no item cost and no prompt refresh.
        /// </summary>
        public void SetAlreadyInteracted()
        {
            if(interactAnimator != null)
            {
                interactAnimator.SetTrigger("Interact");
            }

            Interacted = true;
        }

        public string GetMessage(PlayerController player)
        {
            if(!activated || Interacted)
            {
                return string.Empty;
            }

            // An empty toolTypes array means no tool is needed.
            if (toolTypes.Length > 0)
            {
                if (player.CurrentTool == null || !toolTypes.Contains(player.CurrentTool.ToolDefinition.ToolType))
                {
                    return "Requires " + GetToolsRequired();
                }
            }

            if (itemRequired != null)
            {
                if (player.GetItemCount(itemRequired) == 0)
                {
                    return "Requires " + itemRequired.name;
                }
            }

            // With interactVerbage set to "open", the prompt reads "E to open".
            return "E to " + interactVerbage;
        }

        private string GetToolsRequired()
        {
            return string.Join(" or ", toolTypes.Select(ht => Enum.GetName(typeof(ToolType), ht)));
        }

        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!activated || Interacted)
            {
                return;
            }

            PlayerController playerController = character.GetComponent<PlayerController>();
            var player = character as DsPlayer;

            if (toolTypes.Length > 0)
            {
                if (playerController.CurrentTool == null || !toolTypes.Contains(playerController.CurrentTool.ToolDefinition.ToolType))
                {
                    return;
                }
            }

            if (itemRequired != null)
            {
                if (playerController.GetItemCount(itemRequired) == 0)
                {
                    return;
                }
            }

            // Draining needs a tool, so it applies only when toolTypes is non-empty. The
            // interaction then waits for the drain callback and does not happen unless
            // Server_DrainChargeTool calls it.
            if (toolTypes.Length > 0 && drainToolCharge)
            {
                playerController.Server_DrainChargeTool(playerController.CurrentTool.ToolDefinition.ToolType, 1, () =>
                {
                    DoInteraction(playerController, player);
                });
            }
            else
            {
                DoInteraction(playerController, player);
            }
        }

        private void DoInteraction(PlayerController playerController, DsPlayer player)
        {
            if (interactAnimator != null)
            {
                interactAnimator.SetTrigger("Interact");
            }

            if (interactSound != null)
            {
                AudioSource.PlayClipAtPoint(interactSound, transform.position, interactVolume);
            }

            // The item check in OnTriggerUsed already passed, so the player holds at least one to
            // remove.
            if(itemRequired)
            {
                playerController.RemoveItem(itemRequired, 1);
            }

            // Set before RefreshTrigger so the refreshed prompt is already empty.
            Interacted = true;

            player.RefreshTrigger();
        }

        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
        }
    }
}
