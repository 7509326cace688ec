/*
 * Placeholder that, on Awake and also in edit mode, replaces its GameObject with an asset loaded
 * by AssetBundleId and AssetId, copying the parent, local transform and name the same way
 * PrefabProxy does.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrefabProxyBundle : MonoBehaviour {
  [AssetBundleId]
  public string AssetBundleId;
  public string AssetId;

  static bool OpenOnAwake = true;

  // Use this for initialization
  void Awake() {
    if (OpenOnAwake) {
      Open();
    }
  }

  public GameObject Open() {
    var transform = this.transform;
    var instanceTransform = default(Transform);

    // Looked up through AssetBundleManager by both ids; the error log prints them joined by a dot.
    GameObject instancePrefab = AssetBundleManager.LoadAsset<GameObject>(AssetBundleId, AssetId);
    if (instancePrefab == null) {
      Debug.LogError("PrefabProxyBundle - Asset not found: " + AssetBundleId + "." + AssetId);
    }

    GameObject instance = Instantiate(instancePrefab,
      transform.position, transform.rotation, transform.parent);
    instanceTransform = instance.transform;
    instanceTransform.localPosition = transform.localPosition;
    instanceTransform.localRotation = transform.localRotation;
    instanceTransform.localScale = transform.localScale;
    instance.name = gameObject.name;

    transform.parent = null;
    Destroy(gameObject);

    return instance;
  }
}
