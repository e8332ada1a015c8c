/*
 * Runtime instance of a consumable item. Using it may play the definition's consume sound at the
 * character, passes the definition to the character's PlayerController for the server-side effect,
 * and reports the requested amount as used.
 */
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Items;
using System;
using UnityEngine;

namespace TormeTec
{
    [System.Serializable]
    public class ConsumableInstance : DsItemInstance, IEquatable<ConsumableInstance>
    {

        protected ConsumableInstance() { }

        public ConsumableInstance(Guid ID, IUnityItemDefinition itemDefinition)
            : base(ID, itemDefinition)
        {
        }

        public override Result<ItemUsedResult> DoUse(Character character, ItemContext useContext)
        {
            // The definition must be a ConsumableDefinition; the as cast gives null otherwise, and
            // the Volume read below would throw.
            var consumableDefinition = itemDefinition as ConsumableDefinition;
            // A volume of 0 or less skips the sound entirely instead of playing it silently.
            if(consumableDefinition.Volume > 0f)
            {
                AudioSource.PlayClipAtPoint(consumableDefinition.ConsumeSound, character.transform.position, consumableDefinition.Volume);
            }
            // The character must carry a PlayerController component.
            character.GetComponent<PlayerController>().Server_UseConsumable(consumableDefinition);
            return new ItemUsedResult(useContext.useAmount, true, 0f);
        }

        public bool Equals(ConsumableInstance other)
        {
            return base.Equals(other);
        }
    }
}
