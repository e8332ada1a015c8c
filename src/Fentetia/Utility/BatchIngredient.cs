/*
 * Pairs one Mesh with one Material in a serializable holder that can be filled in the inspector or
 * through the public constructor.
 */
using UnityEngine;

namespace Fentetia.Utility
{
    [System.Serializable]
    public class BatchIngredient
    {
        [Tooltip("The Mesh attached to this BatchIngredient.")]
        public Mesh Mesh;

        [Tooltip("The Material attached to this BatchIngredient.")]
        public Material Material;

        private BatchIngredient() { }

        public BatchIngredient(Mesh mesh, Material material)
        {
            Mesh = mesh;
            Material = material;
        }
    }
}
