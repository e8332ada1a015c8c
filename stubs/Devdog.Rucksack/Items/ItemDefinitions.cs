// Stand-in for Devdog.Rucksack.Items' item definitions: IItemDefinition, IUnityItemDefinition and the UnityItemDefinition asset.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Devdog.Rucksack.Items
{
    public interface IItemDefinition
    {
        Guid ID { get; }
        string name { get; }
        int maxStackSize { get; }
    }

    public interface IUnityItemDefinition : IItemDefinition
    {
    }

    public class UnityItemDefinition : ScriptableObject, IUnityItemDefinition
    {
        [SerializeField] Guid _id;
        public Sprite icon;
        public GameObject worldModel;
        [SerializeField] int _maxStackSize = 1;

        /// <summary>The ID set, or else one derived from the name, so it is the same in every run.</summary>
        public Guid ID
        {
            get { return _id != Guid.Empty ? _id : new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name ?? ""))); }
            set { _id = value; }
        }

        public int maxStackSize
        {
            get { return _maxStackSize; }
            set { _maxStackSize = value; }
        }

        /// <summary>The value the getter reads from this definition, or defaultValue when it is null.</summary>
        public TValue GetUnityObjectValue<TDefinition, TValue>(Func<TDefinition, TValue> getter, TValue defaultValue)
            where TDefinition : UnityItemDefinition
            where TValue : UnityEngine.Object
        {
            TValue value = getter((TDefinition)this);
            return value != null ? value : defaultValue;
        }
    }
}
