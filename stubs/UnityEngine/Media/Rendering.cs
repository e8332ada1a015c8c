// Stand-in for UnityEngine's rendering data (Renderer, MeshRenderer, SpriteRenderer, MeshFilter, Mesh, CombineInstance, Material, Shader, Sprite): data only, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>Any name is found: the stand-in keeps one Shader per name.</summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader))
                shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : (name == "_Color" ? Color.white : default);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        /// <summary>Blends the colors that both materials have; keywords and the rest stay.</summary>
        public void Lerp(Material start, Material end, float t)
        {
            foreach (var pair in start.colors)
                if (end.colors.TryGetValue(pair.Key, out var to))
                    colors[pair.Key] = Color.Lerp(pair.Value, to, t);
        }
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        /// <summary>As Unity: setting the vertices recalculates the bounds.</summary>
        public Vector3[] vertices
        {
            get => m_Vertices;
            set { m_Vertices = value ?? new Vector3[0]; RecalculateBounds(); }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Appends the meshes' vertices (moved by their matrices when useMatrices) and triangles into one.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>();
            var t = new List<int>();
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                int offset = v.Count;
                foreach (var p in c.mesh.vertices)
                    v.Add(useMatrices ? c.transform.MultiplyPoint3x4(p) : p);
                foreach (var i in c.mesh.triangles)
                    t.Add(i + offset);
            }
            vertices = v.ToArray();
            triangles = t.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        // The copy that reading .material made, owned by this renderer.
        [NonSerialized] Material instance;

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set
            {
                if (sharedMaterials.Length == 0) sharedMaterials = new Material[1];
                sharedMaterials[0] = value;
            }
        }

        /// <summary>As Unity: reading gives this renderer its own copy of its material, which then is its shared material too.</summary>
        public Material material
        {
            get
            {
                var shared = sharedMaterial;
                if (shared != null && shared != instance)
                {
                    instance = new Material(shared) { name = shared.name + " (Instance)" };
                    sharedMaterial = instance;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;

        /// <summary>As Unity: a sprite renderer comes with the default sprite material.</summary>
        public SpriteRenderer() { sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" }; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
