/*
 * A networked trigger proxy for an ItemCrafter's item input. Its prompt comes from the crafter's
 * input message. A use on the server asks the crafter to take items from that character and then
 * refreshes the player's prompt. Each client finds the crafter from a synced network id when this
 * object starts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Items;

namespace TormeTec
{
    public class ItemCrafterInput : NetworkBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
    {
        [SyncVar]
        public NetworkInstanceId itemCrafterNetId;

        public ItemCrafter itemCrafter;

        public override void OnStartClient()
        {
            // Resolves the synced id to the local crafter; without an id the field keeps its
            // assigned value.
            if (!itemCrafterNetId.IsEmpty())
            {
                var itemCrafterGameObject = ClientScene.FindLocalObject(itemCrafterNetId);

                itemCrafter = itemCrafterGameObject.GetComponent<ItemCrafter>();
            }
        }

        public string GetMessage(PlayerController player)
        {
            return itemCrafter.GetInputMessage(player);
        }

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            // The refresh runs after the crafter has acted, so the prompt reflects the new state;
            // the character is cast to DsPlayer for it.
            itemCrafter.Server_InputItems(character);
            (character as DsPlayer).RefreshTrigger();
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
                // Sets dirty bit 1 so the new id is sent on the next serialize.
                base.SetSyncVar<NetworkInstanceId>(value, ref itemCrafterNetId, 1u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // A full send holds just the id, while partial sends put a dirty mask first;
            // OnDeserialize reads both in the same layout.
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
            int dirtyBits = (int)reader.ReadPackedUInt32();

            if ((dirtyBits & 1) != 0)
            {
                itemCrafterNetId = reader.ReadNetworkId();
            }
        }
    }
}
