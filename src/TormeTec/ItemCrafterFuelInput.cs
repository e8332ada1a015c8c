/*
 * A networked trigger proxy for an ItemCrafter's fuel slot that forwards prompts and server-side
 * use to the crafter it points at. The crafter is identified by a synced network id. Each client
 * turns that id into its local ItemCrafter when this object starts there. OnSerialize and
 * OnDeserialize carry that single id, using dirty bit 1 for incremental updates.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Items;

namespace TormeTec
{
    public class ItemCrafterFuelInput : NetworkBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
    {
        /// <summary>
        /// On the server this is written through NetworkitemCrafterNetId, so the change is marked
        /// dirty and sent.
        /// </summary>
        [SyncVar]
        public NetworkInstanceId itemCrafterNetId;

        public ItemCrafter itemCrafter;

        public override void OnStartClient()
        {
            // An empty id means no crafter was assigned, and the field keeps whatever was set on
            // the object.
            if (!itemCrafterNetId.IsEmpty())
            {
                var itemCrafterGameObject = ClientScene.FindLocalObject(itemCrafterNetId);

                itemCrafter = itemCrafterGameObject.GetComponent<ItemCrafter>();
            }
        }

        public string GetMessage(PlayerController player)
        {
            return itemCrafter.GetFuelMessage(player);
        }

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            var player = character as DsPlayer;

            // The second alternate trigger (G) picks the second fuel slot, but only if the crafter
            // has more than one fuel; F, like the burner's, adds the first.
            int slot = 0;
            if (itemCrafter.fuels.Length > 1 && player.Alt2Trigger)
            {
                slot = 1;
            }

            // RefreshTrigger afterwards rebuilds the prompt for the player's new state.
            itemCrafter.Server_InputFuel(character, slot);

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

        public NetworkInstanceId NetworkitemCrafterNetId
        {
            get
            {
                return itemCrafterNetId;
            }
            set
            {
                // Stores the value and sets dirty bit 1, so the next OnSerialize sends it.
                base.SetSyncVar<NetworkInstanceId>(value, ref itemCrafterNetId, 1u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Full sends, such as a client's first spawn, write only the id with no mask;
            // OnDeserialize's initialState branch reads them the same way.
            if (forceAll)
            {
                writer.Write(itemCrafterNetId);
                return true;
            }
            bool maskWritten = false;

            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!maskWritten)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    maskWritten = true;
                }
                writer.Write(itemCrafterNetId);
            }
            // The mask is written even when nothing is dirty, so the reader always finds one; the
            // return value says whether any field changed.
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return maskWritten;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                itemCrafterNetId = reader.ReadNetworkId();
                return;
            }
            // Reads the mask written by OnSerialize, then reads the id only when bit 1 was set.
            int dirtyBits = (int)reader.ReadPackedUInt32();

            if ((dirtyBits & 1) != 0)
            {
                itemCrafterNetId = reader.ReadNetworkId();
            }
        }
    }
}
