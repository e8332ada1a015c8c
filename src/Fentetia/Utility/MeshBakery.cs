using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fentetia.Utility
{
    /// <summary>
    /// Bakes the meshes under a source child, or under the object itself, into one mesh per
    /// material, and hides the renderers it baked so only the bake is drawn. Inactive objects are
    /// left out.
    /// </summary>
    public class MeshBakery : MonoBehaviour
    {
        /// <summary>
        /// Bakes at once. With no output the bake goes into this object's child "batched", made if
        /// missing. With onlyEnabledRenderers false, renderers that are already disabled are baked
        /// too.
        /// </summary>
        public void Init(Transform output, bool onlyEnabledRenderers, string sourceChildName = null)
        {
            var baking = InitCoroutine(output, onlyEnabledRenderers, sourceChildName);
            while (baking.MoveNext())
            {
            }
        }

        /// <summary>
        /// Same as Init, but yields after each baked material so the work can be spread across
        /// frames. A named source child that does not exist bakes nothing.
        /// </summary>
        public IEnumerator InitCoroutine(Transform output, bool onlyEnabledRenderers, string sourceChildName = null)
        {
            var source = string.IsNullOrEmpty(sourceChildName) ? transform : transform.Find(sourceChildName);
            if (source == null)
            {
                yield break;
            }

            if (output == null)
            {
                output = transform.Find("batched");
                if (output == null)
                {
                    output = new GameObject("batched").transform;
                    output.SetParent(transform, false);
                }
            }

            // Vertices are moved into the output's space, so the baked objects sit at its origin.
            var toOutput = output.worldToLocalMatrix;
            var materials = new List<Material>();
            var parts = new List<List<CombineInstance>>();
            foreach (var meshRenderer in source.GetComponentsInChildren<MeshRenderer>())
            {
                var meshFilter = meshRenderer.GetComponent<MeshFilter>();
                if (meshFilter == null || meshFilter.sharedMesh == null || (onlyEnabledRenderers && !meshRenderer.enabled))
                {
                    continue;
                }

                var index = materials.IndexOf(meshRenderer.sharedMaterial);
                if (index < 0)
                {
                    index = materials.Count;
                    materials.Add(meshRenderer.sharedMaterial);
                    parts.Add(new List<CombineInstance>());
                }
                parts[index].Add(new CombineInstance
                {
                    mesh = meshFilter.sharedMesh,
                    transform = toOutput * meshRenderer.transform.localToWorldMatrix
                });
                meshRenderer.enabled = false;
            }

            for (int i = 0; i < materials.Count; i++)
            {
                var mesh = new Mesh();
                mesh.CombineMeshes(parts[i].ToArray());
                Serve(new BatchIngredient(mesh, materials[i]), output);
                yield return null;
            }
        }

        private static void Serve(BatchIngredient batch, Transform output)
        {
            var baked = new GameObject("baked", typeof(MeshFilter), typeof(MeshRenderer));
            baked.transform.SetParent(output, false);
            baked.GetComponent<MeshFilter>().sharedMesh = batch.Mesh;
            baked.GetComponent<MeshRenderer>().sharedMaterial = batch.Material;
        }
    }
}
