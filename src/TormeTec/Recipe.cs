/*
 * Asset describing one craftable: its ingredient list with counts, the output item and stack size,
 * an optional icon override, and the crafting time.
 */
using Malee;
using UnityEngine;

namespace TormeTec
{
    [CreateAssetMenu(fileName = "Recipe", menuName = "TormeTec/Recipe", order = 3)]
    public class Recipe : ScriptableObject
    {
        [System.Serializable]
        public class RecipeInput
        {
            public DsItemDefinition itemDefinition;
            public int count;
        }
        [System.Serializable]
        public class RecipeInputList : ReorderableArray<RecipeInput> { }

        [Reorderable]
        public RecipeInputList inputs;

        /// <summary>
        /// ItemCrafter sets this as the spawned pickup's amount only when it is above 1.
        /// </summary>
        public int outputCount = 1;
        public DsItemDefinition outputItem;
        public AirshipStructure.Structures outputStructure;
        public AirshipStructure.Appliances outputAppliance;

        public Sprite craftIconOverride;
        /// <summary>
        /// Seconds of fuel-burning progress a craft needs; it also divides the animation speed.
        /// </summary>
        public float craftingSeconds;

        public string buildTooltip;

        public bool isAlternate;
    }
}
