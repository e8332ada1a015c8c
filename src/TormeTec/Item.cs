/*
 * Networked item lying in the world. Clients restore its parent, pickup trigger and kinematic flag
 * from synced fields when it starts on them. The server handles its physics: it destroys items
 * that fall too low, raises a limited number of noise alerts on collisions, plays impact sounds
 * and reparents the item to whatever it hits.
 */
using Devdog.General2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using System;

namespace TormeTec {
	public class Item : NetworkBehaviour {
		[SyncVar]
		public NetworkInstanceId parentNetId;

		[SyncVar]
		public float pickupRange;

		[SyncVar]
		public bool isKinematic;

		[SyncVar]
		public bool alwaysSpawn;

		[SyncVar]
		public bool noiseAlertOnCollision;

		[SerializeField]
		AudioClip hitSandSound;

		[SerializeField]
		float hitSandSoundVolume;

		[SerializeField]
		AudioClip hitHardSurfaceSound;

		[SerializeField]
		float hitHardSurfaceSoundVolume;

		[SerializeField]
		AudioClip hitWaterSound;

		[SerializeField]
		float hitWaterSoundVolume;

		DateTime? noiseAlertTime;

		int noiseAlerts = 2;

		public override void OnStartClient() {
			// An empty id means no parent. Otherwise the parent is assumed to be already spawned
			// on this client, because the lookup result is used without a null check.
			if(!parentNetId.IsEmpty()) {
				var parent = ClientScene.FindLocalObject(parentNetId);
				transform.SetParent(parent.transform);
			}

			// set up range
			if(pickupRange > 0) {
				// The child sits at the item's origin with no local rotation, so the trigger range
				// is centred on the item.
				var rangeObj = new GameObject("_RangeHandler");
				rangeObj.transform.SetParent(transform);
				rangeObj.transform.localPosition = Vector3.zero;
				rangeObj.transform.localRotation = Quaternion.identity;
				var range = rangeObj.AddComponent<TriggerRangeHandler>();
				range.useRange = pickupRange;
			}

			if(isKinematic) {
				var rb = GetComponent<Rigidbody>();
				if(rb != null) {
					rb.isKinematic = true;
				}
			}
		}

		void FixedUpdate() {
			if(!isServer)
				return;

			// Falling off the world  (although this should only happen to items thrown off the airship etc
			if(this.transform.position.y < -50) {
				NetworkServer.Destroy(this.gameObject);
			}
		}

		void OnCollisionEnter(Collision collision) {
			if(isKinematic || isServer == false)
				return;

			// At most two alerts per item. The first qualifying hit always alerts, and a later hit
			// alerts only if it comes 0.25 to 2 seconds after the previous alert. Hits at 0 s, 0.1
			// s and 1 s alert at 0 s and at 1 s.
			if(noiseAlertOnCollision && noiseAlerts > 0 &&
			   (!noiseAlertTime.HasValue ||
				((DateTime.Now - noiseAlertTime.Value).TotalSeconds >= 0.25 && (DateTime.Now - noiseAlertTime.Value).TotalSeconds <= 2))) {
				SeekerAlertSystem.instance.Server_RegisterNoise(transform.position, NoiseLevel.Loud);
				noiseAlerts--;
				noiseAlertTime = DateTime.Now;
			}



			if(collision.collider.gameObject.layer == LayerMask.NameToLayer("Terrain")) {
				AudioSource.PlayClipAtPoint(hitSandSound, transform.position, hitSandSoundVolume);
			} else {
				AudioSource.PlayClipAtPoint(hitHardSurfaceSound, transform.position, hitHardSurfaceSoundVolume);
			}

			// Prefers an airship parent, then a location, then terrain, and falls back to the
			// collided transform.
			Transform parent = DsGameHelper.FindAirshipParent(collision.transform);
			if(parent == null) {
				parent = DsGameHelper.FindLocationParent(collision.transform);
			}

			if(parent == null) {
				parent = DsGameHelper.FindTerrainParent(collision.transform);
			}

			if(parent == null) {
				parent = collision.transform;
			}

			// Passing true keeps the world pose, so reparenting does not move the item.
			transform.SetParent(parent, true);
		}

		void OnTriggerEnter(Collider other) {
			if(isKinematic || isServer == false)
				return;

			if(other.gameObject.layer == LayerMask.NameToLayer("Water")) {
				AudioSource.PlayClipAtPoint(hitWaterSound, transform.position, hitWaterSoundVolume);
			}
		}

		IEnumerator StickToGround() {
			yield return new WaitForSeconds(3f);
			Rigidbody body = GetComponent<Rigidbody>();
			if(body != null) {
				body.isKinematic = true;
			}
		}
	}
}
