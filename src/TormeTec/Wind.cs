using System;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    /// <summary>
    /// The scene's wind. Its velocity turns toward the goal direction over time, faster with a
    /// higher transition intensity; the airship, dust and tumbleweeds follow it.
    /// </summary>
    public class Wind : NetworkBehaviour
    {
        public static Wind instance;

        public float speed = 10f;
        /// <summary>
        /// Degrees per second the wind turns toward its goal at transition intensity 1.
        /// </summary>
        public float turningDegreesPerSecond = 2f;

        private int transitionIntensity = 1;

        public event Action<Vector3> OnWindChanged;

        public Vector3 Velocity { get; private set; }
        public Vector3 GoalDirection { get; private set; }

        private void Awake()
        {
            instance = this;
        }

        [Server]
        public void Server_StartWind(Vector3 direction, int intensity)
        {
            Server_SetGoalDirection(direction, intensity);
            SetVelocity(direction*speed);
        }

        [Server]
        public void Server_SetGoalDirection(Vector3 goalDirection, int intensity)
        {
            GoalDirection = goalDirection;
            transitionIntensity = intensity;
        }

        private void FixedUpdate()
        {
            if (!isServer || DsGameSettings.settings.paused || Velocity == Vector3.zero ||
                Velocity.normalized == GoalDirection) return;

            var rotation = Quaternion.RotateTowards(Quaternion.LookRotation(Velocity),
                Quaternion.LookRotation(GoalDirection),
                turningDegreesPerSecond*transitionIntensity*Time.fixedDeltaTime);
            SetVelocity(rotation*Vector3.forward*speed);
        }

        private void SetVelocity(Vector3 velocity)
        {
            Velocity = velocity;
            if (OnWindChanged != null) {
                OnWindChanged(velocity);
            }
        }
    }
}
