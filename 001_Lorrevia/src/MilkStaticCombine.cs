using Lorrevia.Utils;
using Lorrevia.Utils.Workers;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Batch scene system
/// </summary>
public class MilkStaticCombine : MonoBehaviour {
    public bool BatchOnStart;

    /// <summary>
    /// Batching at start only happens when the flag is set.
    /// </summary>
    private void Start() {
        if (BatchOnStart) {
            BatchLOD(gameObject);
        }
    }

    /// <summary>
    /// Call to batch if you already loaded in the unity scene. Combine to make a single object, used to make merge the LODs into a single LOD, to reduce drawcalls
    /// </summary>
    /// <param name="levelGO"></param>
    public static void BatchLOD(GameObject levelGO) {
        // Tracks finished LOD groups, so nested groups met again from a parent's search are
        // skipped.
        List<MilkLODAuto> processedLods = new List<MilkLODAuto>();
        var lodObjs = levelGO.GetComponentsInChildren<MilkLODAuto>();

        // Hmmm maybe not the best way to find when the lower lod is merged first....
        foreach (var lod in lodObjs) {
            BatchLOD(lod, processedLods);
        }
    }

    /// <summary>
    /// Children are batched before their parent, so the parent merges the already combined child
    /// meshes.
    /// </summary>
    public static void BatchLOD(MilkLODAuto mla, List<MilkLODAuto> processedLods) {
        // Each group is batched only once even when reached from several ancestors.
        if (processedLods.Contains(mla)) {
            return;
        }

        // Batch child lods first
        var lodObjs = mla.GetComponentsInChildren<MilkLODAuto>();
        foreach (var lod in lodObjs) {
            // Searching the children includes the object itself, which must be skipped to avoid
            // endless recursion.
            if (lod == mla) {
                continue;
            }
            if (processedLods.Contains(lod)) {
                continue;
            }
            BatchLOD(lod, processedLods);
        }

        // Create a Root transform
        var useLODchild = new GameObject("Root");
        // The merge target sits under the group with its transform reset, so combined meshes line
        // up with the parent.
        useLODchild.transform.parent = mla.transform;
        useLODchild.transform.Reset();


        // Smart combine all game objects in gameObject hierarchy (recursive) into one game object
        SceneUtils.SmartCombineByMaterial(mla.gameObject, useLODchild);

        // Marked done only after combining.
        processedLods.Add(mla);
    }
}
