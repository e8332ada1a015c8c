// Stand-in for Devdog.Rucksack.Collections' slot collections: ICollection, ICollection<T>, CollectionBase, Collection<T>, stacking, moves and swaps.
using System;
using System.Collections.Generic;
using System.Linq;
using Devdog.Rucksack.Items;

namespace Devdog.Rucksack.Collections
{
    public class CollectionContext
    {
    }

    public class CollectionSlot<T> where T : class
    {
        public T item;
        public int amount;

        public bool isOccupied
        {
            get { return item != null && amount > 0; }
        }
    }

    public interface ICollection
    {
        int slotCount { get; }
        int GetAmount(int index);
        object GetBoxed(int index);
        /// <summary>Into an empty slot: moves mergeAmount (splitting the stack). Onto an equal stack with room: merges what fits. Otherwise swaps the two slots.</summary>
        Result<bool> SwapOrMerge(int fromIndex, ICollection toCollection, int toIndex, int mergeAmount, CollectionContext context = null);
        /// <summary>Moves moveAmount of a slot into the other collection wherever it fits (stacks first), or nothing.</summary>
        Result<bool> MoveAuto(int fromIndex, ICollection toCollection, int moveAmount, CollectionContext context = null);
    }

    public interface ICollection<T> : ICollection where T : class
    {
        /// <summary>The item in a slot, or null when the slot is empty.</summary>
        T this[int index] { get; }
        IEnumerable<T> GetAll();
        int GetAmount(T item);
        bool Contains(T item);
        Result<int> GetCanAddAmount(T item, int bailEarly = int.MaxValue);
        /// <summary>Adds all of amount (onto equal stacks first, then into empty slots) or nothing.</summary>
        Result<bool> Add(T item, int amount = 1);
        Result<bool> CanRemove(T item, int amount = 1);
        Result<bool> Remove(T item, int amount = 1);
        /// <summary>Puts an item and amount in a slot (null or 0 empties it).</summary>
        Result<bool> Set(int index, T item, int amount);
    }

    internal interface ISimulatable<T> where T : class
    {
        ICollection<T> SimulationCopy();
    }

    /// <summary>Stacking over a list of collections (one collection, or a group's).</summary>
    internal static class Stacking
    {
        public static Result<bool> Fail(string message)
        {
            return new Result<bool>(false, new Error(message));
        }

        public static int MaxStack<T>(T item)
        {
            return item is IItemInstance instance ? Math.Max(1, instance.maxStackSize) : 1;
        }

        public static bool Same<T>(T a, T b) where T : class
        {
            return a != null && b != null && (ReferenceEquals(a, b) || a.Equals(b));
        }

        /// <summary>A second stack of an item: a copy with its own ID, so two slots never share one instance.</summary>
        public static T NewStack<T>(T item) where T : class
        {
            return item is UnityItemInstance instance ? (T)(object)instance.CloneWithNewID() : item;
        }

        public static int CanAddAmount<T>(IEnumerable<ICollection<T>> collections, T item, int cap) where T : class
        {
            if (item == null)
                return 0;
            int max = MaxStack(item);
            long total = 0;
            foreach (var collection in collections)
                for (int i = 0; i < collection.slotCount && total < cap; i++)
                {
                    T held = collection[i];
                    if (held == null)
                        total += max;
                    else if (Same(held, item))
                        total += Math.Max(0, max - collection.GetAmount(i));
                }
            return (int)Math.Min(total, cap);
        }

        public static int Count<T>(IEnumerable<ICollection<T>> collections, T item) where T : class
        {
            int total = 0;
            foreach (var collection in collections)
                for (int i = 0; i < collection.slotCount; i++)
                    if (Same(collection[i], item))
                        total += collection.GetAmount(i);
            return total;
        }

        public static bool Holds<T>(IEnumerable<ICollection<T>> collections, T item) where T : class
        {
            foreach (var collection in collections)
                for (int i = 0; i < collection.slotCount; i++)
                    if (ReferenceEquals(collection[i], item))
                        return true;
            return false;
        }

        /// <summary>Adds an amount that fits: onto equal stacks first, then into empty slots, in order.</summary>
        public static void Add<T>(IList<ICollection<T>> collections, T item, int amount, bool copies) where T : class
        {
            int max = MaxStack(item);
            foreach (var collection in collections)
                for (int i = 0; i < collection.slotCount && amount > 0; i++)
                {
                    T held = collection[i];
                    int room = max - collection.GetAmount(i);
                    if (held != null && room > 0 && Same(held, item))
                    {
                        int n = Math.Min(amount, room);
                        collection.Set(i, held, collection.GetAmount(i) + n);
                        amount -= n;
                    }
                }
            bool placeOriginal = !Holds(collections, item);
            foreach (var collection in collections)
                for (int i = 0; i < collection.slotCount && amount > 0; i++)
                    if (collection[i] == null)
                    {
                        int n = Math.Min(amount, max);
                        collection.Set(i, placeOriginal || !copies ? item : NewStack(item), n);
                        placeOriginal = false;
                        amount -= n;
                    }
        }

        /// <summary>Removes an amount that is there: from slots holding this very instance first, then equal ones.</summary>
        public static void Remove<T>(IList<ICollection<T>> collections, T item, int amount) where T : class
        {
            for (int pass = 0; pass < 2; pass++)
                foreach (var collection in collections)
                    for (int i = 0; i < collection.slotCount && amount > 0; i++)
                    {
                        T held = collection[i];
                        if (held == null || (pass == 0 ? !ReferenceEquals(held, item) : !Same(held, item)))
                            continue;
                        int n = Math.Min(amount, collection.GetAmount(i));
                        collection.Set(i, held, collection.GetAmount(i) - n);
                        amount -= n;
                    }
        }

        /// <summary>Drops a split-off copy from the item registry if it ended up merged into other stacks.</summary>
        public static void ForgetIfUnused<T>(T copy, T original, IEnumerable<ICollection<T>> collections) where T : class
        {
            if (!ReferenceEquals(copy, original) && copy is IItemInstance instance && !Holds(collections, copy))
                ItemRegistry.UnRegister(instance.ID);
        }
    }

    public abstract class CollectionBase<TSlot, T> : ICollection<T>, ISimulatable<T>
        where TSlot : CollectionSlot<T>, new()
        where T : class
    {
        public string collectionName = "";
        public TSlot[] slots;
        internal bool simulated;

        protected CollectionBase(int slotCount)
        {
            slots = new TSlot[slotCount];
            for (int i = 0; i < slotCount; i++)
                slots[i] = new TSlot();
        }

        ICollection<T>[] self
        {
            get { return new ICollection<T>[] { this }; }
        }

        public int slotCount
        {
            get { return slots.Length; }
        }

        public T this[int index]
        {
            get { return slots[index].isOccupied ? slots[index].item : null; }
        }

        public int GetAmount(int index)
        {
            return slots[index].isOccupied ? slots[index].amount : 0;
        }

        public object GetBoxed(int index)
        {
            return this[index];
        }

        public IEnumerable<T> GetAll()
        {
            return slots.Where(s => s.isOccupied).Select(s => s.item).ToList();
        }

        public int GetAmount(T item)
        {
            return Stacking.Count(self, item);
        }

        public bool Contains(T item)
        {
            return GetAmount(item) > 0;
        }

        public Result<int> GetCanAddAmount(T item, int bailEarly = int.MaxValue)
        {
            return Stacking.CanAddAmount(self, item, bailEarly);
        }

        public Result<bool> CanAddBoxed(object item, int amount, CollectionContext context = null)
        {
            var typed = item as T;
            if (typed == null)
                return Stacking.Fail("Item does not fit this collection");
            return GetCanAddAmount(typed, amount).result >= amount ? true : Stacking.Fail("Collection is full");
        }

        public IEnumerator<int> GetAddItemEnumerator(T item, int amount, CollectionContext context = null)
        {
            var indices = new List<int>();
            int max = Stacking.MaxStack(item);
            for (int i = 0; i < slotCount && amount > 0; i++)
                if (this[i] != null && GetAmount(i) < max && Stacking.Same(this[i], item))
                {
                    indices.Add(i);
                    amount -= max - GetAmount(i);
                }
            for (int i = 0; i < slotCount && amount > 0; i++)
                if (this[i] == null)
                {
                    indices.Add(i);
                    amount -= max;
                }
            return indices.GetEnumerator();
        }

        public Result<bool> Add(T item, int amount = 1)
        {
            if (item == null || amount <= 0)
                return Stacking.Fail("Nothing to add");
            if (GetCanAddAmount(item, amount).result < amount)
                return Stacking.Fail("Collection is full");
            Stacking.Add(self, item, amount, !simulated);
            return true;
        }

        public Result<bool> CanRemove(T item, int amount = 1)
        {
            return GetAmount(item) >= amount ? true : Stacking.Fail("Not enough items in collection");
        }

        public Result<bool> Remove(T item, int amount = 1)
        {
            var can = CanRemove(item, amount);
            if (can.error != null)
                return can;
            Stacking.Remove(self, item, amount);
            return true;
        }

        public Result<bool> Set(int index, T item, int amount)
        {
            if (index < 0 || index >= slotCount)
                return Stacking.Fail("Slot index out of range");
            bool empty = item == null || amount <= 0;
            slots[index].item = empty ? null : item;
            slots[index].amount = empty ? 0 : amount;
            return true;
        }

        public Result<bool> SwapOrMerge(int fromIndex, ICollection toCollection, int toIndex, int mergeAmount, CollectionContext context = null)
        {
            var to = toCollection as ICollection<T>;
            if (to == null)
                return Stacking.Fail("Collections are not compatible");
            if (fromIndex < 0 || fromIndex >= slotCount || toIndex < 0 || toIndex >= to.slotCount)
                return Stacking.Fail("Slot index out of range");
            T item = this[fromIndex];
            int have = GetAmount(fromIndex);
            if (item == null)
                return Stacking.Fail("Slot is empty");
            if (ReferenceEquals(to, this) && toIndex == fromIndex)
                return true;
            if (mergeAmount <= 0 || mergeAmount > have)
                mergeAmount = have;

            T other = to[toIndex];
            int otherAmount = to.GetAmount(toIndex);
            if (other == null)
            {
                T moving = mergeAmount < have ? Stacking.NewStack(item) : item;
                Set(fromIndex, item, have - mergeAmount);
                to.Set(toIndex, moving, mergeAmount);
            }
            else if (Stacking.Same(item, other) && otherAmount < Stacking.MaxStack(other))
            {
                int n = Math.Min(mergeAmount, Stacking.MaxStack(other) - otherAmount);
                Set(fromIndex, item, have - n);
                to.Set(toIndex, other, otherAmount + n);
            }
            else
            {
                to.Set(toIndex, item, have);
                Set(fromIndex, other, otherAmount);
            }
            return true;
        }

        public Result<bool> MoveAuto(int fromIndex, ICollection toCollection, int moveAmount, CollectionContext context = null)
        {
            var to = toCollection as ICollection<T>;
            if (to == null)
                return Stacking.Fail("Collections are not compatible");
            if (fromIndex < 0 || fromIndex >= slotCount || this[fromIndex] == null)
                return Stacking.Fail("Slot is empty");
            T item = this[fromIndex];
            int have = GetAmount(fromIndex);
            if (moveAmount <= 0 || moveAmount > have)
                moveAmount = have;
            if (to.GetCanAddAmount(item, moveAmount).result < moveAmount)
                return Stacking.Fail("Collection is full");

            Set(fromIndex, item, have - moveAmount);
            T moving = moveAmount < have ? Stacking.NewStack(item) : item;
            var added = to.Add(moving, moveAmount);
            Stacking.ForgetIfUnused(moving, item, new[] { to });
            return added;
        }

        ICollection<T> ISimulatable<T>.SimulationCopy()
        {
            var copy = (CollectionBase<TSlot, T>)MemberwiseClone();
            copy.slots = slots.Select(s => new TSlot { item = s.item, amount = s.amount }).ToArray();
            copy.simulated = true;
            return copy;
        }

        public override string ToString()
        {
            return collectionName;
        }
    }

    public class Collection<T> : CollectionBase<CollectionSlot<T>, T> where T : class
    {
        public Collection(int slotCount, string collectionName = "")
            : base(slotCount)
        {
            this.collectionName = collectionName;
        }
    }
}
