/*
 * Turns this object each frame to face the main camera.
 */
using UnityEngine;

namespace TormeTec
{
    public class Billboard : MonoBehaviour
    {
        void Update()
        {
            transform.LookAt(Camera.main.transform);
        }
    }
}
