/*
 * Keeps up to maxCount instances of a prefab moving along a spline. After a one-second delay, a
 * coroutine runs every spawnCheckPeriod seconds: it drops entries that were destroyed or
 * deactivated, then spawns one new instance if the count is below maxCount. Each instance loops
 * around the spline and, if it has a Harvestable, is activated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pixelplacement;

namespace TormeTec
{
    public partial class OverTimeSpawner : MonoBehaviour
    {
        [SerializeField] int startCount;
        [SerializeField] int maxCount;
        [SerializeField] float spawnCheckPeriod;
        [SerializeField] Spline spline;
        [SerializeField] Transform spawnParent;
        [SerializeField] float loopTime;
        [SerializeField] GameObject prefabToSpawn;
        List<GameObject> spawned;
        
        void Start()
        {
            spawned = new List<GameObject>();
            StartCoroutine(SpawnCheck());
        }

        private void Spawn()
        {
            // Redraws until the value is more than 0.05 away from every follower's percentage; for
            // example, a follower at 0.30 rejects draws from 0.25 to 0.35. If the followers cover
            // every value within that margin, the loop never ends.
            float percent = Random.Range(0f, 1f);

            while (spline.followers.Any(f => Mathf.Abs(percent - f.percentage) <= 0.05f))
            {
                percent = Random.Range(0f, 1f);
            }
            var spawn = Instantiate(prefabToSpawn, spawnParent);
            
            // Tweens the new object along the whole spline, from 0 to 1, over loopTime seconds,
            // restarting at the end of each pass.
            Tween.Spline(spline, spawn.transform, 0, 1, true, loopTime, 0, null, Tween.LoopType.Loop);
            Harvestable harvestable = spawn.GetComponent<Harvestable>();

            if(harvestable != null)
            {
                harvestable.Activate(-1);
            }
            spawned.Add(spawn);
        }

        IEnumerator SpawnCheck()
        {
            yield return new WaitForSeconds(1);

            while (true)
            {
                // Destroyed objects compare equal to null and inactive ones fail
                // activeInHierarchy, so both free a slot.
                spawned.RemoveAll(s => s == null || !s.activeInHierarchy);

                // Only one spawn happens per check, so filling up to a maxCount of 5 from empty
                // takes five periods.
                if (spawned.Count < maxCount)
                {
                    Spawn();
                }

                yield return new WaitForSeconds(spawnCheckPeriod);
            }
        }
    }
}
