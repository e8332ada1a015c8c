/*
 * Connects a held tool to the PlayerController on one of its parents and plays impact effects.
 * Hit, Recharge and DrainCharge only forward to that controller, while PerformHitFX picks sound
 * and particles by the material that was struck.
 */
using UnityEngine;

namespace TormeTec
{
	public class HeldItem : MonoBehaviour
	{
		void Start()
		{
			// Both references are cached here, so a forwarding call made before Start runs finds
			// player still null.
			this.audioSource = GetComponent<AudioSource>();
			this.player = GetComponentInParent<PlayerController>();
		}

		public void Hit()
		{
			player.DoCurrentToolHit();
		}

		public void Recharge()
		{
			player.DoRechargeTool();
		}

		public void DrainCharge()
		{
			player.DoDrainChargeTool();
		}

		/// <summary>
		/// Only the first hitFX entry whose material matches is used, because the loop breaks after
		/// it; a material with no entry plays nothing.
		/// </summary>
		public void PerformHitFX(MadeOfType madeOfType)
		{
			foreach (var fx in this.hitFX)
			{
				if (fx.madeOf == madeOfType)
				{
					if (this.audioSource != null && fx.hitSounds.Length > 0)
					{
						// The int overload of Random.Range excludes its upper bound, so any clip
						// index is valid; the clip plays at this position through PlayClipAtPoint,
						// not through the cached source, which is only checked for null.
						AudioSource.PlayClipAtPoint(fx.hitSounds[Random.Range(0, fx.hitSounds.Length)], transform.position, fx.volume);
					}
					if (fx.particles != null)
					{
						fx.particles.Play();
						// GetComponentsInChildren also returns the root system, so it receives a
						// second Play call.
						foreach (var p in fx.particles.GetComponentsInChildren<ParticleSystem>())
						{
							p.Play();
						}
					}
					break;
				}
			}
		}

		[System.Serializable]
		public class HeldItemFX
		{
			public MadeOfType madeOf;
			public ParticleSystem particles;
			public AudioClip[] hitSounds;
			public float volume = 0.05f;
		}

		public HeldItemFX[] hitFX;
		AudioSource audioSource;
		PlayerController player;

	}
}
