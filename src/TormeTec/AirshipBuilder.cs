/*
 * On the server, when a fresh game starts rather than a saved one loads, builds a platform support
 * at cell (5, 4, 5) of the attached airship structure and places a burner appliance on that cell's
 * floor, lowered by applianceYOffset.
 */
using UnityEngine.Networking;
using UnityEngine;

namespace TormeTec
{
    public class AirshipBuilder : NetworkBehaviour
    {
        public float applianceYOffset = -1f;

        private void Start()
        {
            if (!isServer || DsGameSettings.isLoadingGame) return;
            AirshipStructure airship = GetComponent<AirshipStructure>();
            airship.Server_BuildSupport(5, 4, 5, AirshipStructure.Structures.Platform);
            Vector3 burnerPosition =airship.ToWorldPosition(5, 4, 5,
                StructureSpaceDefinition.SpaceSpot.Floor) + new Vector3(0f, applianceYOffset, 0f);
            // The world point is turned into the airship's local space before it is passed to
            // Server_BuildAppliance.
            burnerPosition = airship.transform.InverseTransformPoint(burnerPosition);
            airship.Server_BuildAppliance(AirshipStructure.Appliances.Burner, burnerPosition,
                transform.rotation.eulerAngles, 5, 4, 5, StructureSpaceDefinition.SpaceSpot.Floor);
        }
    }
}
