using UnityEngine;
using TormeTec;

/// <summary>
/// Empty placeholder component; it only pulls in the TormeTec namespace.
/// </summary>
public class building_system : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

        
    }
}
