using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;
using Xunit;

namespace Lorrevia.Tests
{
    // The static mesh merge (SceneUtils.CombineMeshes) moves every part into the root's local space.
    public class MeshMergeTests
    {
        /// <summary>
        /// One triangle in the XY plane with vertices (0,0,0), (1,0,0) and (0,1,0), all facing +Z,
        /// so each moved vertex can be checked by hand.
        /// </summary>
        static Mesh Triangle()
        {
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
            mesh.normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward };
            mesh.SetTriangles(new List<int> { 0, 1, 2 }, 0);
            return mesh;
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            // The 1e-4 tolerance absorbs float error from the 90 degree rotation and from
            // inverting the matrix.
            Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void MergedPartsLandInTheRootsSpace()
        {
            var parts = new List<CombineInstance>
            {
                new CombineInstance { mesh = Triangle(), transform = Matrix4x4.TRS(new Vector3(10, 0, 0), Quaternion.identity, Vector3.one) },
                new CombineInstance { mesh = Triangle(), transform = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 90, 0), Vector3.one * 2) },
            };
            // The root stands at (1,0,0), so every world position ends up shifted by -1 on X.
            Matrix4x4 worldToLocal = Matrix4x4.Inverse(Matrix4x4.TRS(new Vector3(1, 0, 0), Quaternion.identity, Vector3.one));

            Mesh merged = SceneUtils.CombineMeshes("merged", parts, ref worldToLocal, false);

            Vector3[] v = merged.vertices;
            Assert.Equal(6, merged.vertexCount);
            // First part: (0,0,0) moved by +10 on X gives (10,0,0), and the root offset then gives
            // (9,0,0).
            Near(new Vector3(9, 0, 0), v[0]);
            Near(new Vector3(9, 1, 0), v[2]);
            Near(new Vector3(-1, 0, 0), v[3]);
            // Second part: (1,0,0) scaled by 2 is (2,0,0), the Y turn makes it (0,0,-2), and the
            // root offset gives (-1,0,-2).
            Near(new Vector3(-1, 0, -2), v[4]);
            Near(new Vector3(-1, 2, 0), v[5]);
            // The second part's indices are shifted past the first part's three vertices.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, merged.triangles);
            Near(Vector3.forward, merged.normals[0]);
            // Forward turned 90 degrees about Y is right; it is normalized because the scale of 2
            // may stretch it.
            Near(Vector3.right, merged.normals[3].normalized);
            Assert.False(merged.isReadable);
        }
    }
}
