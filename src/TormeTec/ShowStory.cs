/*
 * Shows text when its trigger is used. A book passes story and story2 to the shared StoryBook, and
 * anything else shows story alone in the shared StoryScroll.
 */
using Devdog.General2;
using UnityEngine;

namespace TormeTec
{
	[RequireComponent(typeof(DsUNetTrigger))]
	public class ShowStory : MonoBehaviour, ITriggerCallbacks
	{
        /// <summary>
        /// Picks the book view, the only one that uses story2.
        /// </summary>
        [SerializeField]
        private bool isBook;
        [SerializeField, Multiline]
        private string story;
        [SerializeField, Multiline]
        private string story2;

        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (isBook)
            {
                StoryBook.instance.Show(story, story2);
            }
            else
            {
                StoryScroll.instance.Show(story);
            }
        }

        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
        }
    }
}
