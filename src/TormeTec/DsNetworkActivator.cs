using UnityEngine;
using UnityEngine.Networking;
using Devdog.General2;

namespace TormeTec{
public partial class DsNetworkActivator : MonoBehaviour
{
    [SerializeField] private float activationRange = 4;
    [SerializeField] private GameObject activatedPrefab;
    public bool isItem;

    private SphereCollider sphereCollider;
    private Transform model;
    private bool hasBeenActivated;
    private bool itemTaken;
    private GameObject activatedObject;

    private void Awake()
    {
        // The trigger starts off disabled, so nothing activates until some other code turns it on.
        sphereCollider = gameObject.GetOrAddComponent<SphereCollider>();
        sphereCollider.isTrigger = true;
        sphereCollider.radius = activationRange;
        sphereCollider.enabled = false;
        // Layer 2 keeps the large trigger sphere from blocking raycasts.
        gameObject.layer = 2; // Ignore Raycast
    }

    /// <summary>
    /// Returns 0 when nothing is left, a positive count when uses remain, and -1 when the count is
    /// unknown; only 0 stops reactivation.
    /// </summary>
    public int GetRemainingNumberOfUses()
    {
        // First check if this is a pickupable harvestable, if so get its remaining uses
        Harvestable harvestable = transform.parent.GetComponentInChildren<Harvestable>(true);
        if(harvestable != null)
        {
            return harvestable.RemainingNumberOfHarvests;
        }

        // Else check if this is an item which hasn't been taken yet
        if(isItem)
        {
            if(itemTaken)
            {
                return 0;
            }
            Item item = transform.parent.GetComponentInChildren<Item>(true);
            if(item != null)
            {
                return 1;
            }
        }

        // Otherwise return a non-zero number so that the artifact stays active
        return -1;
    }

    public void ResetForNewSpawn()
    {
        if(model == null)
        {
            // The model is a sibling named "Model" under the parent, looked up lazily and then
            // cached.
            model = transform.parent.Find("Model");
        }
        model.gameObject.SetActive(true); // We need to re-enable the model if we previously deactivated it
        activatedObject = null;
        hasBeenActivated = false;
    }

    public void SetActivatedObject(GameObject activated)
    {
        activatedObject = activated;
        model.gameObject.SetActive(false); // Disable the inactive model as it won't show later if we already activated this
    }

    private void OnTriggerEnter(Collider other)
    {
        if(model == null)
        {
            model = transform.parent.Find("Model");
        }

        // On the first entry the value stays -1, which passes the unknown count on to the spawn
        // call.
        int remainingUses = -1;
        if(hasBeenActivated)
        {
            // This has been activated so check if it still has remaining uses
            remainingUses = GetRemainingNumberOfUses();
        }
        
        // This hasn't been used yet so we can activate it
        if(!hasBeenActivated || remainingUses != 0)
        {
            Terraformer.instance.SpawnActivatedObject(this, transform.parent, model, activatedPrefab, remainingUses);
            hasBeenActivated = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Check if we have already removed all resources from this
        int remainingUses = GetRemainingNumberOfUses();
        
        // Clean up the activated object
        if(activatedObject != null)
        {
            Terraformer.instance.DespawnActivatedObject(activatedObject);
        }
        activatedObject = null;
        
        // If we still have remaining uses, or a plain artifact's unknown count, restore the model as there are still resources available
        if(remainingUses > 0 || (remainingUses < 0 && !isItem))
        {
            model.gameObject.SetActive(true);
        }
        
        // Flag item as taken so we don't reactivate it later
        else if(isItem)
        {
            itemTaken = true;
        }
    }
}

}
