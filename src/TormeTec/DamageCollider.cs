/*
 * Deals damage to the first Player-tagged collider that enters this trigger, choosing the amount
 * from the game-mode settings.
 */
using UnityEngine;

namespace TormeTec
{
    public class DamageCollider : MonoBehaviour
    {
        [SerializeField]
        int normalDamage;
        [SerializeField]
        int hardDamage;        
        [SerializeField]
        int explorationDamage;

        /// <summary>
        /// Set after the first hit and never cleared here, so the collider deals damage only once
        /// in its lifetime.
        /// </summary>
        bool damageDone;

        private void OnTriggerEnter(Collider other)
        {
            if(damageDone)
            {
                return;
            }

            if(other.CompareTag("Player"))
            {
                int damage = normalDamage;

                // Hard mode takes precedence: if hardMode and explorationMode are both set,
                // hardDamage is used.
                if(DsGameSettings.settings.hardMode)
                {
                    damage = hardDamage;
                }
                else if(DsGameSettings.settings.explorationMode)
                {
                    damage = explorationDamage;
                }

                PlayerController player = other.GetComponent<PlayerController>();
                player.Server_TakeDamage(damage);
                damageDone = true;
            }
        }
    }
}
