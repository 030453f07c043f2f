/*
 * Hides root when Escape or the Cancel button is pressed, or through OnTouch, consuming the
 * current GUI event first.
 */
using UnityEngine;

namespace MibeMex.MelteFen
{
    public class ReturnHome : MonoBehaviour
    {
        public GameObject                   root;

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape)        // Keyboard
                || Input.GetButtonDown("Cancel"))       // Joystick-type device.
            {
                if (Event.current != null)
                    Event.current.Use();
                OnTouch();
            }
        }

        public void OnTouch()
        {
            if(root)
                root.SetActive(false);
        }
    }
}
