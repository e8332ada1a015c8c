// Stand-in for Devdog.Rucksack.Collections' groups: CollectionGroup<T> over several collections, its simulation copy, and CollectionRegistry.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Devdog.Rucksack.Collections
{
    /// <summary>Several collections as one: adds fill equal stacks in all of them first, then empty slots in order.</summary>
    public class CollectionGroup<T> where T : class
    {
        public readonly ICollection<T>[] collections;
        internal bool simulated;

        public CollectionGroup(ICollection<T>[] collections)
        {
            this.collections = collections;
        }

        public int GetAmount(T item)
        {
            return Stacking.Count(collections, item);
        }

        public bool Contains(T item)
        {
            return GetAmount(item) > 0;
        }

        public Result<int> GetCanAddAmount(T item, int bailEarly = int.MaxValue)
        {
            return Stacking.CanAddAmount(collections, item, bailEarly);
        }

        public Result<bool> Add(T item, int amount = 1)
        {
            if (item == null || amount <= 0)
                return Stacking.Fail("Nothing to add");
            if (GetCanAddAmount(item, amount).result < amount)
                return Stacking.Fail("Collections are full");
            Stacking.Add(collections, item, amount, !simulated);
            return true;
        }

        public Result<bool> CanRemove(T item, int amount = 1)
        {
            return GetAmount(item) >= amount ? true : Stacking.Fail("Not enough items in collections");
        }

        public Result<bool> Remove(T item, int amount = 1)
        {
            var can = CanRemove(item, amount);
            if (can.error != null)
                return can;
            Stacking.Remove(collections, item, amount);
            return true;
        }

        /// <summary>Removes amount of item from this group and adds it to the other group, or does nothing.</summary>
        public Result<bool> Move(T item, int amount, CollectionGroup<T> to)
        {
            var can = CanRemove(item, amount);
            if (can.error != null)
                return can;
            if (to.GetCanAddAmount(item, amount).result < amount)
                return Stacking.Fail("Collections are full");
            Stacking.Remove(collections, item, amount);
            T moving = Stacking.Holds(collections, item) && !simulated ? Stacking.NewStack(item) : item;
            var added = to.Add(moving, amount);
            Stacking.ForgetIfUnused(moving, item, to.collections);
            return added;
        }
    }

    /// <summary>A throw-away copy of a group (same items, copied slots) to try adds and moves on.</summary>
    public class CollectionGroupSimulation<T> : IDisposable where T : class
    {
        public readonly CollectionGroup<T> group;

        public CollectionGroupSimulation(CollectionGroup<T> original)
        {
            var copies = original.collections.Select(c => ((ISimulatable<T>)c).SimulationCopy()).ToArray();
            group = new CollectionGroup<T>(copies) { simulated = true };
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Live collections by ID and by name (the last one registered under a name wins).</summary>
    public static class CollectionRegistry
    {
        public class Lookup<TKey>
        {
            readonly Dictionary<TKey, ICollection> collections = new Dictionary<TKey, ICollection>();

            public void Register(TKey key, ICollection collection)
            {
                collections[key] = collection;
            }

            public ICollection Get(TKey key)
            {
                return key != null && collections.TryGetValue(key, out var collection) ? collection : null;
            }

            public void UnRegister(TKey key)
            {
                if (key != null)
                    collections.Remove(key);
            }

            internal void Clear()
            {
                collections.Clear();
            }
        }

        public static readonly Lookup<Guid> byID = new Lookup<Guid>();
        public static readonly Lookup<string> byName = new Lookup<string>();

        static CollectionRegistry()
        {
            EngineLoop.onReset += () =>
            {
                byID.Clear();
                byName.Clear();
            };
        }
    }
}
