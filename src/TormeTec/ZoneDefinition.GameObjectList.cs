/*
 * A non-generic, serializable subclass of ReorderableArray<GameObject>, nested in ZoneDefinition.
 */
using System;
using Malee;
using UnityEngine;

namespace TormeTec
{
    public partial class ZoneDefinition : ScriptableObject
    {
        [Serializable]
        public class GameObjectList : ReorderableArray<GameObject> { }
    }
}
