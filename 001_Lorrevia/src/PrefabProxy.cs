/*
 * Placeholder that replaces its own GameObject with an instance of Prefab, taking over its parent,
 * local position, rotation, scale and name. It opens on Awake, in edit mode too, unless the static
 * OpenOnAwake flag is off. InstantiateCoroutine turns that flag off so nested placeholders stay
 * closed during instantiation, then opens them across frames; OpenProxies opens them all in one
 * call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

[ExecuteInEditMode]
public class PrefabProxy : MonoBehaviour {
  public GameObject Prefab;

  /// <summary>
  /// Shared by all proxies, so no proxy opens on Awake while InstantiateCoroutine runs.
  /// </summary>
  static bool OpenOnAwake = true;

  // Use this for initialization
  void Awake() {
    if (OpenOnAwake) {
      Open();
    }
  }

  /// <summary>
  /// Shared across the recursive OpenChildren calls, so one time budget covers the whole tree;
  /// after about 0.1 s of real time without a yield, the next open is followed by a yield.
  /// </summary>
  private static float lastYield;
  private const float YieldInterval = 1.0f / 10.0f;
  /// <summary>
  /// result is set before children open, so it may still contain proxies until the coroutine ends.
  /// OpenOnAwake is restored when the coroutine ends or throws.
  /// </summary>
  public static IEnumerator InstantiateCoroutine(GameObject resource, Future<GameObject> result) {
    OpenOnAwake = false;
    try {
      GameObject instance = Instantiate(resource);
      result.Value = instance;
      lastYield = Time.realtimeSinceStartup;
      
      IEnumerator co = OpenChildren(instance);
      while (co.MoveNext()) {
        yield return null;
      }
    } finally {
      OpenOnAwake = true;
    }
  }

  private static IEnumerator OpenChildren(GameObject instance) {
    PrefabProxy[] proxies = instance.GetComponentsInChildren<PrefabProxy>();
    if (proxies != null) {
      for (int i = 0; i < proxies.Length; i++) {
        // A proxy inside a hierarchy that has already been opened is destroyed with it, and after
        // a yield it compares equal to null.
        if (proxies[i] == null) {
          continue;
        }

        GameObject child = proxies[i].Open();
        
        if (Time.realtimeSinceStartup - lastYield > YieldInterval) {
          lastYield = Time.realtimeSinceStartup;
          yield return null; 
          lastYield = Time.realtimeSinceStartup;
        }
  
        // The new instance may hold proxies of its own, which stayed closed because OpenOnAwake is
        // off.
        IEnumerator co = OpenChildren(child);
        while (co.MoveNext()) {
          yield return null;
        }
      }
    }
  }

  public GameObject Open() {
    var transform = this.transform;
    var instanceTransform = default(Transform);

    GameObject instance = Instantiate(Prefab, transform.position, transform.rotation, transform.parent);
    instanceTransform = instance.transform;
    instanceTransform.localPosition = transform.localPosition;
    instanceTransform.localRotation = transform.localRotation;
    instanceTransform.localScale = transform.localScale;
    instance.name = gameObject.name;

    // Destroy takes effect later, so detaching first stops the proxy from still being found among
    // its old parent's children.
    transform.parent = null;
    Destroy(gameObject);

    return instance;
  }

  /// <summary>
  /// Sets the parent after instantiating, keeps the proxy under that parent until it is destroyed,
  /// and logs any exception against the proxy, returning null.
  /// </summary>
  GameObject _Open() {
    try {
      Transform oldTransform = transform;
      GameObject instance = Instantiate(Prefab, transform.position, transform.rotation);
      Transform newTransform = instance.transform;
      newTransform.parent = oldTransform.parent;
      newTransform.localPosition = oldTransform.localPosition;
      newTransform.localRotation = oldTransform.localRotation;
      newTransform.localScale = oldTransform.localScale;
      instance.name = gameObject.name;
      Destroy(gameObject);

      return instance;
    } catch (Exception e) {
      Debug.LogException(e, gameObject);
      return null;
    }
  }

  public static void OpenProxies(GameObject gameObject) {
    // search every child for prefabproxy components
    PrefabProxy[] proxies = gameObject.GetComponentsInChildren<PrefabProxy>();

    // open them up
    foreach (PrefabProxy proxy in proxies) {
      if (proxy == null) {
        Debug.LogWarning("Prefabproxy is null");
        continue;
      }

      GameObject instance = proxy._Open();
      // Each opened instance is searched again for proxies it brought with it.
      OpenProxies(instance);
    }
  }
}
