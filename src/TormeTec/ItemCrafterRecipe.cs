/*
 * A networked trigger proxy for choosing and feeding an ItemCrafter's recipe, all handled on the
 * server. The alternate trigger steps to the next recipe, the second alternate steps to the
 * previous one, and a plain use feeds items. On clients it resolves the crafter from the synced
 * network id and gives the crafter this object's icon renderer. Serialization carries that id with
 * dirty bit 1, like the other crafter proxies.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Items;

namespace TormeTec
{
    public class ItemCrafterRecipe : NetworkBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
    {
        [SyncVar]
        public NetworkInstanceId itemCrafterNetId;

        public ItemCrafter itemCrafter;

        /// <summary>
        /// Handed to the crafter on each client in OnStartClient.
        /// </summary>
        public SpriteRenderer recipeIcon;
        public override void OnStartClient()
        {
            if (!itemCrafterNetId.IsEmpty())
            {
                var itemCrafterGameObject = ClientScene.FindLocalObject(itemCrafterNetId);

                itemCrafter = itemCrafterGameObject.GetComponent<ItemCrafter>();
                // Set only on clients that resolved a crafter from a non-empty id.
                itemCrafter.recipeIcon = recipeIcon;
            }
        }

        public string GetMessage(PlayerController player)
        {
            return itemCrafter.GetRecipeMessage(player);
        }

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            DsPlayer player = character as DsPlayer;

            // AltTrigger is checked first, so if both alternates are set the recipe steps forward.
            if (player.AltTrigger)
            {
                itemCrafter.Server_NextRecipe(character);
            }
            else if (player.Alt2Trigger)
            {
                itemCrafter.Server_PreviousRecipe(character);
            }
            else
            {
                // A plain use feeds items, the same call ItemCrafterInput makes.
                itemCrafter.Server_InputItems(character);
            }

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
                // Sets dirty bit 1 so the next serialize sends the id.
                base.SetSyncVar<NetworkInstanceId>(value, ref itemCrafterNetId, 1u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Full sends write the id with no mask; otherwise a mask precedes it, and
            // OnDeserialize matches this layout.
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
