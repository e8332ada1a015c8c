/*
 * Inspector-set data for a tool item, extending DsItemDefinition with read-only properties over
 * serialized fields. These cover tool type, charge limits and value, recharge and drain sounds,
 * resources, hit settings, busy time, and models for held, blueprint and decoration display.
 * ToolInstance reads the charge settings to seed and bound each tool's charge count.
 */
using Devdog.Rucksack;
using Devdog.Rucksack.Items;
using UnityEngine;


namespace TormeTec
{
	public class ToolDefinition : DsItemDefinition
	{
		[SerializeField]
		ToolType _toolType;

		public ToolType ToolType {
			get { return _toolType; }
		}

		/// <summary>
		/// Upper bound for ToolInstance.Recharge. ChargesNeeded is this value minus the current
		/// count.
		/// </summary>
		[SerializeField]
		int _maximumCharges;

		public int MaximumCharges {
			get { return _maximumCharges; }
		}

		/// <summary>
		/// Copied into the charge count when a ToolInstance is created with an ID and definition.
		/// </summary>
		[SerializeField]
		int _defaultStartingCharges;

		public int DefaultStartingCharges {
			get { return _defaultStartingCharges; }
		}

		[SerializeField]
		int _chargeValue;

		public int ChargeValue {
			get { return _chargeValue; }
		}

		[SerializeField]
		bool showChargeAsNumber;

		public bool ShowChargeAsNumber {
			get { return showChargeAsNumber; }
		}

		[SerializeField]
		AudioClip rechargeSound;

		public AudioClip RechargeSound {
			get { return rechargeSound; }
		}

		[SerializeField]
		float rechargeVolume;

		public float RechargeVolume {
			get { return rechargeVolume; }
		}


		[SerializeField]
		AudioClip drainChargeSound;

		public AudioClip DrainChargeSound {
			get { return drainChargeSound; }
		}

		[SerializeField]
		float drainChargeVolume;

		public float DrainChargeVolume {
			get { return drainChargeVolume; }
		}

		[SerializeField]
		DsItemDefinition[] resources;

		public DsItemDefinition[] Resources {
			get { return resources; }
		}

		[SerializeField]
		bool _canHit;

		public bool CanHit {
			get { return _canHit; }
		}

		[SerializeField]
		float _hitRange;

		public float HitRange {
			get { return _hitRange; }
		}

		[SerializeField]
		float useBusyTime;

		public float UseBusyTime {
			get => useBusyTime;
		}

		[SerializeField]
		GameObject _heldModel;

		[SerializeField]
		GameObject _blueprintModel;

		[SerializeField]
		GameObject _decorationModel;

		public GameObject HeldModel {
			get { return _heldModel;}
		}

		public GameObject BlueprintModel {
			get { return _blueprintModel; }
		}

		public GameObject DecorationModel {
			get { return _decorationModel; }
		}
	}
}
