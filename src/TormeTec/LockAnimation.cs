/*
 * Sets the configured Animator trigger once, when the object starts.
 */
using UnityEngine;

namespace TormeTec
{
    public class LockAnimation : MonoBehaviour
    {
        public string trigger;
        void Start()
        {
            GetComponent<Animator>().SetTrigger(trigger);
        }
    }
}
