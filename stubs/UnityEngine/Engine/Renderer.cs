// Stand-in for UnityEngine.Renderer and its kinds (mesh, skinned, sprite, line, particle): they hold the
// materials and settings the code sets, with Unity's per-renderer material instancing; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera = 0, Object = 1, ForceNoMotion = 2 }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private readonly HashSet<Material> instances = new HashSet<Material>();
        private MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }

        // no geometry is simulated: the bounds are a point at the renderer's position
        public Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])(value ?? new Material[0]).Clone();
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        // reading gives this renderer's own copies, as in Unity
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) m_Materials[i] = Instance(m_Materials[i]);
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                m_Materials[0] = Instance(m_Materials[0]);
                return m_Materials[0];
            }
            set => sharedMaterial = value;
        }

        private Material Instance(Material shared)
        {
            if (shared == null || instances.Contains(shared)) return shared;
            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            instances.Add(copy);
            return copy;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.properties.Clear();
            if (m_Block != null)
                foreach (var p in m_Block.properties) properties.properties[p.Key] = p.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            foreach (var p in properties.properties) m_Block.properties[p.Key] = p.Value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum LineAlignment { View = 0, Local = 1 }

    public enum LineTextureMode { Stretch = 0, Tile = 1 }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < this.positions.Length && i < positions.Length; i++) this.positions[i] = positions[i];
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
