// Stand-in for Devdog.General2's small helpers: [Required], SerializedGuid and GetOrAddComponent.
using System;
using UnityEngine;

namespace Devdog.General2
{
    /// <summary>Inspector marker: the field must be set.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
    }

    [Serializable]
    public class SerializedGuid
    {
        public Guid guid;

        public static implicit operator Guid(SerializedGuid serializedGuid)
        {
            return serializedGuid == null ? Guid.Empty : serializedGuid.guid;
        }

        public override string ToString()
        {
            return guid.ToString();
        }
    }

    public static class GameObjectExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.GetOrAddComponent<T>();
        }
    }
}
