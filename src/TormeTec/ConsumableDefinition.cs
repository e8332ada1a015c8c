/*
 * Holds the editor-set data for a consumable item on top of the shared item definition fields: the
 * model shown on use, two integer use values, the consume sound and its volume, a busy time and a
 * recipe to learn. ConsumableInstance.DoUse reads this data when the item is used.
 */
using Devdog.Rucksack.Items;
using UnityEngine;
using UnityEngine.Serialization;

namespace TormeTec
{
    public class ConsumableDefinition : DsItemDefinition
    {
        [SerializeField]
        private ConsumableType _consumableType;
        public ConsumableType ConsumableType { get { return _consumableType; } }

        [SerializeField]
        private GameObject _useModel;
        /// <summary>
        /// Unlike the other members, this has a setter, and its getter reads through
        /// GetUnityObjectValue with a selector on this type and null as the last argument, not
        /// straight from the field.
        /// </summary>
        public GameObject useModel
        {
            get =>
                this.GetUnityObjectValue((ConsumableDefinition t) => t._useModel, null);
            set => this._useModel = value;
        }

        [SerializeField]
        private int _useValue;
        public int UseValue { get { return _useValue; } }

        [SerializeField]
        private int _useValue2;
        public int UseValue2 { get { return _useValue2; } }

        [SerializeField]
        private AudioClip _consumeSound;
        public AudioClip ConsumeSound { get { return _consumeSound; } }

        [SerializeField]
        private float _volume;
        public float Volume { get { return _volume; } }

        [SerializeField]
        private float useBusyTime;
        public float UseBusyTime { get { return useBusyTime; } }

        [SerializeField]
        private Recipe learnRecipe;
        public Recipe LearnRecipe => this.learnRecipe;
    }
}
