/*
 * Quest pickup that stays inert until Activate is called. Before then it shows no prompt and
 * ignores use. Afterwards, one use gives itemCount of item, plays the item's pickup sound and
 * destroys the object, so it can be taken once.
 */
using Devdog.General2;
using UnityEngine;

namespace TormeTec
{
	public class QuestItemPickup : MonoBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
	{
        [SerializeField]
        private DsItemDefinition item;
        [SerializeField]
        private int itemCount;

        private bool activated;

        public void Activate()
        {
            activated = true;
        }

		public string GetMessage(PlayerController player)
		{
            if (!activated)
            {
                return string.Empty;
            }

            // The count appears in the prompt only when more than one item is given.
            if (itemCount > 1)
            {
                return string.Format("E to pick up {0} {1}", itemCount, item.name);
            }
            else
            {
                return string.Format("E to pick up {0}", item.name);
            }
		}

        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!activated)
            {
                return;
            }

            var player = character.GetComponent<PlayerController>();
            player.CreateAndAddItem(item, itemCount);
            AudioSource.PlayClipAtPoint(item.PickupSound, transform.position, item.PickupVolume);
            Destroy(gameObject);
        }

        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
		{
		}

	}
}
