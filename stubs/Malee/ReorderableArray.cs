// Stand-in for Malee's ReorderableArray<T>: an inspector-reorderable list, here a plain list wrapper.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Malee
{
    [System.Serializable]
    public class ReorderableArray<T> : IEnumerable<T>
    {
        [SerializeField] protected List<T> array = new List<T>();

        public int Length => array.Count;

        public int Count => array.Count;

        public T this[int index]
        {
            get => array[index];
            set => array[index] = value;
        }

        public void Add(T item) => array.Add(item);

        public bool Contains(T item) => array.Contains(item);

        public IEnumerator<T> GetEnumerator() => array.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();
    }
}
