// Stand-in for Devdog.General2's characters: Character, Player, PlayerManager and the input callback interface.
using System;
using UnityEngine;

namespace Devdog.General2
{
    public class Character : MonoBehaviour
    {
        /// <summary>The toggled trigger this character is using now (set by the trigger).</summary>
        [NonSerialized] public Trigger currentTrigger;
    }

    /// <summary>The local player: sets PlayerManager.currentPlayer in Awake.</summary>
    public class Player : Character
    {
        protected virtual void Awake()
        {
            PlayerManager.currentPlayer = this;
        }
    }

    public static class PlayerManager
    {
        static Player _currentPlayer;

        static PlayerManager()
        {
            EngineLoop.onReset += () => _currentPlayer = null;
        }

        /// <summary>Set by Player.Awake; if that one is gone (or a subclass hid Awake), the first live Player.</summary>
        public static Player currentPlayer
        {
            get
            {
                if (_currentPlayer == null)
                    _currentPlayer = UnityEngine.Object.FindObjectOfType<Player>();
                return _currentPlayer;
            }
            set { _currentPlayer = value; }
        }
    }

    public interface IPlayerInputCallbacks
    {
        void SetInputActive(bool active);
    }
}
