/*
 * Builds a flat nine-slice rectangle in the local XZ plane, centered on the origin. Corner cells
 * keep a fixed CoordsBorder size, while edges and center stretch with Size. Start adds a
 * MeshFilter and MeshRenderer, creates the mesh from the static buffers and fills it. UpdateMesh
 * writes 16 vertex positions and UVs and can be called again after Size changes.
 */
using UnityEngine;


internal class BorderedRectangleMesh : MonoBehaviour
{
    public Material Material;
    /// <summary>
    /// How much distance around the perimeter before it separates from the border
    /// </summary>
    public Vector2 CoordsBorder = new Vector2(0.1f, 0.1f);
    /// <summary>
    /// How much of the image around the border is used around the edge
    /// </summary>
    public Vector2 UVBorder = new Vector2(0.25f, 0.25f);

    private Mesh mesh;

    public Vector2 Size;
    public Vector2 Offset;

    void Start()
    {
        var meshFilter = this.gameObject.AddComponent<MeshFilter>();

        mesh = CreateMesh();
        this.UpdateMesh();
        meshFilter.mesh = mesh;

        var renderer = this.gameObject.AddComponent<MeshRenderer>();
        renderer.material = this.Material;
    }

    /// <summary>
    /// Vertices are assigned before triangles so the 18 triangles reference indices that already
    /// exist in the 16-vertex buffer.
    /// </summary>
    private Mesh CreateMesh()
    {
        return new Mesh()
        {
            vertices = vertices,
            triangles = indices
        };
    }

    /// <summary>
    /// Returns early until Start has created the mesh.
    /// </summary>
    public void UpdateMesh()
    {
        if (mesh == null)
            return;

        //vector inside 
        float x1 = -Size.x * 0.5f;
        // The Min/Max against 0 stop inner lines from crossing the center. Example: Size.x 0.1 and
        // CoordsBorder.x 0.1 give x1 -0.05, x2 min(0, 0.05) = 0, x3 max(0, -0.05) = 0 and x4 0.05,
        // so the borders meet in the middle.
        float x2 = Mathf.Min(0f, x1 + CoordsBorder.x);
        float x4 = Size.x * 0.5f;
        float x3 = Mathf.Max(0f, x4 - CoordsBorder.x);

        float y1 = -Size.y * 0.5f;
        float y2 = Mathf.Min(0f, y1 + CoordsBorder.y);
        float y4 = Size.y * 0.5f;
        float y3 = Mathf.Max(0f, y4 - CoordsBorder.y);

        //positions
        vertices[0] = new Vector3(x1, 0f, y4);
        // The +z edge (y4) maps to v = 0 and the -z edge (y1) to v = 1, so texture v grows toward
        // -z.
        uvs[0] = new Vector2(0, 0);
        vertices[1] = new Vector3(x2, 0f, y4);
        uvs[1] = new Vector2(UVBorder.x, 0);
        vertices[2] = new Vector3(x1, 0f, y3);
        uvs[2] = new Vector2(0, UVBorder.y);
        vertices[3] = new Vector3(x2, 0f, y3);
        uvs[3] = new Vector2(UVBorder.x, UVBorder.y);
        vertices[4] = new Vector3(x3, 0f, y4);
        uvs[4] = new Vector2(1f - UVBorder.x, 0);
        vertices[5] = new Vector3(x3, 0f, y3);
        uvs[5] = new Vector2(1f - UVBorder.x, UVBorder.y);

        vertices[6] = new Vector3(x4, 0f, y4);
        uvs[6] = new Vector2(1f, 0);
        vertices[7] = new Vector3(x4, 0f, y3);
        uvs[7] = new Vector2(1f, UVBorder.y);

        vertices[8] = new Vector3(x3, 0f, y2);
        uvs[8] = new Vector2(1f - UVBorder.x, 1f - UVBorder.y);
        vertices[9] = new Vector3(x4, 0f, y2);
        uvs[9] = new Vector2(1f, 1f - UVBorder.y);
        vertices[10] = new Vector3(x4, 0f, y1);
        uvs[10] = new Vector2(1f, 1f);
        vertices[11] = new Vector3(x3, 0f, y1);
        uvs[11] = new Vector2(1f - UVBorder.x, 1f);

        vertices[12] = new Vector3(x2, 0f, y2);
        uvs[12] = new Vector2(UVBorder.x, 1f - UVBorder.y);
        vertices[13] = new Vector3(x2, 0f, y1);
        uvs[13] = new Vector2(UVBorder.x, 1f);

        vertices[14] = new Vector3(x1, 0f, y1);
        uvs[14] = new Vector2(0, 1f);
        vertices[15] = new Vector3(x1, 0f, y2);
        uvs[15] = new Vector2(0, 1f - UVBorder.y);

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// These buffers are shared by every instance; UpdateMesh fills them and at once assigns them
    /// to its own mesh.
    /// </summary>
    static Vector2[] uvs = new Vector2[16];
    static Vector3[] vertices = new Vector3[16];

    /// <summary>
    /// Eighteen triangles, two per cell of the 3x3 grid of quads formed by the four x and four y
    /// lines.
    /// </summary>
    static int[] indices = new int[] {
        0, 1, 2,
        2, 1, 3,
        1, 5, 3,
        1, 4, 5,
        4, 6, 5,
        6, 7, 5,
        7, 8, 5,
        7, 9, 8,
        9, 11, 8,
        9, 10, 11,
        8, 13, 12,
        8, 11, 13,
        12, 14, 15,
        12, 13, 14,
        3, 15, 2,
		3, 12, 15,
		5, 12, 3,
		5, 8, 12
	};
}
