/*
 * Holds a pool of charges that players move to and from their current tool, and in water-source
 * mode players can also drink from it. OnTriggerUsed runs on the server only and maps keys to
 * actions. On an ordinary charger, E fills the tool and F empties it into the pool. At a water
 * source, E drinks, F fills the tool and G pours it back. GetMessage lists the same choices.
 * chargeCount is a SyncVar, so server changes reach clients, and Awake, SetCharges and
 * ChangeCharges each redraw the indicator.
 */
using Devdog.General2;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
	public partial class ToolCharger : NetworkBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
	{
		private enum ChargeState
		{
			Full = 0,
			Some = 1,
			Empty = 2
		}

        public int maximumCharges;
        public int startingCharges;
        public ToolType[] toolTypes;
        /// <summary>
        /// Cap on charges moved into a tool per use. A value of -1 lifts the cap, so only the pool
        /// and the tool's need limit the transfer.
        /// </summary>
        public int rechargePerUse;
        public bool isWaterSource;
        public int waterSourceDrinkAmount;
        public AudioClip directUseSound;
        public float directUseVolume;
        public Transform indicator;
        public Vector3 indicatorEmptyPosition;
        public Vector3 indicatorFullPosition;
        public Vector3 indicatorEmptyScale;
        public Vector3 indicatorFullScale;

        [SyncVar]
        private int chargeCount;
        public int ChargeCount { get { return chargeCount; } }

        private ITrigger trigger;

		private void Awake()
		{
            trigger = GetComponent<ITrigger>();
            chargeCount = startingCharges;

            RefreshIndicator();
        }

        /// <summary>
        /// Replaces the pool outright rather than adding to it, then redraws the indicator.
        /// </summary>
        public void SetCharges(int charges)
        {
            chargeCount = charges;
            RefreshIndicator();
        }

        public string GetMessage(PlayerController player)
        {
            var message = string.Empty;

            if (isWaterSource && chargeCount > 0)
            {
                message = "E to drink";
            }

            // Tool lines appear only for a held tool whose type is in toolTypes. Filling needs
            // charge in the pool and a tool that needs some. Emptying needs charge in the tool and
            // room in the pool.
            if (player.CurrentTool != null && toolTypes.Contains(player.CurrentTool.ToolDefinition.ToolType))
            {
                if (chargeCount > 0 && player.CurrentTool.ChargesNeeded > 0)
                {
                    if (message.Length > 0)
                    {
                        message += "\n";
                    }

                    if (isWaterSource)
                    {
                        message += "F to take water";
                    }
                    else
                    {
                        message += "E to recharge " + player.CurrentTool.ToolDefinition.name.ToLower();
                    }
                }

                if (player.CurrentTool.ChargeCount > 0 && chargeCount < maximumCharges)
                {
                    if (message.Length > 0)
                    {
                        message += "\n";
                    }

                    if (isWaterSource)
                    {
                        message += "G to pour out " + player.CurrentTool.ToolDefinition.name.ToLower();
                    }
                    else
                    {
                        message += "F to charge with " + player.CurrentTool.ToolDefinition.name.ToLower();
                    }
                }
            }

            return message;
        }

        [ServerCallback]
		public void OnTriggerUsed(Character character, TriggerEventData eventData)
		{
            if (!NetworkServer.active)
            {
                return;
            }

			var player = character.GetComponent<PlayerController>();
			var dsPlayer = character as DsPlayer;

            // A plain use at a water source drinks and returns, costing one pool charge whatever
            // waterSourceDrinkAmount is. It therefore never reaches the tool branches.
            if (isWaterSource && !dsPlayer.AltTrigger && !dsPlayer.Alt2Trigger)
            {
                if (chargeCount > 0)
                {
                    if (directUseSound != null)
                    {
                        AudioSource.PlayClipAtPoint(directUseSound, transform.position, directUseVolume);
                    }

                    player.Drink(waterSourceDrinkAmount);
                    ChangeCharges(-1);
                    dsPlayer.RefreshTrigger();
                }
                return;
            }

            if (player.CurrentTool == null || !toolTypes.Contains(player.CurrentTool.ToolDefinition.ToolType))
            {
                return;
            }

            // Fill the tool: a plain use on an ordinary charger, or F at a water source.
            if (!isWaterSource && !dsPlayer.AltTrigger && !dsPlayer.Alt2Trigger ||
                isWaterSource && dsPlayer.AltTrigger)
            {
                if (chargeCount > 0 && player.CurrentTool.ChargesNeeded > 0)
                {
					int chargesToTransfer;
				    // Example: with a pool of 5, a tool needing 3 and rechargePerUse 2, the
				    // transfer is 2; with -1 it is 3. The tool is sent that count times its
				    // ChargeValue.
				    if (rechargePerUse == -1)
						chargesToTransfer = Mathf.Min(chargeCount, player.CurrentTool.ChargesNeeded);
					else
						chargesToTransfer = Math.Min(Math.Min(rechargePerUse, chargeCount), player.CurrentTool.ChargesNeeded);
					
                    player.Server_RechargeTool(player.CurrentTool.ToolDefinition.ToolType,
                        chargesToTransfer * player.CurrentTool.ToolDefinition.ChargeValue,
                        () =>
                        {
                            // The pool shrinks only inside the callback handed to
                            // Server_RechargeTool.
                            ChangeCharges(-chargesToTransfer);
                            dsPlayer.RefreshTrigger();
                        });
                }
            }
            else if (!isWaterSource && dsPlayer.AltTrigger ||
                isWaterSource && dsPlayer.Alt2Trigger)
            {
                // Empty the tool: F on an ordinary charger, or G at a water source. The amount is
                // capped by free room, so a pool at 8 of 10 takes 2 from a tool holding 5.
                if (player.CurrentTool.ChargeCount > 0 && chargeCount < maximumCharges)
                {
                    var chargesToTransfer = Math.Min(maximumCharges - chargeCount, player.CurrentTool.ChargeCount);
                    player.Server_DrainChargeTool(player.CurrentTool.ToolDefinition.ToolType,
                        chargesToTransfer,
                        () =>
                        {
                            ChangeCharges(chargesToTransfer);
                            dsPlayer.RefreshTrigger();
                        });
                }
            }
		}

        [ServerCallback]
        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
		{
            if (!NetworkServer.active)
            {
                return;
            }
		}

        private void ChangeCharges(int amount)
        {
            chargeCount += amount;
            RefreshIndicator();
        }

        /// <summary>
        /// The fill fraction drives both lerps. With 3 of 4 charges p is 0.75, which puts the
        /// indicator three quarters of the way from its empty to its full position and scale.
        /// Vector3.Lerp clamps p to 0..1.
        /// </summary>
        private void RefreshIndicator()
        {
            if (indicator != null)
            {
                var p = (float)chargeCount / maximumCharges;
                indicator.localPosition = Vector3.Lerp(indicatorEmptyPosition, indicatorFullPosition, p);
                indicator.localScale = Vector3.Lerp(indicatorEmptyScale, indicatorFullScale, p);
            }
        }
    }
}
