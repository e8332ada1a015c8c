/*
 * Player state for free play. Each Tick it reads build mode, action bar, tool use and reload
 * input. While active it listens for the player's best trigger changing, then shows crosshair and
 * story prompts and makes the targeted object glow. Entering subscribes to OnTriggerChanged and
 * shows the prompt for a trigger already in range; exiting unsubscribes, clears both messages and
 * removes the glow, so the two must stay paired. Glow works by turning on emission in renderer
 * materials and is recorded so that StopGlow undoes only what MakeGlow turned on.
 */
using Devdog.General2;
using UnityEngine;

namespace TormeTec
{
    public class FreeState : State<PlayerController>
    {

        /// <summary>
        /// Renderers whose emission this state switched on; an empty array means nothing is
        /// glowing.
        /// </summary>
        Renderer[] glowingObjects;

        // Use-tool pending input: when the player presses the attack button while busy
        // interacting, the click is queued briefly so the tool fires once the interaction
        // ends. Without this, the click is swallowed by the busy gate.
        bool useToolPending;
        /// <summary>
        /// Seconds left for a queued click, counted down in FixedTick; meaningful only while
        /// useToolPending is set.
        /// </summary>
        float useToolPendingTimeLeft;
        readonly float useToolPendingWindowTime = 0.5f;

        public FreeState(PlayerController owner) : base(owner)
        {
            glowingObjects = new Renderer[0];
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            owner.Player.OnTriggerChanged += HandleTriggerChanged;
            // Drops any click queued during an earlier stay in this state, so it can't fire on
            // re-entry.
            useToolPending = false;

            // Show the prompt of a trigger that is already in range when entering this state.
            if (owner.Player.bestTriggerInRange != null)
            {
                HandleTriggerChanged(owner.Player.bestTriggerInRange);
            }
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            owner.Player.OnTriggerChanged -= HandleTriggerChanged;
            owner.SetCrosshairMessage(string.Empty);
            owner.SetStoryMessage(string.Empty);
            StopGlow();
        }

        public override void Tick()
        {
            if (Input.GetButtonDown("Build Mode"))
            {
                // When the build menu opens, the rest of the tick is skipped; otherwise the hint
                // is shown and input handling continues.
                if (owner.ShowBuildMenu())
                {
                    return;
                }
                else
                {
                    owner.SetStoryMessage("You need to find a hammer before you can build", true);
                }
            }

            // Action bar input is handled before the exiting check, so slot changes still register
            // on that frame.
            UseActionBarSlot();

            // Allow to exit (Eg. attacking monsters or something can cause collider to not trigger).
            if (exiting)
            {
                return;
            }

            UseTool();

            if (Input.GetButtonDown("Reload"))
            {
                // Else-if means one reload per frame, with a plain Reload taking priority over
                // changing the ammo type.
                owner.Reload();
            }
            else if (Input.GetButtonDown("Change Ammo Type"))
            {
                owner.Reload(true);
            }
        }

        public override void FixedTick()
        {
            if (useToolPending)
            {
                // Clamped at zero and cleared on expiry; with a 0.02 s fixed step the 0.5 s window
                // lasts 25 fixed updates.
                useToolPendingTimeLeft = Mathf.Max(0f, useToolPendingTimeLeft - Time.fixedDeltaTime);
                if (useToolPendingTimeLeft <= 0f)
                {
                    useToolPending = false;
                }
            }
        }

        void UseActionBarSlot()
        {
            // A value of -1 means no slot was chosen this frame.
            int slotIndex = -1;

            // "Action Bar N" maps to index N-1; only the first pressed button in this order
            // counts.
            if (Input.GetButtonDown("Action Bar 1"))
            {
                slotIndex = 0;
            }
            else if (Input.GetButtonDown("Action Bar 2"))
            {
                slotIndex = 1;
            }
            else if (Input.GetButtonDown("Action Bar 3"))
            {
                slotIndex = 2;
            }
            else if (Input.GetButtonDown("Action Bar 4"))
            {
                slotIndex = 3;
            }
            else if (Input.GetButtonDown("Action Bar 5"))
            {
                slotIndex = 4;
            }
            else if (Input.GetButtonDown("Action Bar 6"))
            {
                slotIndex = 5;
            }
            else if (Input.GetButtonDown("Action Bar 7"))
            {
                slotIndex = 6;
            }
            else if (Input.GetButtonDown("Action Bar 8"))
            {
                slotIndex = 7;
            }
            else if (Input.GetButtonDown("Action Bar 9"))
            {
                slotIndex = 8;
            }
            else if (Input.GetButtonDown("Action Bar 10"))
            {
                slotIndex = 9;
            }
            else
            {
                // The scroll axis is read only when no number button was pressed: negative picks
                // the next slot with a tool, positive the previous one.
                float v = Input.GetAxis("Change Action Bar");
                if (v < 0)
                {
                    slotIndex = owner.GetNextActionBarSlotWithTool();
                }
                else if (v > 0)
                {
                    slotIndex = owner.GetPreviousActionBarSlotWithTool();
                }
            }

            // Negative results from the scroll helpers are ignored here, as is the -1 default.
            if (slotIndex >= 0)
            {
                // After a successful slot change the prompt for the current trigger is rebuilt.
                if (owner.UseActionBarSlot(slotIndex))
                {
                    HandleTriggerChanged(owner.Player.bestTriggerInRange);
                }
            }
        }

        void UseTool()
        {
            // Skip input polling when no tool is equipped.
            if (owner.CurrentTool == null)
            {
                return;
            }

            bool pressedThisFrame = Input.GetButtonDown("Use Tool");

            // While a busy interaction is in progress, swallow the click for the tool but
            // queue it so it can still fire within the pending window.
            if (owner.IsBusyInteracting)
            {
                if (pressedThisFrame)
                {
                    useToolPending = true;
                    useToolPendingTimeLeft = useToolPendingWindowTime;
                }
                return;
            }

            // Fire if the player just pressed the button OR a click was queued from earlier
            // while busy. The held-button check covers continuous
            // mouse-button-down play.
            bool fire = pressedThisFrame || useToolPending || Input.GetButton("Use Tool");
            if (!fire)
            {
                return;
            }

            // Cleared before use, so a queued click fires the tool only once.
            useToolPending = false;

            owner.UseCurrentTool();

            // Using the tool can change what is targeted, so the prompt and glow are rebuilt.
            HandleTriggerChanged(owner.Player.bestTriggerInRange);
        }

        /// <summary>
        /// Clears the old glow, then checks component types in a fixed order: item pickup, item
        /// instance pickup, trigger callback, item collection enabler, ShowStory, and finally a
        /// plain DsUNetTrigger message. The first match decides the prompt.
        /// </summary>
        void HandleTriggerChanged(ITrigger trigger)
        {
            StopGlow();

            // Reading transform from a destroyed trigger component can throw, so the null check is
            // guarded and both messages are cleared in either case.
            try
            {
                if (trigger == null || trigger.transform == null)
                {
                    owner.SetCrosshairMessage(string.Empty);
                    owner.SetStoryMessage(string.Empty);
                    return;
                }
            }
            // Object has been destroyed for some reason.
            catch
            {
                owner.SetCrosshairMessage(string.Empty);
                owner.SetStoryMessage(string.Empty);
                return;
            }

            DsUNetItemPickup pickup = trigger.transform.GetComponent<DsUNetItemPickup>();
            if (pickup != null)
            {
                MakeGlow(pickup.gameObject);

                // The trigger's own message takes precedence; the item definition's PickupMessage
                // is the fallback.
                string storyMessage = null;
                if (trigger is DsUNetTrigger)
                {
                    storyMessage = (trigger as DsUNetTrigger).message;
                }

                if (string.IsNullOrEmpty(storyMessage))
                {
                    storyMessage = pickup.DsItemDefinition.PickupMessage;
                }

                // When the item can't be looted, the red "Inventory is full" text is shown even
                // with hints turned off, together with the story message.
                if (owner.CanLootItem(pickup.DsItemDefinition))
                {
                    if (DsGameSettings.settings.showHints)
                    {
                        // Counts above one are included, as in "E to pick up 3 <name>".
                        if (pickup.amount > 1)
                        {
                            owner.SetCrosshairMessage(string.Format("E to pick up {0} {1}", pickup.amount, pickup.DsItemDefinition.name));
                        }
                        else
                        {
                            owner.SetCrosshairMessage("E to pick up " + pickup.DsItemDefinition.name);
                        }
                    }

                    if (!string.IsNullOrEmpty(storyMessage))
                    {
                        owner.SetStoryMessage(storyMessage);
                    }
                }
                else
                {
                    owner.SetCrosshairMessage("<#D45A49>Inventory is full</color>");
                    owner.SetStoryMessage(storyMessage);
                }
            }
            else
            {
                DsUNetItemInstancePickup instancePickup = trigger.transform.GetComponent<DsUNetItemInstancePickup>();
                if (instancePickup != null)
                {
                    MakeGlow(instancePickup.gameObject);

                    string storyMessage = null;
                    // Instance pickups take their story text only from the definition's
                    // PickupMessage.
                    DsItemDefinition definition = instancePickup.itemInstance.itemDefinition as DsItemDefinition;

                    if (!string.IsNullOrEmpty(definition.PickupMessage))
                    {
                        storyMessage = definition.PickupMessage;
                    }

                    if (owner.CanLootItem(definition))
                    {
                        if (DsGameSettings.settings.showHints)
                        {
                            if (instancePickup.amount > 1)
                            {
                                owner.SetCrosshairMessage(string.Format("E to pick up {0} {1}", instancePickup.amount, definition.name));
                            }
                            else
                            {
                                owner.SetCrosshairMessage("E to pick up " + definition.name);
                            }
                        }

                        if (!string.IsNullOrEmpty(storyMessage))
                        {
                            owner.SetStoryMessage(storyMessage);
                        }
                    }
                    else
                    {
                        owner.SetCrosshairMessage("<#D45A49>Inventory is full</color>");
                        owner.SetStoryMessage(storyMessage);
                    }
                }
                else
                {
                    // Objects with a callback supply their own crosshair text, shown only when
                    // hints are enabled.
                    ITriggerCallbackMessage triggerCallback = trigger.transform.GetComponent<ITriggerCallbackMessage>();
                    if (triggerCallback != null)
                    {
                        if (DsGameSettings.settings.showHints)
                        {
                            owner.SetCrosshairMessage(triggerCallback.GetMessage(owner));
                        }
                    }
                    else
                    {
                        DsUNetTriggerItemCollectionEnabler itemCollectionEnabler = trigger.transform.GetComponent<DsUNetTriggerItemCollectionEnabler>();
                        if (itemCollectionEnabler != null)
                        {
                            // The glow goes on the child named "Model" rather than on the trigger
                            // object itself.
                            MakeGlow(itemCollectionEnabler.transform.Find("Model").gameObject);

                            if (DsGameSettings.settings.showHints)
                            {
                                string message;
                                // Open or closed is judged relative to this player's transform,
                                // which picks the close or open instructions.
                                if (itemCollectionEnabler.IsOpen(owner.transform))
                                {
                                    message = "E to close\nLeft click to take item\nSpace to take all items";
                                }
                                else
                                {
                                    DsUNetTrigger dsTrigger = trigger as DsUNetTrigger;
                                    if (dsTrigger != null && !string.IsNullOrEmpty(dsTrigger.message))
                                    {
                                        message = dsTrigger.message + "\nE to open";
                                    }
                                    else
                                    {
                                        message = "E to open";
                                    }
                                }

                                owner.SetCrosshairMessage(message);
                            }
                        }
                        else
                        {
                            ShowStory showStory = trigger.transform.GetComponent<ShowStory>();
                            if (showStory != null)
                            {
                                owner.SetCrosshairMessage("E to read");
                            }
                            else
                            {
                                // Last fallback: any other trigger with a message shows it as
                                // story text.
                                DsUNetTrigger dsTrigger = trigger as DsUNetTrigger;
                                if (dsTrigger != null && !string.IsNullOrEmpty(dsTrigger.message))
                                {
                                    owner.SetStoryMessage(dsTrigger.message);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces glowingObjects outright, so StopGlow has to run first; HandleTriggerChanged
        /// does this, otherwise earlier renderers would stay lit without being tracked.
        /// </summary>
        void MakeGlow(GameObject toGlow)
        {
            // Only the renderers lit here are kept, so StopGlow leaves others' own emission on.
            var lit = new System.Collections.Generic.List<Renderer>();
            Renderer renderer = toGlow.GetComponent<Renderer>();
            if (renderer != null)
            {
                // Renderers using the owner's item alert material are left untouched.
                if (renderer.sharedMaterial != owner.itemAlertMaterial)
                {
                    // Renderers that already emit are skipped and not recorded, so StopGlow never
                    // switches off their own emission.
                    if (!renderer.sharedMaterial.IsKeywordEnabled("_EMISSION"))
                    {
                        // Writing through renderer.material gives this renderer its own material
                        // instance, so other objects sharing the material stay unlit.
                        renderer.material.SetColor("_EmissionColor", new Color(0.3f, 0.22f, 0f));
                        renderer.material.EnableKeyword("_EMISSION");
                        lit.Add(renderer);
                    }
                }
            }

            // GetComponentsInChildren also returns toGlow's own renderer, but by then its material
            // already has emission enabled, so it is not added twice.
            foreach (Renderer child in toGlow.GetComponentsInChildren<Renderer>())
            {
                if (child.sharedMaterial != owner.itemAlertMaterial)
                {
                    if (!child.sharedMaterial.IsKeywordEnabled("_EMISSION"))
                    {
                        child.material.SetColor("_EmissionColor", new Color(0.3f, 0.22f, 0f));
                        child.material.EnableKeyword("_EMISSION");
                        lit.Add(child);
                    }
                }
            }
            glowingObjects = lit.ToArray();
        }

        void StopGlow()
        {
            foreach (Renderer child in glowingObjects)
            {
                // Renderers destroyed since they were lit compare equal to null and are skipped.
                if (child != null && child.sharedMaterial != owner.itemAlertMaterial)
                {
                    if (child.material.IsKeywordEnabled("_EMISSION"))
                        child.material.DisableKeyword("_EMISSION");
                }
            }

            glowingObjects = new Renderer[0];
        }
    }
}
