/*
 * Runs the visible spawn of one seeker. On the server, Start creates the hard or normal seeker
 * prefab at the spawn point, gives it the anchor position to explore around, network-spawns it,
 * plays particles and mutes ambient music. PlayHunterAnimation stops the spawn sound and triggers
 * the seeker's cast and roar. SpawnFinished stops particles and, on the server, reports the seeker
 * to SeekerAlertSystem. SeekerAlertSystem sets anchorPoint and seekerRotation right after creating
 * the spawner, before Start runs.
 */
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    public partial class SeekerSpawner : NetworkBehaviour
    {
        public Transform spawnPoint;
        public Transform anchorPoint;
        public GameObject hardSeekerPrefab;
        public GameObject normalSeekerPrefab;
        public Quaternion seekerRotation;

        private AudioSource audioSource;
        private GameObject seeker;

        private void Start()
        {
            audioSource = GetComponent<AudioSource>();
            // Only the server makes the seeker; clients are sent it by its spawn.
            if (!isServer)
            {
                return;
            }
            // Hard mode is checked first, so it spawns a seeker even in exploration mode.
            // Exploration mode alone returns with no seeker, particles or material.
            if (DsGameSettings.settings.hardMode)
            {
                seeker = Instantiate(hardSeekerPrefab, spawnPoint.position, seekerRotation, spawnPoint);
            }
            else if (DsGameSettings.settings.explorationMode)
            {
                return;
            }
            else
            {
                seeker = Instantiate(normalSeekerPrefab, spawnPoint.position, seekerRotation, spawnPoint);
            }
            // The anchor's world position is copied, so later anchor movement does not change it.
            seeker.GetComponent<EnemyController>().exploreAnchor = anchorPoint.position;
            NetworkServer.Spawn(seeker);
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
            StartCoroutine(SetMaterial());
            Ambience.instance.SetNoAmbientMusic(true);
        }

        /// <summary>
        /// After waiting two end-of-frame points, the model takes the terrain material of the
        /// enclosing LocationLoader. Without one, it copies the material from the parent's Model
        /// renderer, which needs a parent with a Model child.
        /// </summary>
        private IEnumerator SetMaterial()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            MeshRenderer meshRenderer = transform.Find("Model").GetComponent<MeshRenderer>();
            LocationLoader location = GetComponentInParent<LocationLoader>();

            if (location != null)
            {
                meshRenderer.material = location.TerrainMaterial;
            }
            else
            {
                meshRenderer.material = transform.parent.Find("Model").GetComponentInChildren<MeshRenderer>().material;
            }
        }

        public void PlayHunterAnimation()
        {
            audioSource.Stop();
            // Depends on the seeker field, which only the server's Start sets.
            EnemyController enemyController = seeker.GetComponent<EnemyController>();
            enemyController.animator.SetTrigger("Cast Spell");
            enemyController.SpawnRoar();
        }

        public void SpawnFinished()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                ps.Stop();
            }
            // Particles stop on every instance, but only the server reports the finished spawn.
            if (!isServer)
            {
                return;
            }
            SeekerAlertSystem.instance.Server_SeekerSpawned(seeker);
        }
    }
}
