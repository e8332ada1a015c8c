// Stand-in for Devdog.General2's triggers: Trigger (use, un-use, range check, callbacks), its interfaces and range handler.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Devdog.General2
{
    public interface ITrigger
    {
        Transform transform { get; }
        bool CanUse(Character character);
        bool Use(Character character);
        void Server_Use(Character character);
        void Server_UnUse(Character character);
    }

    /// <summary>Told when a trigger on the same GameObject is used or un-used.</summary>
    public interface ITriggerCallbacks
    {
        void OnTriggerUsed(Character character, TriggerEventData eventData);
        void OnTriggerUnUsed(Character character, TriggerEventData eventData);
    }

    /// <summary>Marks a component that uses a trigger when a collider is entered.</summary>
    public interface ITriggerColliderUse
    {
    }

    public class TriggerEventData
    {
    }

    /// <summary>Use range of a trigger, measured from this object's position.</summary>
    public class TriggerRangeHandler : MonoBehaviour
    {
        public float useRange = 4f;

        public bool IsCharacterInRange(Character character)
        {
            return character != null && Vector3.Distance(transform.position, character.transform.position) <= useRange;
        }
    }

    /// <summary>
    /// A usable object. Use checks CanUse, then runs Server_Use (a direct call on a host), which tells
    /// the ITriggerCallbacks on this GameObject. The range handler is the first TriggerRangeHandler on
    /// this object or its children; one with the default range is added if there is none.
    /// </summary>
    public class Trigger : MonoBehaviour, ITrigger
    {
        [NonSerialized] protected HashSet<Character> _usingCharacters = new HashSet<Character>();
        [NonSerialized] TriggerRangeHandler _rangeHandler;

        protected TriggerRangeHandler rangeHandler
        {
            get
            {
                if (_rangeHandler == null)
                {
                    _rangeHandler = GetComponentInChildren<TriggerRangeHandler>(true);
                    if (_rangeHandler == null)
                        _rangeHandler = gameObject.AddComponent<TriggerRangeHandler>();
                }
                return _rangeHandler;
            }
        }

        public virtual bool CanUse(Character character)
        {
            return rangeHandler.IsCharacterInRange(character) && !_usingCharacters.Contains(character);
        }

        public virtual bool Use(Character character)
        {
            if (character == null || !CanUse(character))
                return false;
            Server_Use(character);
            return true;
        }

        public virtual void Server_Use(Character character)
        {
            NotifyTriggerUsed(character);
        }

        public virtual void Server_UnUse(Character character)
        {
            bool wasUsing = _usingCharacters.Remove(character);
            if (character.currentTrigger == this)
            {
                character.currentTrigger = null;
                wasUsing = true;
            }
            if (wasUsing)
                NotifyTriggerUnUsed(character);
        }

        protected void NotifyTriggerUsed(Character character)
        {
            foreach (var callback in GetComponents<ITriggerCallbacks>())
                callback.OnTriggerUsed(character, new TriggerEventData());
        }

        protected void NotifyTriggerUnUsed(Character character)
        {
            foreach (var callback in GetComponents<ITriggerCallbacks>())
                callback.OnTriggerUnUsed(character, new TriggerEventData());
        }
    }
}
