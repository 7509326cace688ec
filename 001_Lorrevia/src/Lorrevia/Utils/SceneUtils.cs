/*
 * Static helpers for Unity scenes, most of them extension methods on GameObject and Transform. The
 * largest part prepares static geometry. MergeGroupsInHierarchy and GetStaticObjectsInHierarchy
 * split a hierarchy into objects to merge and objects to static-batch. CombineByMaterialAndLayer
 * groups meshes by material, layer and shadow mode and builds new meshes through CombineMeshes,
 * while the StaticBatchByMaterial methods hand the remaining objects to StaticBatchingUtility.
 * Other helpers find children by name, colon path or separator suffix, play 2D sounds through two
 * AudioSources kept in static fields, rebind skinned meshes onto an animator, and draw edit-mode
 * mesh previews.
 */
#pragma warning disable 0162 // disable warning about unreachable code

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Rendering;
using Lorrevia.Game.Tasks;
using Debug = UnityEngine.Debug;


namespace Lorrevia.Utils
{

public static class SceneUtils
{
	/// <summary>
	/// Resolved once, when the class is first used; DrawMeshProxies draws its previews on this
	/// layer.
	/// </summary>
	public static readonly int LayerDefault = LayerMask.NameToLayer("Default");

	/// <summary>
	/// Per-mesh vertex cap that MergeGroupsInHierarchy passes to CombineByMaterialAndLayer; meshes
	/// above it are left out of the merge.
	/// </summary>
	public const int MaxMergeVertexCount = 5000;

	/// <summary>
	/// One cached instance is handed to every coroutine that yields on it, so callers do not
	/// allocate a new one each frame.
	/// </summary>
	private static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame(); public static WaitForEndOfFrame WaitForEndOfFrame { get { return waitForEndOfFrame; } }

	/// <summary>
	/// Sends the named message to every root object of each loaded, valid scene, and
	/// BroadcastMessage carries it down through each root's hierarchy. DontRequireReceiver lets
	/// objects without a matching method ignore it.
	/// </summary>
	public static void BroadcastAll(string fun)
	{
		int count = UnityEngine.SceneManagement.SceneManager.sceneCount;
		for (int i = 0; i < count; i++)
		{
			var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
			if (!scene.isLoaded)
				continue;
			if (!scene.IsValid())
				continue;
			
			var roots = scene.GetRootGameObjects();
			foreach (var root in roots)
			{
				if (root == null)
					continue;
				root.BroadcastMessage(fun, SendMessageOptions.DontRequireReceiver);
			}
		}
		// A second pass reaches the scene that holds TaskManager.Instance even when the loop above
		// did not enumerate it. If that scene was already enumerated, its roots receive the
		// message twice.
		if (TaskManager.Instance != null)
		{
			var root = TaskManager.Instance.gameObject.scene.GetRootGameObjects();
			foreach (var r in root)
			{
				if (r == null)
					continue;
				r.BroadcastMessage(fun, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	/// <summary>
	/// Tolerates a null object and forwards to the Transform overload.
	/// </summary>
	public static T GetUpperComponentInParent<T>(this GameObject gameObject) where T : Component
	{
		if (gameObject == null) return null;
		return GetUpperComponentInParent<T>(gameObject.transform);
	}

	/// <summary>
	/// Recurses to the top of the parent chain first, so the result is the highest ancestor
	/// carrying T. For A(T) &gt; B &gt; C(T), calling on C returns A's component. The object's own
	/// component is used only when no ancestor has one, and null comes back when none do.
	/// </summary>
	public static T GetUpperComponentInParent<T>(this Transform transform) where T : Component
	{
		if (transform == null) return null;
		var last = transform.GetComponent<T>();
		var parent = GetUpperComponentInParent<T>(transform.parent);
		if (parent == null) parent = last;
		return parent;
	}

	/// <summary>
	/// Destroys only the first T found on the object. Destroy is deferred to the end of the frame,
	/// so the component still exists right after the call.
	/// </summary>
	public static void DestroyComponent<T>(this GameObject gameObject) where T : Component
	{
		if (gameObject == null) return;
		T comp = gameObject.GetComponent<T>();
		if (comp != null)
			UnityEngine.Object.Destroy(comp);
	}

	/// <summary>
	/// Same as DestroyComponent, but the component is removed at once.
	/// </summary>
	public static void DestroyImmediateComponent<T>(this GameObject gameObject) where T : Component
	{
		if (gameObject == null) return;
		T comp = gameObject.GetComponent<T>();
		if (comp != null)
			UnityEngine.Object.DestroyImmediate(comp);
	}

	/// <summary>
	/// With includeInactive false this defers to Unity's own search; otherwise it walks the
	/// hierarchy itself, which visits inactive objects too.
	/// </summary>
	public static T GetComponentInChildren<T>(this GameObject gameObject, bool includeInactive) where T : Component
	{
		if (includeInactive == false)
			return gameObject.GetComponentInChildren<T>();
		return GetComponentInChildrenRecursive<T>(gameObject.transform);
	}

	/// <summary>
	/// Depth-first and pre-order: the transform itself is checked before its children, children are
	/// checked in index order, and the first match in that order wins.
	/// </summary>
	private static T GetComponentInChildrenRecursive<T>(Transform transform) where T : Component
	{
		T comp = transform.GetComponent<T>();
		if (comp != null)
			return comp;
		int childCount = transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Transform child = transform.GetChild(i);
			comp = GetComponentInChildrenRecursive<T>(child);
			if (comp != null)
				return comp;
		}
		return null;
	}

	/// <summary>
	/// Scratch buffers shared by every call of GetChildsInHierarchy and MergeGroupsInHierarchy;
	/// their contents do not carry over between calls.
	/// </summary>
	private static List<Transform> tempTransformList = new List<Transform>();
	private static List<Transform> tempTransformList2 = new List<Transform>();
	private static List<GameObject> tempGameObjectList = new List<GameObject>();
	/// <summary>
	/// Resolves a colon-separated path one level at a time. "Body:Arm" first collects every direct
	/// child named Body, then every direct child of those named Arm, so several objects can match
	/// at each level. The result list is cleared and filled from the last level, and it stays empty
	/// once a level has no match.
	/// </summary>
	public static void GetChildsInHierarchy(GameObject gameObject, string path, List<GameObject> result)
	{
		string[] names = path.Split(':');

		tempTransformList.Clear();
		tempTransformList.Add(gameObject.transform);
		foreach (string name in names)
		{
			foreach (Transform t in tempTransformList)
			{
				int childs = t.childCount;
				for (int i = 0; i < childs; i++)
				{
					Transform child = t.GetChild(i);
					if (child.name == name)
						tempTransformList2.Add(child);
				}
			}

			// Swaps the two buffers so the new matches become the search frontier for the next
			// name, then empties the other buffer for reuse.
			List<Transform> l = tempTransformList;
			tempTransformList = tempTransformList2;
			tempTransformList2 = l;

			tempTransformList2.Clear();
			if (tempTransformList.Count == 0)
				break;
		}
		result.Clear();
		foreach (Transform t in tempTransformList)
		{
			result.Add(t.gameObject);
		}

	}

	/// <summary>
	/// Builds the colon path that GetChildsInHierarchy accepts, without the parent's own name: for
	/// P &gt; A &gt; B, calling with B and P gives "A:B". If parent is not an ancestor, the climb
	/// stops at the top-level object and the path starts with that object's name.
	/// </summary>
	public static string GetChildRelativeHierarchy(GameObject child, GameObject parent)
	{
		Transform p = child.transform.parent;
		if (p == null ||  p == parent.transform)
			return child.transform.name;
		return GetChildRelativeHierarchy(child.transform.parent.gameObject, parent) + ":" + child.name;
	}

	/// <summary>
	/// Walks the children from last to first, so DestroyImmediate, which removes a child and shifts
	/// later indices, never skips one.
	/// </summary>
	public static void DestroyChildren(this GameObject gameObject, bool immediate = false)
	{
		if (gameObject == null)
			return;
		int childCount = gameObject.transform.childCount;
		for (int i = childCount - 1; i >= 0; i--)
		{
			if (immediate)
				UnityEngine.Object.DestroyImmediate(gameObject.transform.GetChild(i).gameObject);
			else
				UnityEngine.Object.Destroy(gameObject.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Returns every object whose static state is on. That state comes from the nearest
	/// MilkStaticObject at or above the object, and it is off when none exists.
	/// </summary>
	public static List<GameObject> GetStaticObjectsInHierarchy(GameObject gameObject)
	{
		var list = new List<GameObject>();
		GetStaticObjectsInHierarchy(gameObject, list, false);
		return list;
	}

	/// <summary>
	/// Splits static objects into batchObjects and mergeObjects. Merging starts allowed and stays
	/// allowed unless a MilkStaticObject turns AllowMerge off for itself and its descendants.
	/// </summary>
	public static void GetStaticObjectsInHierarchy(GameObject gameObject, out List<GameObject> batchObjects, out List<GameObject> mergeObjects)
	{
		batchObjects = new List<GameObject>();
		mergeObjects = new List<GameObject>();
		GetStaticObjectsInHierarchy(gameObject, batchObjects, mergeObjects, false, true);
	}

	/// <summary>
	/// The state handed to the children is that of the nearest MilkStaticObject on the path. A
	/// component with isStatic false therefore removes its whole subtree, even under a static
	/// parent.
	/// </summary>
	private static void GetStaticObjectsInHierarchy(GameObject gameObject, List<GameObject> list, bool foundStatic)
	{
		bool currentState = foundStatic;
		MilkStaticObject stat = gameObject.GetComponent<MilkStaticObject>();
		if (stat != null)
			currentState = stat.isStatic;

		if (currentState)
			list.Add(gameObject);

		int childCount = gameObject.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			GetStaticObjectsInHierarchy(gameObject.transform.GetChild(i).gameObject, list, currentState);
		}
	}

	/// <summary>
	/// Children are processed before the object itself, so nested merge groups are done before the
	/// groups that contain them. Every merged mesh is parented under root, which is the outermost
	/// object when root is not given.
	/// </summary>
	public static void MergeGroupsInHierarchy(GameObject gameObject, GameObject root = null)
	{
		if (root == null)
			root = gameObject;
		int childCount = gameObject.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			MergeGroupsInHierarchy(gameObject.transform.GetChild(i).gameObject, root);
		}

		MilkMergeObject merge = gameObject.GetComponent<MilkMergeObject>();
		if (merge != null)
		{
			// With cached paths, the renderers and mesh filters at those paths are removed at
			// once, and nothing is combined in this branch.
			if (merge.CachedData != null && merge.CachedData.Length > 0)
			{
				foreach (string name in merge.CachedData)
				{
					GetChildsInHierarchy(gameObject, name, tempGameObjectList);
					foreach(GameObject go in tempGameObjectList)
					{
						if (go == null)
							continue;
						var rend = go.GetComponent<Renderer>();
						if (rend != null)
							UnityEngine.Object.DestroyImmediate(rend);
						var filter = go.GetComponent<MeshFilter>();
						if (filter != null)
							UnityEngine.Object.DestroyImmediate(filter);
					}
				}
			}
			else
			{
				List<GameObject> list, discard;
				// Only the merge list is used here; objects whose AllowMerge is off are left
				// alone.
				GetStaticObjectsInHierarchy(gameObject, out discard, out list);
				float? lod = null;
				if (merge.ApplyLOD)
				{
					lod = merge.LODValue;
				}
				// AllowExtraMerges is passed as the allowRead argument. When it is set, the
				// combined meshes keep their CPU copy and stay readable, which
				// CombineByMaterialAndLayer requires of any mesh it combines again later.
				CombineByMaterialAndLayer(list, root, MaxMergeVertexCount, null, lod, merge.AllowExtraMerges);
			}
			
			// Copies the group's AllowExtraMerges onto every MilkStaticObject below it, inactive
			// ones included. A later GetStaticObjectsInHierarchy pass then sorts these objects
			// into the merge or the batch list accordingly.
			MilkStaticObject[] stat = gameObject.GetComponentsInChildren<MilkStaticObject>(true);
			if (stat != null)
			{
				foreach (MilkStaticObject s in stat)
				{
					if (s != null)
						s.AllowMerge = merge.AllowExtraMerges;
				}
			}

			// Deferred destroy: the component stays on the object until the end of the frame.
			UnityEngine.Object.Destroy(merge);
		}
	}

	/// <summary>
	/// Like the single-list version, but AllowMerge is inherited the same way as isStatic. A static
	/// object goes to mergeObjects when the nearest MilkStaticObject allows merging, or when none
	/// exists since the top starts at true; otherwise it goes to batchObjects.
	/// </summary>
	private static void GetStaticObjectsInHierarchy(GameObject gameObject, List<GameObject> batchObjects, List<GameObject> mergeObjects, bool foundStatic, bool allowMerge)
	{
		bool currentState = foundStatic;
		bool allowState = allowMerge;
		MilkStaticObject stat = gameObject.GetComponent<MilkStaticObject>();
		if (stat != null)
		{
			currentState = stat.isStatic;
			allowState = stat.AllowMerge;
		}

		if (currentState)
		{
			if (allowState)
				mergeObjects.Add(gameObject);
			else
				batchObjects.Add(gameObject);
		}

		int childCount = gameObject.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			GetStaticObjectsInHierarchy(gameObject.transform.GetChild(i).gameObject, batchObjects, mergeObjects, currentState, allowState);
		}
	}

	/// <summary>
	/// Groups objects that have a MeshRenderer by their first shared material, skipping missing
	/// meshes, missing materials and meshes above maxVertexCount. Each group of two or more is then
	/// static-batched under root. The work is spread out with a pause of half a second plus
	/// GameMath.Random.NextFloat(0.5f) before the loop and after each group.
	/// </summary>
	public static IEnumerator StaticBatchByMaterialCoroutine(List<GameObject> list, GameObject root, int maxVertexCount)
	{
		var dict = new Dictionary<Material, List<GameObject>>();
		foreach (GameObject go in list)
		{
			var rend = go.GetComponent<MeshRenderer>();
			if (rend != null)
			{
				var filter = go.GetComponent<MeshFilter>();
				if (filter == null)
					continue;
				if (filter.sharedMesh == null)
					continue;
				if (filter.sharedMesh.vertexCount > maxVertexCount)
					continue;
				Material m = rend.sharedMaterial;
				if (m == null)
					continue;
				List<GameObject> glist;
				if (dict.TryGetValue(m, out glist) == false)
				{
					glist = new List<GameObject>();
					dict.Add(m, glist);
				}
				glist.Add(go);
			}
		}

		yield return new WaitForSeconds(0.5f + GameMath.Random.NextFloat(0.5f));

		int totalMeshes = 0;
		int totalBatches = 0;
		// Before each group is batched, entries equal to null are removed; objects destroyed
		// during the pauses compare equal to null, so they never reach StaticBatchingUtility.
		foreach (KeyValuePair<Material, List<GameObject>> pair in dict)
		{
			while (pair.Value.Remove(null)) ;
			if (pair.Value.Count > 1)
			{
				totalMeshes += pair.Value.Count;
				totalBatches++;
				StaticBatchingUtility.Combine(pair.Value.ToArray(), root);
				yield return new WaitForSeconds(0.5f + GameMath.Random.NextFloat(0.5f));
			}
		}
		Debug.Log("Combined " + totalMeshes + " meshes into " + totalBatches + " static batches");
	}

	/// <summary>
	/// Same grouping as the coroutine, done in one call with no pauses. A group holding a single
	/// object is left as it is.
	/// </summary>
	public static void StaticBatchByMaterial(List<GameObject> list, GameObject root, int maxVertexCount)
	{
		float prev = Time.realtimeSinceStartup;

		var dict = new Dictionary<Material, List<GameObject>>();
		foreach (GameObject go in list)
		{
			var rend = go.GetComponent<MeshRenderer>();
			if (rend != null)
			{
				var filter = go.GetComponent<MeshFilter>();
				if (filter == null)
					continue;
				if (filter.sharedMesh == null)
					continue;
				if (filter.sharedMesh.vertexCount > maxVertexCount)
					continue;
				Material m = rend.sharedMaterial;
				if (m == null)
					continue;
				List<GameObject> glist;
				if (dict.TryGetValue(m, out glist) == false)
				{
					glist = new List<GameObject>();
					dict.Add(m, glist);
				}
				glist.Add(go);
			}
		}
		int totalMeshes = 0;
		int totalBatches = 0;
		foreach (KeyValuePair<Material, List<GameObject>> pair in dict)
		{
			if (pair.Value.Count > 1)
			{
				totalMeshes += pair.Value.Count;
				totalBatches++;
				StaticBatchingUtility.Combine(pair.Value.ToArray(), root);
			}
		}
		// The result is logged only when the work took longer than 0.05 seconds, and as a warning
		// above 0.1 seconds.
		if (totalMeshes != 0 || totalBatches != 0)
		{
			float delta = Time.realtimeSinceStartup - prev;
			string m = "Combined " + totalMeshes + " meshes into " + totalBatches + " static batches (" + delta + "s)";
			if (delta > 0.1f)
				Debug.LogWarning(m, root);
			else if (delta > 0.05f)
				Debug.Log(m, root);

		}

	}

	/// <summary>
	/// First merges MilkMergeObject groups, then combines the merge list with a 500-vertex cap.
	/// Meshes over that cap are appended to the batch list, which is then static-batched with a
	/// 10000-vertex cap. An 800-vertex mesh in the merge list, for example, ends up static-batched
	/// instead of merged.
	/// </summary>
	public static void SmartCombineByMaterial(GameObject gameObject, GameObject root, float? lodValue = null, bool allowRead = false)
	{
		MergeGroupsInHierarchy(gameObject);
		List<GameObject> list, discard;
		GetStaticObjectsInHierarchy(gameObject, out discard, out list);
		CombineByMaterialAndLayer(list, root, 500, discard, lodValue, allowRead);
		StaticBatchByMaterial(discard, root, 10000);
	}

	/// <summary>
	/// Coroutine form of SmartCombineByMaterial: group merging and mesh combining still run in the
	/// first step, and only the static batching is spread over frames.
	/// </summary>
	public static IEnumerator SmartCombineByMaterialCoroutine(GameObject gameObject, GameObject root, float? lodValue = null, bool allowRead = false)
	{
		MergeGroupsInHierarchy(gameObject);
		List<GameObject> batchObjects, mergeObjects;
		GetStaticObjectsInHierarchy(gameObject, out batchObjects, out mergeObjects);
		CombineByMaterialAndLayer(mergeObjects, root, 500, batchObjects, lodValue, allowRead);
		yield return StaticBatchByMaterialCoroutine(batchObjects, root, 10000);
	}

	/// <summary>
	/// Each submesh of each renderer becomes one CombineInstance, keyed by its material, the
	/// object's layer and the renderer's shadow mode. A renderer with two materials adds submesh 0
	/// under the first key and submesh 1 under the second. Each key then yields one or more new
	/// static GameObjects under root, each holding a combined mesh in root's local space.
	/// </summary>
	public static void CombineByMaterialAndLayer(List<GameObject> list, GameObject root, int maxVertexCount, List<GameObject> discarded = null, float? lodValue = null, bool allowRead = false, bool destroyRenderers = true, bool showLog = true)
	{
		float prev = Time.realtimeSinceStartup;
		int totalBatchese = 0;
		int totalMeshes = 0;

		Matrix4x4 worldToLocal = root.transform.worldToLocalMatrix;
		bool worldToLocalIsIdentity = worldToLocal.isIdentity;

		Dictionary<MaterialLayer, List<CombineInstance>> combines = new Dictionary<MaterialLayer, List<CombineInstance>>();

		foreach (GameObject go in list)
		{
			var rend = go.GetComponent<Renderer>();
			if (rend != null)
			{
				// When renderers are destroyed, one that is already disabled is skipped. Because
				// Destroy is deferred, this check is what keeps a second pass in the same frame
				// from combining objects that were already merged.
				if (destroyRenderers && !rend.enabled)
					continue;
				var materials = rend.sharedMaterials;
				if (materials == null)
					continue;
				var filter = go.GetComponent<MeshFilter>();
				if (filter == null)
					continue;
				if (filter.sharedMesh == null)
				{
					Debug.LogWarning("Mesh " + rend.gameObject.name + " is null", go);
					continue;
				}
				// CombineMeshes reads vertex data from the CPU side, so unreadable meshes are
				// logged and skipped.
				if (!filter.sharedMesh.isReadable)
				{
					Debug.LogWarning("Mesh " + rend.gameObject.name + " is not readable", go);
					continue;
				}
				// Oversized meshes are skipped before any submesh is added, and they go to the
				// optional discarded list so they can be handled another way, such as static
				// batching.
				if (filter.sharedMesh.vertexCount > maxVertexCount)
				{
					if (discarded != null)
						discarded.Add(go);
					continue;
				}

				for (int i = 0; i < materials.Length; i++)
				{
					Material m = materials[i];
					if (m == null)
					{
						var textBuilder = new System.Text.StringBuilder("Trying to merge null material on ");
						if (go.transform.parent != null)
							textBuilder.Append(go.transform.parent.name + "/");
						textBuilder.Append(go.name);

						Debug.LogWarning(textBuilder.ToString());
						continue;
					}
					MaterialLayer key = new MaterialLayer(m, go.layer, rend.shadowCastingMode);
					List<CombineInstance> clist;
					if (combines.TryGetValue(key, out clist) == false)
					{
						clist = new List<CombineInstance>();
						combines.Add(key, clist);
					}
					CombineInstance ci = new CombineInstance();
					ci.mesh = filter.sharedMesh;
					ci.transform = go.transform.localToWorldMatrix;
					ci.subMeshIndex = i;
					clist.Add(ci);

					// The renderer is disabled first because Destroy only takes effect at the end
					// of the frame. With destroyRenderers false it is only disabled, so the
					// original objects remain but stop drawing.
					if (destroyRenderers)
					{
						rend.enabled = false;
						UnityEngine.Object.Destroy(rend);
						UnityEngine.Object.Destroy(filter);
					}
					else
						rend.enabled = false;
				}
			}
		}

		// Upper bound on the summed vertex count of one combined mesh.
		int vertLimit = 10922;

		// combine 
		foreach (KeyValuePair<MaterialLayer, List<CombineInstance>> pair in combines)
		{
			if (pair.Value.Count > 0)
			{
				List<CombineInstance> combinedInstances = new List<CombineInstance>();
				int combinedVertCount = 0;
				for (int i = 0; i < pair.Value.Count; i++)
				{
					CombineInstance ci = pair.Value[i];
					// Flushes the pending instances into a mesh before the next one would bring
					// the total to the limit or beyond. With meshes of 6000 and 5000 vertices,
					// 11000 >= 10922, so the first becomes a mesh on its own and the second starts
					// a new chunk. A single mesh above the limit still forms its own chunk,
					// because the check runs before it is added.
					if (ci.mesh.vertexCount + combinedVertCount >= vertLimit)
					{
						GameObject mergedGO = new GameObject(pair.Key.Material.name);
						mergedGO.transform.parent = root.transform;
						mergedGO.transform.localPosition = Vector3.zero;
						mergedGO.transform.localRotation = Quaternion.identity;
						mergedGO.transform.localScale = Vector3.one;
						mergedGO.layer = pair.Key.Layer;
						mergedGO.isStatic = true;
						MeshFilter filter = mergedGO.AddComponent<MeshFilter>();
						Mesh mesh = CombineMeshes(pair.Key.Material.name, combinedInstances, ref worldToLocal, allowRead, worldToLocalIsIdentity);
						filter.mesh = mesh;
						MeshRenderer rend = mergedGO.AddComponent<MeshRenderer>();
						rend.material = pair.Key.Material;
						rend.shadowCastingMode = pair.Key.CastShadows;
						// A one-level LODGroup culls the merged object once its screen-relative
						// height falls below lodValue.
						if (lodValue != null)
						{
							LODGroup lodGroup = mergedGO.AddComponent<LODGroup>();
							LOD[] lods = new LOD[1];
							lods[0] = new LOD(lodValue.Value, new Renderer[1] { rend });
							lodGroup.SetLODs(lods);
						}
						combinedInstances.Clear();
						combinedVertCount = 0;
					}
					combinedInstances.Add(ci);
					combinedVertCount += ci.mesh.vertexCount;
				}
				// The remaining chunk gets its own object, and only these final chunks are counted
				// in the logged totals.
				if (combinedVertCount > 0)
				{
					GameObject go = new GameObject(pair.Key.Material.name);
					go.transform.parent = root.transform;
					go.transform.localPosition = Vector3.zero;
					go.transform.localRotation = Quaternion.identity;
					go.transform.localScale = Vector3.one;
					go.isStatic = true;
					go.layer = pair.Key.Layer;
					MeshFilter filter = go.AddComponent<MeshFilter>();
					Mesh mesh = CombineMeshes(pair.Key.Material.name, combinedInstances, ref worldToLocal, allowRead, worldToLocalIsIdentity);
					filter.mesh = mesh;
					MeshRenderer rend = go.AddComponent<MeshRenderer>();
					rend.material = pair.Key.Material;
					rend.shadowCastingMode = pair.Key.CastShadows;
					if (lodValue != null)
					{
						LODGroup lodGroup = go.AddComponent<LODGroup>();
						LOD[] lods = new LOD[1];
						lods[0] = new LOD(lodValue.Value, new Renderer[1] { rend });
						lodGroup.SetLODs(lods);
					}

					totalBatchese++;
					totalMeshes += combinedInstances.Count;
				}
			}
		}
		if (showLog)
		{
			float delta = Time.realtimeSinceStartup - prev;
			string m = "Combined " + totalMeshes + " meshes into " + totalBatchese + " batches (" + delta + "s)";
			if (delta > 0.1f)
				Debug.LogWarning(m, root);
			else if (delta > 0.05f)
				Debug.Log(m, root);
		}
	}

	/// <summary>
	/// Dictionary key for CombineByMaterialAndLayer. As a struct with default equality, two keys
	/// match only when material, layer and shadow mode all match.
	/// </summary>
	private struct MaterialLayer
	{
		private Material material;
		public Material Material { get { return material; } }
		private int layer;
		public int Layer { get { return layer; } }

		private ShadowCastingMode castShadows;
		public UnityEngine.Rendering.ShadowCastingMode CastShadows { get { return castShadows; } }

		public MaterialLayer(Material m, int layer, ShadowCastingMode castShadows)
		{
			material = m;
			this.layer = layer;
			this.castShadows = castShadows;
		}
	}

	/// <summary>
	/// Concatenates the given submeshes into one mesh with a single submesh. Each vertex is moved
	/// by its instance transform and then by worldToLocal, a step skipped when matrixIsIdentity is
	/// set. Normals and tangents use the inverse transpose of the same combined matrix. Missing UVs
	/// are padded with zero and missing colors with white, so those arrays match the vertex count.
	/// </summary>
	public static Mesh CombineMeshes(string name, List<CombineInstance> list, ref Matrix4x4 worldToLocal, bool allowRead, bool matrixIsIdentity = false)
	{
		int vertexCount = 0;
		int tangentCount = 0;
		var tempTangent = new List<Vector4>();
		int maxMeshVertexCount = 0;
		// The first pass sizes the output arrays and finds the largest mesh, so the scratch lists
		// are allocated only once.
		foreach (CombineInstance ci in list)
		{
			int count = ci.mesh.vertexCount;
			maxMeshVertexCount = Math.Max(maxMeshVertexCount, count);
			vertexCount += count;
			ci.mesh.GetTangents(tempTangent);
			tangentCount += tempTangent.Count;
		}

		bool hasNoTangents = false;
		// Tangents are dropped when only some meshes have them, for example 100 vertices against
		// 40 tangents. When no mesh has any, tangentCount is already 0 and the tangent array stays
		// empty.
		if (vertexCount != tangentCount && tangentCount != 0)
		{
			hasNoTangents = true;
			Debug.LogWarning("Tangent count differs. " + name + " " + vertexCount + " " + tangentCount);
			tangentCount = 0;
		}

		Vector3[] vertices = new Vector3[vertexCount];
		Vector3[] normals = new Vector3[vertexCount];
		Vector4[] tangents = new Vector4[tangentCount];

		var indices = new List<int>(vertexCount);
		var orderedUvs = new List<Vector2>(vertexCount);
		var orderedColors = new List<Color32>(vertexCount);
		int vertexIndex = 0;
		int normalIndex = 0;
		int tangentIndex = 0;
		int meshIndex = 0;
		var tempVertices = new List<Vector3>(maxMeshVertexCount);
		var tempNormals = new List<Vector3>(maxMeshVertexCount);
		var tempUV = new List<Vector2>(maxMeshVertexCount);
		var tempColor = new List<Color32>(maxMeshVertexCount);
		var tempTriangles = new List<int>(maxMeshVertexCount);

		foreach (CombineInstance ci in list)
		{
			// Triangle indices are offset by vertexIndex, which still holds the number of vertices
			// written for earlier instances: if the first mesh had 4 vertices, the second mesh's
			// index 0 becomes 4.
			ci.mesh.GetTriangles(tempTriangles, ci.subMeshIndex);
			foreach (int i in tempTriangles)
				indices.Add(i + vertexIndex);

			Matrix4x4 m = ci.transform;
			bool mIsIdentity = m.isIdentity;
			ci.mesh.GetVertices(tempVertices);
			int count = tempVertices.Count;
			for (int i = 0; i < count; i++)
			{
				Vector3 v = tempVertices[i];
				Vector4 p;
				if (mIsIdentity)
					p = new Vector4(v.x, v.y, v.z, 1);
				else
					p = m * new Vector4(v.x, v.y, v.z, 1);
				if (!matrixIsIdentity)
					p = worldToLocal * p;
				vertices[vertexIndex++] = new Vector3(p.x, p.y, p.z);
			}

			// With an identity instance matrix only worldToLocal applies, so the inverse transpose
			// is taken of it alone.
			Matrix4x4 invT;
			if (mIsIdentity)
			{
				invT = Matrix4x4.Inverse(worldToLocal.transpose);
			}
			else
			{
				invT = Matrix4x4.Inverse((worldToLocal * m).transpose);
			}
			ci.mesh.GetNormals(tempNormals);
			count = tempNormals.Count;
			ci.mesh.GetTangents(tempTangent);
			int tangentCountLocal = tempTangent.Count;
			// When the combined matrix leaves directions unchanged, normals and tangents are
			// copied in bulk instead of being multiplied one by one.
			if (invT.isIdentity)
			{
				tempNormals.CopyTo(0, normals, normalIndex, count);
				normalIndex += count;
				if (!hasNoTangents)
				{
					tempTangent.CopyTo(0, tangents, tangentIndex, tangentCountLocal);
					tangentIndex += tangentCountLocal;
				}

			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					Vector3 n = tempNormals[i];
					// w is 0, so the translation part of the matrix does not move the direction.
					Vector4 p = (invT * new Vector4(n.x, n.y, n.z, 0));
					normals[normalIndex++] = new Vector3(p.x, p.y, p.z);
				}
				if (!hasNoTangents)
				{
					for (int i = 0; i < tangentCountLocal; i++)
					{
						Vector4 n = tempTangent[i];
						Vector4 p = (invT * new Vector4(n.x, n.y, n.z, 0));
						// The tangent's w, its handedness sign, is kept from the source.
						tangents[tangentIndex++] = new Vector4(p.x, p.y, p.z, n.w);
					}
				}
			}

			//UV layer 0 and colors
			ci.mesh.GetUVs(0, tempUV);
			// Padding runs up to tempVertices.Count, so a mesh without UVs still adds one entry
			// per vertex.
			orderedUvs.AddRange(tempUV);
			for (int i = tempUV.Count; i < tempVertices.Count; i++)
				orderedUvs.Add(Vector2.zero);
			ci.mesh.GetColors(tempColor);
			orderedColors.AddRange(tempColor);
			for (int i = tempColor.Count; i < tempVertices.Count; i++)
				orderedColors.Add(new Color32(255, 255, 255, 255));
			//Increment mesh number
			meshIndex++;
		}

		Mesh mesh = new Mesh();
		mesh.name = name;
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.tangents = tangents;
		mesh.SetUVs(0, orderedUvs);
		mesh.SetColors(orderedColors);
		// All triangles go into submesh 0, so the result draws with one material.
		mesh.SetTriangles(indices, 0);
		mesh.RecalculateBounds();
		// With allowRead false the CPU copy is released and the mesh becomes unreadable, which
		// makes CombineByMaterialAndLayer skip it in any later pass.
		mesh.UploadMeshData(!allowRead);

		return mesh;
	}

	/// <summary>
	/// Any of these three characters splits a name for the suffix helpers.
	/// </summary>
	static readonly char[] separators = new char[] { '?', '|', ':' };

	/// <summary>
	/// Returns what follows the first separator, so "a:b|c" gives "b|c". A name without a separator
	/// is returned whole.
	/// </summary>
	public static string GetFullSuffix(string name)
	{
		int firstIndex = name.IndexOfAny(separators);
		if (firstIndex < 0)
			return name;
		return name.Substring(firstIndex + 1, name.Length - 1 - firstIndex);
	}

	/// <summary>
	/// Returns what follows the last separator, so "a:b|c" gives "c" and "a:" gives an empty
	/// string.
	/// </summary>
	public static string GetLastSuffix(string name)
	{
		int lastIndex = name.LastIndexOfAny(separators);
		if (lastIndex < 0)
			return name;
		return name.Substring(lastIndex + 1, name.Length - 1 - lastIndex);
	}

	/// <summary>
	/// Returns the part between the first and second separators, so "a:b|c" gives "b". When there
	/// is no second separator the whole input comes back, so "a:b" gives "a:b", not "b".
	/// </summary>
	public static string GetFirstSuffix(string name)
	{
		string suffix = GetFullSuffix(name);
		int firstIndex = suffix.IndexOfAny(separators);
		if (firstIndex < 0)
			return name;
		return suffix.Substring(0, firstIndex);
	}

	/// <summary>
	/// GetComponentsInChildren includes the parent, so the parent can match itself. The contains
	/// flag switches from exact to substring matching.
	/// </summary>
	public static List<GameObject> GetChilds(GameObject parent, string name, bool contains = false, bool includeInactive = false)
	{
		List<GameObject> list = new List<GameObject>();
		Transform[] transforms = parent.GetComponentsInChildren<Transform>(includeInactive);
		if (transforms.Length > 0)
		{
			foreach (Transform t in transforms)
			{
				if (contains)
				{
					if (t.name.Contains(name))
						list.Add(t.gameObject);
				}
				else
				{
					if (name == t.name)
						list.Add(t.gameObject);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the first match in Unity's depth-first order, or null.
	/// </summary>
	public static GameObject GetChild(this GameObject parent, string name, bool contains = false, bool includeInactive = false)
	{
		Transform[] transforms = parent.GetComponentsInChildren<Transform>(includeInactive);
		if (transforms.Length > 0)
		{
			foreach (Transform t in transforms)
			{
				if (contains)
				{
					if (t.name.Contains(name))
						return t.gameObject;
				}
				else
				{
					if (name == t.name)
						return t.gameObject;
				}
			}
		}

		return null;
	}

	public static GameObject GetChildWithSuffix(this GameObject parent, string suffix)
	{
		return GetChildWithSuffix(parent, suffix, false);
	}

	public static T GetComponentInChildWithSuffix<T>(this GameObject parent, string suffix, bool includeInactive = false) where T : Component
	{
		var go = GetChildWithSuffix(parent, suffix, includeInactive);
		if (go == null)
			return null;
		return go.GetComponent<T>();
	}

	public static List<T> GetComponentsInChildrenWithSuffix<T>(this GameObject parent, string suffix, bool includeInactive = false) where T : Component
	{
		var list = new List<T>();
		var gos = GetChildsWithSuffix(parent, suffix, includeInactive);
		foreach (GameObject go in gos)
		{
			T comp = go.GetComponent<T>();
			if (comp != null)
				list.Add(comp);
		}
		return list;
	}

	public static T GetComponentInChildrenWithSuffix<T>(this GameObject parent, string suffix, bool includeInactive = false) where T : Component
	{
		var go = GetChildWithSuffix(parent, suffix, includeInactive);
		if (go == null)
			return null;
		return go.GetComponentInChildren<T>();
	}

	public static T GetComponentInChildrenWithSuffix<T>(this GameObject parent, string suffix, out GameObject gameObject, bool includeInactive = false) where T : Component
	{
		var go = GetChildWithSuffix(parent, suffix, includeInactive);
		gameObject = go;
		if (go == null)
			return null;
		return go.GetComponentInChildren<T>();
	}

	/// <summary>
	/// Compares each object's last suffix, so "Door|Handle" matches the suffix "Handle". A name
	/// with no separator matches only when it equals the suffix.
	/// </summary>
	public static GameObject GetChildWithSuffix(this GameObject parent, string suffix, bool includeInactive)
	{
		Transform[] transforms = parent.GetComponentsInChildren<Transform>(includeInactive);
		if (transforms.Length > 0)
		{
			foreach (Transform t in transforms)
			{
				string n = GetLastSuffix(t.gameObject.name);
				if (n == suffix)
				{
					return t.gameObject;
				}
			}
		}

		return null;
	}

	public static List<GameObject> GetChildsWithSuffix(this GameObject parent, string suffix, bool includeInactive = false)
	{
		var list = new List<GameObject>();
		Transform[] transforms = parent.GetComponentsInChildren<Transform>(includeInactive);
		if (transforms.Length > 0)
		{
			foreach (Transform t in transforms)
			{
				string n = GetLastSuffix(t.gameObject.name);
				if (n == suffix)
				{
					list.Add(t.gameObject);
				}
			}
		}

		return list;
	}

	/// <summary>
	/// Checks if go layer is in mask
	/// </summary>
	public static bool IsInLayerMask(GameObject go, LayerMask mask)
	{
		// Tests the bit for the object's layer: layer 8 is bit 1 << 8 = 256.
		return ((mask.value & (1 << go.layer)) != 0 );
	}

	/// <summary>
	/// Sets the layer of all childs
	/// </summary>
	public static void SetLayerRecursive(GameObject root, int layer)
	{
		// Without includeInactive, inactive children keep their old layer.
		Transform[] transforms = root.GetComponentsInChildren<Transform>();
		foreach (Transform t in transforms)
		{
			t.gameObject.layer = layer;
		}
	}

	public static void SetLayerRecursive(this Transform root, int layer)
	{
		SetLayerRecursive(root.gameObject, layer);
	}

	/// <summary>
	/// Shared listener and the two 2D sources that initializeSound creates on it; every PlaySound
	/// call reuses them.
	/// </summary>
	static AudioListener mListener;
	static AudioSource mAudioSourceImportant;
	static AudioSource mAudioSourceNotImportant;

	public static AudioSource PlaySound(AudioClip clip, bool important = false)
	{
		return PlaySound(clip, 1f, 1f, important);
	}

	public static AudioSource PlaySound(AudioClip clip, float volume, bool important = false)
	{
		return PlaySound(clip, volume, 1f, important);
	}

	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch, bool important = false)
	{
		return PlaySound(clip, volume, pitch, 0f, important);
	}

	/// <summary>
	/// Makes the source plain 2D: spatialBlend 0, no doppler, and effects and reverb zones
	/// bypassed. It is routed to the first "Menu" group in the jukebox mixer when one exists.
	/// </summary>
	static void setupAudioSource(AudioSource source)
	{
		source.bypassEffects = true;
		source.bypassListenerEffects = true;
		source.bypassReverbZones = true;
		source.spatialBlend = 0f;
		source.dopplerLevel = 0f;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.minDistance = 50f;
		source.maxDistance = 100f;
		if (JukeboxScript.Instance != null)
		{
			var mix = JukeboxScript.Instance.MixerGroup.audioMixer.FindMatchingGroups("Menu");
			if (mix != null && mix.Length > 0)
				source.outputAudioMixerGroup = mix[0];
		}
	}

	/// <summary>
	/// AsOneShot clips use the important source, and all others use the shared non-important
	/// source, whose pan is set only in that case.
	/// </summary>
	public static void PlaySound(ClipGroup clip, float pan = 0f)
	{
		if (clip == null)
			return;
		initializeSound();
		if (mListener != null && mListener.enabled && SceneUtils.GetActive(mListener.gameObject))
		{
			if (!clip.AsOneShot)
				mAudioSourceNotImportant.panStereo = pan;
			clip.Play(clip.AsOneShot ? mAudioSourceImportant : mAudioSourceNotImportant, 1f, 1f);
		}
	}

	/// <summary>
	/// Runs again whenever the cached listener is missing, disabled or inactive. It takes the
	/// AudioListener that FindObjectOfType returns, or else adds one to the main camera or to any
	/// camera, then adds two fresh AudioSources to that object. Priority 50 ranks above 200, since
	/// Unity keeps lower values playing when voices run short.
	/// </summary>
	private static void initializeSound()
	{
		if (mListener == null || !GetActive(mListener))
		{
			mListener = UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
			if (mListener == null)
			{
				Camera cam = Camera.main;
				if (cam == null)
					cam = UnityEngine.Object.FindObjectOfType(typeof(Camera)) as Camera;
				if (cam != null)
					mListener = cam.gameObject.AddComponent<AudioListener>();
			}

			if (mListener != null)
			{
				mAudioSourceImportant = mListener.gameObject.AddComponent<AudioSource>();
				mAudioSourceNotImportant = mListener.gameObject.AddComponent<AudioSource>();
				setupAudioSource(mAudioSourceImportant);
				setupAudioSource(mAudioSourceNotImportant);

				mAudioSourceImportant.priority = 50;
				mAudioSourceNotImportant.priority = 200;
			}
		}
	}

	/// <summary>
	/// Volumes up to 0.01 are treated as silent and return null. Important clips use PlayOneShot
	/// and can overlap, while other clips replace the clip on the shared source, so a new one cuts
	/// off the previous.
	/// </summary>
	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch, float pan, bool important = false)
	{
		if (clip != null && volume > 0.01f)
		{
			initializeSound();
			if (mListener != null && mListener.enabled && GetActive(mListener.gameObject))
			{
				if (important && mAudioSourceImportant != null)
				{
					mAudioSourceImportant.PlayOneShot(clip, volume);
					return mAudioSourceImportant;
				}
				if (mAudioSourceNotImportant != null)
				{
					mAudioSourceNotImportant.clip = clip;
					mAudioSourceNotImportant.volume = volume;
					mAudioSourceNotImportant.pitch = pitch;
					mAudioSourceNotImportant.Play();
					mAudioSourceNotImportant.panStereo = pan;
					return mAudioSourceNotImportant;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Moves each skinned renderer under the animator and rebinds its bones to the animator's
	/// transforms by case-insensitive name. A bone without a match stays null, but the root bone
	/// must exist in the animator's hierarchy or the dictionary indexer throws. The children of
	/// each moved renderer are destroyed at once.
	/// </summary>
	public static bool AppendSkinnedMesh(this Animator animator, GameObject skinnedMeshGO)
	{
		if (animator == null)
			return false;

		SkinnedMeshRenderer[] skinned = skinnedMeshGO.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		if (skinned == null || skinned.Length <= 0)
			return false;

		var childs = new Dictionary<string, Transform>();
		Transform[] trans = animator.GetComponentsInChildren<Transform>(true);
		// When names repeat, the later transform in depth-first order wins.
		foreach (Transform t in trans)
			childs[t.name.ToLower()] = t;

		foreach (SkinnedMeshRenderer r in skinned)
		{
			// remap bones
			string rootName = r.rootBone.name.ToLower();
			Transform[] newBones = new Transform[r.bones.Length];
			for (int j = 0; j < r.bones.Length; j++)
			{
				GameObject go = r.bones[j].gameObject;
				if (!childs.TryGetValue(go.name.ToLower(), out newBones[j]))
				{
					continue;
				}
			}
			r.bones = newBones;
			r.rootBone = childs[rootName];

			// reparent
			r.transform.parent = animator.transform;
			r.transform.localPosition = Vector3.zero;
			r.transform.localRotation = Quaternion.identity;

			// remove other bones
			for (int j = r.transform.childCount - 1; j >= 0; j--)
			{
				GameObject go = r.transform.GetChild(j).gameObject;
				go.SetActive(false);
				UnityEngine.Object.DestroyImmediate(go);
			}
		}
		return true;
	}

	/// <summary>
	/// Determines whether the specified game object is active in the hierarchy.
	/// </summary>
	/// <param name="go">The game object.</param>

	[DebuggerHidden, DebuggerStepThrough]
	static public bool GetActive(GameObject go)
	{
		// Unity's bool conversion gives false both for null and for destroyed objects.
		return go ? go.activeInHierarchy : false;
	}

	/// <summary>
	/// Determines whether the specified behaviour is enabled and active in the hierarchy.
	/// </summary>
	/// <param name="mb">The behaviour.</param>

	[DebuggerHidden, DebuggerStepThrough]
	static public bool GetActive(Behaviour mb)
	{
		return mb && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Joins names from the top-level object down with backslashes, as in Root\Arm\Hand, and
	/// returns an empty string for null.
	/// </summary>
	public static string GetHierarchy(this GameObject obj)
	{
		if (obj == null)
			return string.Empty;
		string path = obj.name;

		while (obj.transform.parent != null)
		{
			obj = obj.transform.parent.gameObject;
			path = obj.name + "\\" + path;
		}
		return path;
	}

	/// <summary>
	/// Returns the existing first T or adds a new one, so this call never adds a second T.
	/// </summary>
	static public T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	static public void ResetTransform(GameObject go)
	{
		Reset(go.transform);
	}

	static public void Reset(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	/// <summary>
	/// The point counts as inside when it is in front of the camera (viewport z &gt; 0) and
	/// GameMath.Between places both x and y between 0 and 1. The near and far planes are not
	/// tested.
	/// </summary>
	static public bool IsPointInFrustum(Vector3 position, Camera cam)
	{
		Vector3 viewport = cam.WorldToViewportPoint(position);
		if (viewport.z > 0 && GameMath.Between(0, 1, viewport.x) && GameMath.Between(0, 1, viewport.y))
			return true;
		return false;
	}

	/// <summary>
	/// Cache for DrawMeshProxies. Items holds each renderer's mesh, first material and matrix
	/// relative to the prefab root, and Prefab records which prefab the items were built from.
	/// </summary>
	public class MeshProxy
	{
		public GameObject Prefab;
		public object Tag;
		public List<ProxyItem> Items;

		public struct ProxyItem
		{
			public Mesh mesh;
			public Matrix4x4 transform;
			public Material material;
		}
	}

	/// <summary>
	/// Works in edit mode only. It rebuilds the cache when the prefab differs from the cached one,
	/// then draws each item with Graphics.DrawMesh, which lasts a single frame, so the call must
	/// repeat on every redraw. A null prefab clears the items and draws nothing.
	/// </summary>
	public static void DrawMeshProxies(GameObject prefab, Transform transform, MeshProxy proxy)
	{
		if (Application.isPlaying)
			return;

		if (proxy == null)
		{
			Debug.LogWarning("MeshProxy is null");
			return;
		}

		if (proxy.Prefab != prefab)
		{
			proxy.Items = null;
			if (prefab != null)
			{
				proxy.Items = new List<MeshProxy.ProxyItem>();

				// The copy is reset to the origin so each renderer's localToWorldMatrix is
				// relative to the prefab root, and it is destroyed once its data has been read.
				var copy = GameObject.Instantiate(prefab);
				Reset(copy.transform);

				var meshRenderers = copy.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer r in meshRenderers)
				{
					var item = new MeshProxy.ProxyItem();
					item.mesh = r.GetComponent<MeshFilter>().sharedMesh;
					item.material = r.sharedMaterial;
					item.transform = r.transform.localToWorldMatrix;
					proxy.Items.Add(item);
				}

				var skinnedMeshRenderers = copy.GetComponentsInChildren<SkinnedMeshRenderer>();
				foreach(SkinnedMeshRenderer r in skinnedMeshRenderers)
				{
					var item = new MeshProxy.ProxyItem();
					// A skinned renderer's shared mesh is drawn in its unskinned shape.
					item.mesh = r.sharedMesh;
					item.material = r.sharedMaterial;
					item.transform = r.transform.localToWorldMatrix;
					proxy.Items.Add(item);
				}
				UnityEngine.Object.DestroyImmediate(copy);
			}
			proxy.Prefab = prefab;
		}

		if (prefab != null)
		{
			foreach (var i in proxy.Items)
			{
				// The proxy transform is applied on top of each item's prefab-relative matrix.
				Graphics.DrawMesh(i.mesh, transform.localToWorldMatrix*i.transform, i.material, LayerDefault);
			}
		}
	}

	/// <summary>
	/// FindObjectsOfType returns only active objects, so inactive roots are left out. Each
	/// top-level object is printed together with its descendants.
	/// </summary>
	public static string DebugSceneHierarchy(int maxDepth)
	{
		var result = new System.Text.StringBuilder();
		var all = GameObject.FindObjectsOfType<GameObject>();
		foreach (GameObject o in all)
		{
			if (o.transform.parent != null)
				continue;
			DebugSceneHierarchy(o.transform, result, 0, maxDepth);
		}
		return result.ToString();
	}

	public static string DebugHierarchy(GameObject go, int maxDepth)
	{
		var result = new System.Text.StringBuilder();
		if (go == null)
			return string.Empty;

		DebugSceneHierarchy(go.transform, result, 0, maxDepth);

		return result.ToString();
	}

	/// <summary>
	/// Each depth level adds one "---&gt;" prefix, and recursion stops at maxDepth, so maxDepth 0
	/// prints only the start object and 1 adds its children.
	/// </summary>
	static void DebugSceneHierarchy(Transform t, System.Text.StringBuilder sb, int indent, int maxDepth)
	{
		for (int i = 0; i < indent; i++)
			sb.Append("--->");
		sb.AppendLine(t.name);
		if (indent >= maxDepth)
			return;
		for (int j = 0; j < t.transform.childCount; j++)
		{
			DebugSceneHierarchy(t.transform.GetChild(j), sb, indent + 1, maxDepth);
		}

	}

	/// <summary>
	/// Casts a ray 50 units down from one unit above the object, moves the object to the hit point,
	/// and turns its up axis to the surface normal, taking forward from its right axis. The
	/// LayerMask's int value is used as a shift count, so it acts as a layer index: passing 8 tests
	/// layer 8 only.
	/// </summary>
	public static void PlantOnLayer(GameObject obj, LayerMask layer)
	{
		RaycastHit hit;
		if (Physics.Raycast(new Ray(obj.transform.position + Vector3.up, -Vector3.up), out hit, 50f, 1 << (int)layer))
		{
			obj.transform.position = hit.point;
			obj.transform.rotation = Quaternion.LookRotation(Vector3.Cross(obj.transform.right, hit.normal), hit.normal);
		}

	}


}

}
