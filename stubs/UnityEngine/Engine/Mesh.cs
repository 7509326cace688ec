// Stand-in for UnityEngine.Mesh, MeshFilter, CombineInstance, StaticBatchingUtility, Graphics and Gizmos:
// meshes keep their vertex data for the project's own mesh merging; drawing calls draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Color32[] m_Colors = new Color32[0];
        private readonly List<int[]> subMeshes = new List<int[]> { new int[0] };

        public bool isReadable { get; private set; } = true;
        public Bounds bounds { get; private set; }
        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = (Vector4[])(value ?? new Vector4[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                subMeshes.Clear();
                subMeshes.Add((int[])(value ?? new int[0]).Clone());
            }
        }

        public void GetVertices(List<Vector3> list) { Fill(list, m_Vertices); }
        public void GetNormals(List<Vector3> list) { Fill(list, m_Normals); }
        public void GetTangents(List<Vector4> list) { Fill(list, m_Tangents); }
        public void GetColors(List<Color32> list) { Fill(list, m_Colors); }

        public void GetUVs(int channel, List<Vector2> list)
        {
            if (channel == 0) Fill(list, m_Uv); else list.Clear();
        }

        public void GetTriangles(List<int> list, int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            Fill(list, subMeshes[submesh]);
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channel 0 is kept; UVs set on other channels are dropped, and GetUVs gives
            // those channels back empty. Unity stores several UV channels.
            if (channel == 0) m_Uv = uvs.ToArray();
        }

        public void SetColors(List<Color32> inColors) { m_Colors = inColors.ToArray(); }

        public void SetTriangles(List<int> list, int submesh)
        {
            while (subMeshes.Count <= submesh) subMeshes.Add(new int[0]);
            subMeshes[submesh] = list.ToArray();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            var b = new Bounds();
            b.SetMinMax(lo, hi);
            bounds = b;
        }

        public void UploadMeshData(bool markNoLongerReadable)
        {
            // Only the flag changes, and the vertex data stays readable. Unity frees the CPU copy
            // of the mesh.
            if (markNoLongerReadable) isReadable = false;
        }

        private static void Fill<T>(List<T> list, T[] source)
        {
            list.Clear();
            list.AddRange(source);
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
