/*
 * A networked resource node that players drink from, eat from, or harvest with tools. The node
 * does nothing until Activate sets how many charges it has left. Server-side trigger use picks one
 * path: drink or eat, recharge the held tool, or grant items. That path then spends charges,
 * registers noise with the player's seeker alert system, and calls UpdateModel, which sets the
 * animator and can return the node to SimplePool. GetMessage builds the player's prompt from the
 * same remaining count, and the node syncs no state over the network.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Items;

namespace TormeTec
{
    public partial class Harvestable : NetworkBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
    {
        public MadeOfType madeOf;

        public ToolType[] harvestTools;

        public UnityItemDefinition harvestItem;

        public int perHarvestToolRecharge;

        public NoiseLevel perHarvestNoise;

        /// <summary>
        /// Number of charges a node starts with when Activate gets no count; each harvest spends
        /// one, or several with easyRecharge.
        /// </summary>
        public int numberOfHarvests = 3;

        public int perHarvestItemCount = 1;

        /// <summary>
        /// Extra items added once, on the harvest that takes the last remaining charges.
        /// </summary>
        public int finalHarvestItemCount;

        public NoiseLevel finalHarvestNoise;

        public bool despawnOnHarvest = true;

        public bool alwaysSpawn;

        public bool dontControlNumberOfHarvests;

        public bool rotateOnHit;

        /// <summary>
        /// When set, one use refills the tool by as many charges as it needs, capped by the charges
        /// left on this node, and spends that many charges here.
        /// </summary>
        public bool easyRecharge;

        public AudioClip[] harvestSounds;

        public float harvestSoundVolume = 0.1f;

        public DsUNetTrigger trigger;

        public Animator harvestAnimator;

        public GameObject rangeHandler;

        public int TotalHarvestCount
        {
            get
            {
                // Items the node yields over its life if each harvest takes one charge: 3 harvests
                // × 1 item + a final 2 = 5.
                return numberOfHarvests * perHarvestItemCount + finalHarvestItemCount;
            }
        }
        public int RemainingNumberOfHarvests
        {
            get
            {
                return remainingNumberOfHarvests;
            }
        }

        /// <summary>
        /// Zero until Activate runs; GetMessage and OnTriggerUsed both treat zero or less as
        /// exhausted.
        /// </summary>
        private int remainingNumberOfHarvests;

        public void Activate(int startingNumberOfHarvests = -1)
        {
            trigger = GetComponent<DsUNetTrigger>();

            // -1 means no saved count, so the node starts full from numberOfHarvests; any other
            // value, including 0, is used as given.
            if (startingNumberOfHarvests == -1)
            {
                remainingNumberOfHarvests = numberOfHarvests;
            }
            else
            {
                remainingNumberOfHarvests = startingNumberOfHarvests;
            }

            // Without a range handler the node keeps its count but skips UpdateModel, so the
            // animator is not set and a zero count does not despawn it here.
            if (rangeHandler == null)
            {
                return;
            }

            rangeHandler.SetActive(true);

            UpdateModel();
        }

        public void Deactivate()
        {
            rangeHandler.SetActive(false);
        }

        public void UpdateModel()
        {
            if (harvestAnimator != null)
            {
                // The animator reads the remaining count as "Charges" to pick the node's visual
                // state.
                harvestAnimator.SetInteger("Charges", remainingNumberOfHarvests);
            }

            if (despawnOnHarvest && remainingNumberOfHarvests <= 0)
            {
                // A parent tagged Interactable is despawned first, then this object, so both go
                // back to the pool.
                if (transform.parent != null && transform.parent.CompareTag("Interactable"))
                {
                    SimplePool.Despawn(transform.parent.gameObject);
                }

                SimplePool.Despawn(gameObject);
            }
        }

        public string GetMessage(PlayerController player)
        {
            string trigMessage = string.Empty;

            // An exhausted node shows no prompt, matching OnTriggerUsed, which ignores it.
            if (remainingNumberOfHarvests <= 0)
            {
                return string.Empty;
            }

            // Water and food get a plain-use prompt first; any tool message is appended after it.
            if (madeOf == MadeOfType.Water)
            {
                trigMessage = "E to drink\n";
            }
            else if (madeOf == MadeOfType.Food)
            {
                trigMessage = "E to eat\n";
            }

            // Checks run in order: no tool or the wrong one, then a tool that is already full
            // (only when this node recharges tools), then water with the right tool, then a
            // recharge prompt unless the trigger fires on tool hits.
            if (harvestTools.Length > 0)
            {
                if (player.CurrentTool == null || !harvestTools.Contains(player.CurrentTool.ToolDefinition.ToolType))
                {
                    if (madeOf == MadeOfType.Water)
                    {
                        return trigMessage + "Requires " + GetToolsRequired() + " to collect";
                    }
                    else
                    {
                        return trigMessage + "Requires " + GetToolsRequired() + " to harvest";
                    }
                }
                else if (perHarvestToolRecharge > 0 && player.CurrentTool.ChargesNeeded <= 0)
                {
                    return trigMessage + player.CurrentTool.ToolDefinition.name + " is full";
                }
                else if (madeOf == MadeOfType.Water && harvestTools.Contains(player.CurrentTool.ToolDefinition.ToolType))
                {
                    return trigMessage + "F to take water";
                }

                if (trigger == null || !trigger.triggeredByToolHit)
                {
                    return trigMessage + "E to recharge";
                }
            }

            return trigMessage;
        }

        private string GetToolsRequired()
        {
            // Joins the enum names of the accepted tools with " or "; it is only called when
            // harvestTools is non-empty.
            return string.Join(" or ", harvestTools.Select(ht => Enum.GetName(typeof(ToolType), ht)));
        }

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            // ServerCallback already skips non-server calls; this repeats the guard inside the
            // body.
            if (!NetworkServer.active)
            {
                return;
            }

            if (remainingNumberOfHarvests <= 0)
            {
                return;
            }

            var player = character as DsPlayer;
            // The alternate trigger, which GetMessage shows as F for water, sends water and food
            // down the tool branch instead of drinking or eating.
            bool altTrigger = player.AltTrigger;
            bool harvested = false;

            PlayerController playerController = character.GetComponent<PlayerController>();

            if (madeOf == MadeOfType.Water && !altTrigger)
            {
                if (harvestSounds.Length > 0)
                {
                    AudioSource.PlayClipAtPoint(harvestSounds[UnityEngine.Random.Range(0, harvestSounds.Length)], transform.position,harvestSoundVolume);
                }
                // The per-harvest recharge value doubles as the amount drunk or eaten.
                playerController.Drink(perHarvestToolRecharge);
                harvested = true;
            }
            else if (madeOf == MadeOfType.Food && !altTrigger)
            {
                if (harvestSounds.Length > 0)
                {
                    AudioSource.PlayClipAtPoint(harvestSounds[UnityEngine.Random.Range(0, harvestSounds.Length)], transform.position, harvestSoundVolume);
                }
                playerController.Eat(perHarvestToolRecharge);
                harvested = true;
            }
            else
            {
                // With no tool held nothing happens and no charge is spent.
                if(playerController.CurrentTool == null)
                {
                    return;
                }

                if (!harvestTools.Contains(playerController.CurrentTool.ToolDefinition.ToolType))
                {
                    // A tool that doesn't fit still plays its hit effect on this material, but the
                    // node keeps its charges.
                    playerController.PerformCurrentToolHitFX(madeOf);
                    return;
                }
                else if (perHarvestToolRecharge > 0 && harvestTools.Contains(playerController.CurrentTool.ToolDefinition.ToolType) && playerController.CurrentTool.ChargeCount < playerController.CurrentTool.ToolDefinition.MaximumCharges)
                {
                    // This branch covers the right tool, on a node that recharges tools, with a
                    // tool that is not full. Example with easyRecharge: 3 charges left and a tool
                    // that needs 5 give recharge = 3, so the tool gets 3 × perHarvestToolRecharge
                    // and DoHarvest spends all 3.
                    var recharge = 1;

                    if(easyRecharge)
                    {
                        recharge = Mathf.Min(remainingNumberOfHarvests, playerController.CurrentTool.ChargesNeeded);
                    }

                    playerController.Server_RechargeTool(playerController.CurrentTool.ToolDefinition.ToolType, recharge * perHarvestToolRecharge ,() =>
                    {
                        // Granting and spending wait for the recharge callback, so nothing changes
                        // unless Server_RechargeTool invokes it. The return below keeps DoHarvest
                        // from running a second time.
                        harvested = true;

                        DoHarvest(player, playerController, altTrigger, harvested, recharge);
                    });
                    return;
                }
            }

            // Reached after drinking, eating, or holding a matching tool that doesn't recharge or
            // is already full; the last case passes harvested=false and relies on DoHarvest to set
            // it.
            DoHarvest(player, playerController, altTrigger, harvested, 1);
        }

        private void DoHarvest(DsPlayer player, PlayerController playerController, bool altTrigger, bool harvested, int numHarvests)
        {
            // Plain drinking grants nothing and plays no effect, but its charge is still spent
            // below because harvested arrives true.
            if (madeOf == MadeOfType.Water && !altTrigger)
            {
                //noFX
            }
            else
            {
                if (harvestItem != null)
                {
                    // With harvestItem set, any path that reaches here counts as a harvest;
                    // without it, a tool harvest spends nothing.
                    if (remainingNumberOfHarvests > 0)
                    {
                        harvested = true;

                        if (perHarvestItemCount > 0)
                        {
                            // perHarvestItemCount is granted once per call, even when numHarvests
                            // is larger.
                            playerController.CreateAndAddItem(harvestItem, perHarvestItemCount, true);
                        }
                    }

                    // The final bonus is granted when this harvest takes the last ones, before the
                    // decrement below.
                    if (harvested && remainingNumberOfHarvests <= numHarvests && finalHarvestItemCount > 0)
                    {
                        playerController.CreateAndAddItem(harvestItem, finalHarvestItemCount, true);
                    }

                    playerController.PerformCurrentToolHitFX(madeOf);
                }
            }

            if (harvested)
            {
                // Reaching exactly zero registers the final noise unless it is None; every other
                // harvest registers the per-harvest noise, including a last one with no final
                // noise set.
                remainingNumberOfHarvests-= numHarvests;

                if (remainingNumberOfHarvests == 0 && finalHarvestNoise != NoiseLevel.None)
                {
                    playerController.seekerAlertSystem.Server_RegisterNoise(transform.position, finalHarvestNoise);
                }
                else
                {
                    playerController.seekerAlertSystem.Server_RegisterNoise(transform.position, perHarvestNoise);
                }
            }

            // Runs even when nothing was harvested and may despawn the node; RefreshTrigger
            // afterwards rebuilds the prompt from the new count.
            UpdateModel();

            player.RefreshTrigger();
        }

        [ServerCallback]
        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
            {
                return;
            }
        }

        void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Writes nothing and reports no change, so this component does not sync
            // remainingNumberOfHarvests.
            return false;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }
}
