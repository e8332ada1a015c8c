/*
 * A trigger that, when used on the server, asks the shared Ambience instance to play its clip at
 * its volume, passing along whether a chase may interrupt it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Items;

namespace TormeTec
{
    public class MusicPlayer : NetworkBehaviour, ITriggerCallbacks
    {
        public AudioClip music;

        public float volume;

        public bool chaseCanInterrupt;

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            // Only the server instance reaches this call, and leaving the trigger does nothing.
            Ambience.instance.PlayMusic(music, volume, chaseCanInterrupt);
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
            // Writes nothing and reports no change, so this component syncs no state.
            return false;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }
}
