/*
 * Per-instance tool state on top of DsItemInstance: a charge count and mode, both marked for
 * custom serialization, plus the ToolDefinition that bounds the charges. Using the item opens the
 * build menu for a repair hammer and otherwise equips the tool by its ID.
 */
using System;
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Items;
using UnityEngine;

namespace TormeTec {
	[Serializable]
	public class ToolInstance : DsItemInstance, IEquatable<ToolInstance> {
		[CustomSerialization]
		protected int chargeCount;

		public int ChargeCount {
			get { return chargeCount; }
		}

		[CustomSerialization]
		protected int mode;

		public int Mode {
			get { return mode; }
		}

		protected ToolDefinition toolDefinition;

		public ToolDefinition ToolDefinition {
			get { return toolDefinition; }
		}

		/// <summary>
		/// With a maximum of 10 and a count of 7, this gives 3.
		/// </summary>
		public int ChargesNeeded {
			get{ return toolDefinition.MaximumCharges - chargeCount; }
		}

		/// <summary>
		/// Don't use this constructor. For serializer only
		/// </summary>
		protected ToolInstance()
            : base() {
		}

		public ToolInstance(Guid ID, IUnityItemDefinition itemDefinition)
			: base(ID, itemDefinition) {
			// The definition must be a ToolDefinition. Otherwise the cast gives null and the next
			// line throws.
			toolDefinition = itemDefinition as ToolDefinition;
			chargeCount = toolDefinition.DefaultStartingCharges;
		}

		public void Setup(int mode, int charges) {
			this.mode = mode;
			this.chargeCount = charges;
		}


		public override Result<ItemUsedResult> DoUse(Character character, ItemContext useContext) {
			if(toolDefinition.ToolType == ToolType.RepairHammer) {
				character.GetComponent<PlayerController>().ShowBuildMenu();
			} else {
				character.GetComponent<PlayerController>().EquipTool(ID.ToString(), true);
			}

			return new ItemUsedResult(useContext.useAmount, false, 0f);
		}
		
		/// <summary>
		/// Fails only when the tool is already full. A partial top-up is clamped: with a count of
		/// 8, a maximum of 10 and an amount of 5, the count becomes 10 and the method returns true.
		/// </summary>
		public bool Recharge(int amount) {
			if(chargeCount < toolDefinition.MaximumCharges) {
				chargeCount = Math.Min(chargeCount + amount, toolDefinition.MaximumCharges);
				return true;
			}

			return false;
		}

		/// <summary>
		/// All or nothing. With a count of 3, draining 5 returns false and leaves the count
		/// unchanged.
		/// </summary>
		public bool DrainCharge(int amount) {
			if(chargeCount >= amount) {
				chargeCount = Math.Max(0, chargeCount - amount);
				return true;
			}

			return false;
		}

		public void ClearCharges() {
			chargeCount = 0;
		}

		public void ChangeMode(int mode) {
			this.mode = mode;
		}


		public bool Equals(ToolInstance other) {
			return base.Equals(other);
		}
	}
}
