// Stand-in for Standard Assets' first-person MouseLook (as the game modified it: static settings): yaw on the character, pitch on the camera, from the mouse axes.
using System;
using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson
{
    [Serializable]
    public class MouseLook
    {
        public static float XSensitivity = 2f;
        public static float YSensitivity = 2f;
        public static bool invertY;

        // The camera's pitch stays within these degrees (negative looks up).
        const float MinimumX = -90f;
        const float MaximumX = 90f;

        [NonSerialized] Quaternion characterTargetRot;
        [NonSerialized] float cameraPitch;

        static MouseLook()
        {
            EngineLoop.onReset += () => { XSensitivity = 2f; YSensitivity = 2f; invertY = false; };
        }

        public void Init(Transform character, Transform camera)
        {
            characterTargetRot = character.localRotation;
            cameraPitch = camera.localRotation.eulerAngles.x;
            if (cameraPitch > 180f) cameraPitch -= 360f;
        }

        public void LookRotation(Transform character, Transform camera)
        {
            float yaw = Input.GetAxis("Mouse X") * XSensitivity;
            float pitchUp = Input.GetAxis("Mouse Y") * YSensitivity;
            if (invertY) pitchUp = -pitchUp;

            characterTargetRot *= Quaternion.Euler(0f, yaw, 0f);
            cameraPitch = Mathf.Clamp(cameraPitch - pitchUp, MinimumX, MaximumX);

            character.localRotation = characterTargetRot;
            camera.localRotation = Quaternion.Euler(cameraPitch, 0f, 0f);
        }
    }
}
