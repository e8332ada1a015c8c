/*
 * Forwards animation event callbacks to the EnemyController found on this object or a parent,
 * which is resolved in Start. Several events map onto differently named handlers: a finished spell
 * cast is reported as a roar, and a finished roar as a stun.
 */
using UnityEngine;

namespace TormeTec{
public class EnemyAnimationEvents : MonoBehaviour
{
    private EnemyController enemyController;

    private void Start()
    {
        enemyController = GetComponentInParent<EnemyController>();
    }

    public void CastSpellFinished()
    {
        enemyController.Server_RoarAnimationFinished(); // Use Roar as it is what the elemental boss uses
    }

    public void AttackFinished()
    {
        enemyController.Server_AttackAnimationFinished();
    }

    /// <summary>
    /// Roar completion is reported as a stun completion, not as a roar completion.
    /// </summary>
    public void RoarFinished()
    {
        enemyController.Server_StunAnimationFinished();
    }

    public void TakeDamageFinished()
    {
        enemyController.Server_DamageAnimationFinished();
    }

    public void RotationFinished()
    {
        enemyController.Server_RotationAnimationFinished();
    }

    public void DespawnFinished()
    {
        enemyController.DespawnAnimationFinished();
    }

    public void DeathAnimationFinished()
    {
        enemyController.DeathAnimationFinished();
    }
}

}
