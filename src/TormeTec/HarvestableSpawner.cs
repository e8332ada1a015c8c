/*
 * Places pooled harvestable nodes on randomly chosen child mount points of a container. Start
 * preloads the pool with one instance per mount. Activate settles how many nodes to place: either
 * a fixed count or a random count in the min–max range, capped at the mount count. It then picks
 * that many distinct mounts, spawns a node from the pool at each, parents it to the mount, and
 * resets any network activator. Deactivate returns the pooled children to the pool and unparents
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TormeTec
{
    public partial class HarvestableSpawner : MonoBehaviour
    {
        /// <summary>
        /// One node per mount, so the mount count is the ceiling used both for preloading and for
        /// capping the spawn count.
        /// </summary>
        public int MaxNumberCanSpawn => mountPointsContainer.childCount;

        public GameObject harvestablePrefab;
        public DsItemDefinition harvestItem;        
        public MadeOfType harvestItemMadeOf;
        public bool alwaysSpawn;

        public Transform mountPointsContainer;

        public int minNumberCanRandomSpawn;
        public int maxNumberCanRandomSpawn;

        [HideInInspector]
        public bool fixedSpawnCount;
        [HideInInspector]
        public int numberOfNodesToSpawn;

        private void Start()
        {
            // Preloads enough instances for Activate to fill every mount from the pool.
            SimplePool.Preload(harvestablePrefab, MaxNumberCanSpawn);
        }

        public void Activate()
        {
            if(fixedSpawnCount)
            {
                // A count set from outside is clamped to the mount count: 10 requested with 6
                // mounts becomes 6.
                numberOfNodesToSpawn = Mathf.Min(numberOfNodesToSpawn, mountPointsContainer.childCount);
            }
            else
            {
                // Integer Random.Range excludes its upper bound, hence the +1. For example, min 2
                // and max 4 gives 2, 3 or 4, which is then capped by the mount count.
                numberOfNodesToSpawn = Mathf.Min(Random.Range(minNumberCanRandomSpawn, maxNumberCanRandomSpawn + 1), mountPointsContainer.childCount);
            }
            
            List<int> nodeIndexesToSpawn = new List<int>();
            // Keeps drawing random indexes and discards repeats until enough distinct ones are
            // collected. The loop finishes because the target was capped at the mount count; with
            // 6 mounts and a target of 6, it ends once every index has been drawn.
            while (nodeIndexesToSpawn.Count < numberOfNodesToSpawn)
            {
                int randomMountIndex = Random.Range(0, mountPointsContainer.childCount);
                if (!nodeIndexesToSpawn.Contains(randomMountIndex))
                {
                    nodeIndexesToSpawn.Add(randomMountIndex);
                }
            }

            foreach(int nodePositionIndex in nodeIndexesToSpawn)
            {
                Transform mount = mountPointsContainer.GetChild(nodePositionIndex);
                bool newSpawn;
                GameObject spawnedNode = SimplePool.Spawn(harvestablePrefab, mount.position, mount.rotation, out newSpawn);
                // Parenting to the mount carries the node along with any later movement of the
                // mount.
                spawnedNode.transform.SetParent(mount);

                DsNetworkActivator netActivator = spawnedNode.GetComponentInChildren<DsNetworkActivator>();
                if(netActivator != null)
                {
                    netActivator.ResetForNewSpawn();

                    //Set all colliders in children to enabled just so they start off enabled for a newly spawned node
                    //  Needed because after spawned network harvestables are part of the pool, they get disabled, but after spawn they should be reactivated, but
                    //      Netactivator won't reactivate the colliders correctly because they were never deactivated from the server so dont sync with client
                    if (fixedSpawnCount)
                    {
                        // This searches from the spawner itself, not from spawnedNode, so it
                        // enables colliders on every active object under the spawner.
                        Collider[] colliders = GetComponentsInChildren<Collider>();

                        foreach (var c in colliders)
                        {
                            c.enabled = true;
                        }
                    }
                }
            }
        }

        public void Deactivate()
        {
            SimplePool.PoolMember[] harvestables = GetComponentsInChildren<SimplePool.PoolMember>();
            foreach(var h in harvestables)
            {
                // GetComponentsInChildren also returns components on this object itself, so a
                // PoolMember on the spawner is skipped.
                if(h.transform != transform)
                {
                    SimplePool.Despawn(h.gameObject);
                    // Unparenting after the despawn takes the pooled object out of this spawner's
                    // hierarchy.
                    h.transform.SetParent(null);
                }
            }
        }
    }
}
