using System;
using Malee;
using UnityEngine;

namespace TormeTec
{
    [CreateAssetMenu(
        fileName = "ZoneDefinition",
        menuName = "TormeTec/Zone Definition",
        order = 2
    )]
    public class ZoneDefinition : ScriptableObject
    {
        /// <summary>
        /// A non-generic subclass, so that Unity can serialize the list.
        /// </summary>
        [Serializable]
        public class GameObjectList : ReorderableArray<GameObject> { }
    }
}
