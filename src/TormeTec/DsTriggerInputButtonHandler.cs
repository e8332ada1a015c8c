using Devdog.General2;
using UnityEngine;

namespace TormeTec
{
    /// <summary>
    /// On a usable trigger: while the trigger is the local player's best trigger in range, the
    /// "Use" button (E) uses it, "Alt Use" (F) uses it with AltTrigger set and "Alt2 Use" (G)
    /// with Alt2Trigger set.
    /// </summary>
    public class DsTriggerInputButtonHandler : MonoBehaviour
    {
        private Trigger trigger;

        private void Awake()
        {
            trigger = GetComponent<Trigger>();
        }

        private void Update()
        {
            DsPlayer player = PlayerManager.currentPlayer as DsPlayer;
            if (player == null || trigger == null || !ReferenceEquals(player.bestTriggerInRange, trigger))
            {
                return;
            }

            bool use = Input.GetButtonDown("Use");
            bool altUse = Input.GetButtonDown("Alt Use");
            bool alt2Use = Input.GetButtonDown("Alt2 Use");
            if (!use && !altUse && !alt2Use)
            {
                return;
            }

            // The flags hold only for this use; F wins over G when both are pressed.
            player.AltTrigger = altUse;
            player.Alt2Trigger = alt2Use && !altUse;
            try
            {
                trigger.Use(player);
            }
            finally
            {
                player.AltTrigger = false;
                player.Alt2Trigger = false;
            }
        }
    }
}
