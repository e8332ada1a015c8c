// Stand-in for Devdog.Rucksack.Items' item instances: IItemInstance, UnityItemInstance, ItemFactory, ItemRegistry and item use types.
using System;
using System.Collections.Generic;
using System.Reflection;
using Devdog.General2;

namespace Devdog.Rucksack.Items
{
    public interface IItemInstance
    {
        Guid ID { get; }
        IItemDefinition itemDefinition { get; }
        int maxStackSize { get; }
    }

    public class ItemContext
    {
        public int useAmount = 1;
    }

    public class ItemUsedResult
    {
        public int usedAmount;
        public bool reduceStackSize;
        public float cooldownTime;

        public ItemUsedResult(int usedAmount, bool reduceStackSize, float cooldownTime)
        {
            this.usedAmount = usedAmount;
            this.reduceStackSize = reduceStackSize;
            this.cooldownTime = cooldownTime;
        }
    }

    /// <summary>
    /// An item. Two instances are equal when they have the same definition: that is what stacks, and what
    /// a collection counts and removes for a throw-away instance made to ask "does the player have this".
    /// Identity is the ID.
    /// </summary>
    [Serializable]
    public class UnityItemInstance : IItemInstance, IEquatable<UnityItemInstance>
    {
        public Guid ID { get; protected set; }
        public IUnityItemDefinition itemDefinition { get; protected set; }
        IItemDefinition IItemInstance.itemDefinition { get { return itemDefinition; } }
        public int maxStackSize { get { return itemDefinition == null ? 1 : Math.Max(1, itemDefinition.maxStackSize); } }

        protected UnityItemInstance()
        {
        }

        public UnityItemInstance(Guid ID, IUnityItemDefinition itemDefinition)
        {
            this.ID = ID;
            this.itemDefinition = itemDefinition;
        }

        public virtual Result<ItemUsedResult> DoUse(Character character, ItemContext useContext)
        {
            return new ItemUsedResult(useContext.useAmount, true, 0f);
        }

        /// <summary>A copy with a new, registered ID: a second stack split off this one.</summary>
        internal UnityItemInstance CloneWithNewID()
        {
            var clone = (UnityItemInstance)MemberwiseClone();
            clone.ID = Guid.NewGuid();
            ItemRegistry.Register(clone.ID, clone);
            return clone;
        }

        public virtual bool Equals(UnityItemInstance other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return ReferenceEquals(this, other) || Equals(itemDefinition, other.itemDefinition);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UnityItemInstance);
        }

        public override int GetHashCode()
        {
            return itemDefinition == null ? 0 : itemDefinition.GetHashCode();
        }

        public override string ToString()
        {
            return itemDefinition == null ? "(no definition)" : itemDefinition.name;
        }
    }

    /// <summary>
    /// Makes and registers instances. The instance type is found from the definition's type by name, in
    /// the definition's assembly: XDefinition makes XInstance (ToolDefinition: ToolInstance,
    /// ConsumableDefinition: ConsumableInstance, DsItemDefinition: DsItemInstance), walking up the base
    /// types until one exists, down to UnityItemInstance. The type needs a (Guid, IUnityItemDefinition) constructor.
    /// </summary>
    public static class ItemFactory
    {
        static readonly Dictionary<Type, ConstructorInfo> constructors = new Dictionary<Type, ConstructorInfo>();

        public static IItemInstance CreateInstance(IUnityItemDefinition definition, Guid guid)
        {
            var instance = (IItemInstance)FindConstructor(definition.GetType()).Invoke(new object[] { guid, definition });
            ItemRegistry.Register(guid, instance);
            return instance;
        }

        static ConstructorInfo FindConstructor(Type definitionType)
        {
            lock (constructors)
            {
                if (constructors.TryGetValue(definitionType, out var found))
                    return found;
                var signature = new[] { typeof(Guid), typeof(IUnityItemDefinition) };
                ConstructorInfo constructor = null;
                for (var type = definitionType; constructor == null && type != null && type != typeof(object); type = type.BaseType)
                {
                    if (!type.FullName.EndsWith("Definition"))
                        continue;
                    string name = type.FullName.Substring(0, type.FullName.Length - "Definition".Length) + "Instance";
                    var instanceType = type.Assembly.GetType(name);
                    if (instanceType != null && typeof(IItemInstance).IsAssignableFrom(instanceType) && !instanceType.IsAbstract)
                        constructor = instanceType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, signature, null);
                }
                constructor = constructor ?? typeof(UnityItemInstance).GetConstructor(signature);
                constructors[definitionType] = constructor;
                return constructor;
            }
        }
    }

    /// <summary>Live item instances by ID.</summary>
    public static class ItemRegistry
    {
        static readonly Dictionary<Guid, IItemInstance> items = new Dictionary<Guid, IItemInstance>();

        static ItemRegistry()
        {
            UnityEngine.EngineLoop.onReset += () => items.Clear();
        }

        public static void Register(Guid id, IItemInstance item)
        {
            items[id] = item;
        }

        public static IItemInstance Get(Guid id)
        {
            return items.TryGetValue(id, out var item) ? item : null;
        }

        public static void UnRegister(Guid id)
        {
            items.Remove(id);
        }
    }
}
