/*
 * On the first vertical input, gives selectedObject event-system focus. The flag stops it from
 * retaking focus on later input.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public partial class SelectOnInput : MonoBehaviour
{
    public EventSystem eventSystem;
    public GameObject selectedObject;
    private bool buttonSelected;

    private void Start() { }

    private void Update()
    {
        if (Input.GetAxisRaw("Vertical") != 0 && !buttonSelected)
        {
            eventSystem.SetSelectedGameObject(selectedObject);
            buttonSelected = true;
        }
    }

    private void OnDisable()
    {
        // Clearing the flag on disable lets the next vertical input after re-enabling select the
        // object again.
        buttonSelected = false;
    }
}
