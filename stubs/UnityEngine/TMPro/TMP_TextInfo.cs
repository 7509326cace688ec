// Stand-in for TextMesh Pro's TMP_TextInfo and its parts (characters, mesh data, links).
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
        public int materialReferenceIndex;
        public int vertexIndex;
        public bool isVisible;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID() { return linkId; }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
        public int materialCount;

        /// <summary>A copy of the mesh data whose vertex and colour arrays are separate from the live ones.</summary>
        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            TMP_MeshInfo[] copy = (TMP_MeshInfo[])meshInfo.Clone();
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i].vertices = (Vector3[])copy[i].vertices?.Clone();
                copy[i].colors32 = (Color32[])copy[i].colors32?.Clone();
            }
            return copy;
        }
    }
}
