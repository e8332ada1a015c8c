/*
 * Rotates this object in ten-degree steps on key presses: U and J tilt it about its local X axis,
 * and H and K turn it about its local Y axis.
 */
using UnityEngine;

namespace TormeTec
{
    public class DayNightRotation : MonoBehaviour
    {
        private Light sun;
        private float dayInSeconds;
        private bool lightsOut;

        public float dayInMinutes = 1f;

        // Use this for initialization
        void Start()
        {
            sun = GetComponent<Light>();

            // Converts the configured length of a day to seconds; the default of 1 minute gives
            // 60.
            dayInSeconds = dayInMinutes * 60f;

            lightsOut = false;
        }

        // Update is called once per frame
        void Update()
        {
            // Because this is an else-if chain, only one key applies per frame, checked in the
            // order U, J, H, K.
            if(Input.GetKeyDown(KeyCode.U))
            {
                transform.Rotate(10, 0, 0);
            }
            else if(Input.GetKeyDown(KeyCode.J))
            {
                transform.Rotate(-10, 0, 0);
            }
            else if(Input.GetKeyDown(KeyCode.H))
            {
                transform.Rotate(0, 10, 0);
            }
            else if(Input.GetKeyDown(KeyCode.K))
            {
                transform.Rotate(0, -10, 0);
            }
        }

        private void FixedUpdate()
        {
        }
    } 
}
