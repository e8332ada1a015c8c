using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec{
/// <summary>
/// On clients, parents a network-spawned object either to its source object or to a named container
/// under "World".
/// </summary>
public class DsNetworkSync : NetworkBehaviour
{
    [SyncVar] public NetworkInstanceId parentNetId;
    [SyncVar] public string worldContainerName;

	public override void OnStartClient()
	{
        // The source object takes priority over the container name. The source has to exist on the
        // client already, or FindLocalObject returns null and the next line throws.
        if(!parentNetId.IsEmpty())
        {
            // Parent us to the object we were spawned from (e.g. activated artifacts)
            GameObject source = ClientScene.FindLocalObject(parentNetId);
            transform.SetParent(source.transform);
        }
        else if(!string.IsNullOrEmpty(worldContainerName))
        {
            // Parent us to the correct world container (e.g. for locations to parent them appropriately)
            Transform worldTransform = GameObject.Find("World").transform;
            // Needs a root object named "World" with a direct child named worldContainerName.
            Transform worldContainer = worldTransform.Find(worldContainerName);
            transform.SetParent(worldContainer);
        }
	}
}

}
