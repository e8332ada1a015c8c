using UnityEngine;

namespace TormeTec
{
    /// <summary>
    /// Where the player's last tool hit landed. PlayerController sets it when a tool hit uses a
    /// trigger, and the trigger's callbacks read it (NpcInteraction places the damage there).
    /// </summary>
    public class DsTriggerSelector
    {
        public Vector3 TriggerHitPosition;
        public Quaternion TriggerHitRotation = Quaternion.identity;
    }
}
