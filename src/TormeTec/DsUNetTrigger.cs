/*
 * Provides a trigger that god-mode players can always use and that others can use only when in
 * range and not already using it. On the server it releases the character's previous trigger
 * before using this one, and it records the character only when it toggles.
 */
using System;
using Devdog.General2;
using UnityEngine;

namespace TormeTec
{
    public class DsUNetTrigger : Trigger
    {
        public bool toggles;
        public bool triggeredByToolHit;

        [Multiline]
        public string message;

        public override bool CanUse(Character character)
        {
            // God mode returns before the range and already-using checks.
            if (character.GetComponent<PlayerController>().godMode)
            {
                return true;
            }

            if (rangeHandler.IsCharacterInRange(character) == false)
            {
                return false;
            }

            if (_usingCharacters.Contains(character) == true)
            {
                return false;
            }

            return true;
        }
        
        public override void Server_Use(Character character)
        {
            // The previous trigger is told to un-use before this one is used.
            if (character.currentTrigger != null)
            {
                character.currentTrigger.Server_UnUse(character);
            }

            // Only toggling triggers record the user and become currentTrigger, which also makes
            // CanUse refuse that character until it leaves _usingCharacters.
            if (toggles)
            {
                _usingCharacters.Add(character);
                character.currentTrigger = this;
            }

            NotifyTriggerUsed(character);
        }
    }
}
