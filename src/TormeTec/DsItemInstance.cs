/*
 * Base runtime item instance for this project; its constructor passes the ID and definition to
 * UnityItemInstance, and Equals defers to the base comparison.
 */
using System;
using UnityEngine;
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Items;

namespace TormeTec
{
    [System.Serializable]
    public class DsItemInstance : UnityItemInstance, IEquatable<DsItemInstance>
    {
        protected DsItemInstance() { }

        public DsItemInstance(Guid ID, IUnityItemDefinition itemDefinition)
            : base(ID, itemDefinition)
        {
        }

        public bool Equals(DsItemInstance other)
        {
            return base.Equals(other);
        }
    }
}
