/*
 * Keeps stacks of inactive, reusable prefab instances keyed by prefab name, so objects are taken
 * and returned instead of instantiated and destroyed. The first component to awaken becomes the
 * static Instance and builds one pool for each Prefabs entry. Grab creates further pools on demand
 * for unknown prefabs. Each Pool renames its copies to the prefab name, and Release later uses
 * that name to find the pool. Cleanup removes only the pools made on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Lorrevia/GameObjectPool")]
public class GameObjectPool : MonoBehaviour {
  /// <summary>
  /// Stack of inactive instances of one prefab; the most recently released object is handed out
  /// first.
  /// </summary>
  private class Pool {
    private Stack<GameObject> data;

    private GameObject prefab;
    private Transform parent;
    private int startSize;
    /// <summary>
    /// True for pools configured in Prefabs; Cleanup removes only pools where this is false.
    /// </summary>
    private bool preloaded;

    public Pool(int startSize, GameObject prefab, Transform parent, bool preloaded) {
      this.startSize = startSize;

      if (startSize < 0) {
        startSize = 0;
      }

      this.data = new Stack<GameObject>(startSize);
      this.prefab = prefab;
      this.parent = parent;
      this.preloaded = preloaded;

      fill(startSize);
    }

    public int Count {
      get {
        return this.data.Count;
      }
    }

    public bool Preloaded {
      get {
        return this.preloaded;
      }
    }

    /// <summary>
    /// Each copy takes the prefab's exact name, dropping the suffix Unity adds to clones, so that
    /// Release can find its pool by name; a null prefab creates nothing.
    /// </summary>
    private void fill(int count) {
      if (this.prefab == null) {
        return;
      }

      for (int i = 0; i < count; i++) {
        GameObject t = UnityEngine.Object.Instantiate(this.prefab) as GameObject;

        if (t != null) {
          t.name = this.prefab.name;
          t.SetActive(false);
          t.transform.parent = this.parent;
          this.data.Push(t);
        }
      }
    }

    public GameObject Grab() {
      // Entries destroyed outside the pool are dropped before refilling.
      while (this.data.Count > 0 && this.data.Peek() == null) {
        this.data.Pop();
      }

      if (this.data.Count <= 0) {
        // Refills in batches of a quarter of the start size, at least one: a start size of 5 gives
        // 1, 20 gives 5, and an on-demand pool (size 2) gives 1.
        fill(Math.Max(1, this.startSize / 4));
      }

      // Kept as a guard; entries destroyed outside the pool were dropped above.
      GameObject t = this.data.Peek();

      if (t == null) {
        return null;
      }

      // Detached from the pool's parent, so objects that are handed out sit at the scene root.
      t.transform.parent = null;
      t = this.data.Pop();

      return t;
    }

    public void Release(GameObject poolOBJ) {
      poolOBJ.SetActive(false);
      poolOBJ.transform.parent = this.parent;
      this.data.Push(poolOBJ);
    }

    /// <summary>
    /// Destroys only the idle objects; instances handed out and not yet returned stay alive.
    /// </summary>
    public void Clear() {
      foreach(var t in this.data) {
        Destroy(t);
      }
      this.data.Clear();
    }
  }

  [Serializable]
  public class PoolInitInfo {
    public GameObject Prefab;
    [Range(1, 100)]
    public int StartSize = 5;
  }

  public PoolInitInfo[] Prefabs;

  /// <summary>
  /// Keyed by GameObject name, not by object reference, in both Grab and Release.
  /// </summary>
  private Dictionary<string, Pool> poolHash;

  private static GameObjectPool instance;

  public static GameObjectPool Instance {
    get {
      return GameObjectPool.instance;
    }
  }

  [ContextMenu("Show Debug Info")]
  public void DebugInfo() {
    foreach (var kvp in this.poolHash) {
      Debug.Log("Pool " + kvp.Key + "(" + kvp.Value.Count + ")");
    }
  }

  private void Awake() {
    // Only the first pool to awaken becomes Instance; later ones still build their own pools.
    if (GameObjectPool.instance == null) {
      GameObjectPool.instance = this;
    }

    this.poolHash = new Dictionary<string, Pool>();

    for (int i = 0; i < this.Prefabs.Length; i++) {
      if (!this.poolHash.ContainsKey(this.Prefabs[i].Prefab.name)) {
        this.poolHash.Add(this.Prefabs[i].Prefab.name, new Pool(this.Prefabs[i].StartSize, this.Prefabs[i].Prefab, this.transform, true));
      }
    }
  }

  void OnDestroy() {
    if (GameObjectPool.instance == this)
      GameObjectPool.instance = null;
  }

  public GameObject Grab(GameObject prefab, Vector3 pos, Quaternion rotation) {
    GameObject g = Grab(prefab, false);
    g.transform.position = pos;
    g.transform.rotation = rotation;
    // Activated only after placement, so scripts that run on enable see the final position.
    g.SetActive(true);

    return g;
  }

  public GameObject Grab(GameObject prefab, Vector3 pos) {
    GameObject g = Grab(prefab, false);
    g.transform.position = pos;
    g.transform.rotation = Quaternion.identity;
    g.SetActive(true);

    return g;
  }

  public GameObject Grab(GameObject prefab) {
    return Grab(prefab, true);
  }

  public GameObject Grab(GameObject prefab, bool activate) {
    if (!this.poolHash.ContainsKey(prefab.name)) {
      // An unknown prefab gets an on-demand pool that preloads two copies.
      this.poolHash.Add(prefab.name, new Pool(2, prefab, this.transform, false));
    }

    return Grab(prefab.name, activate);
  }

  public GameObject Grab(string prefabName) {
    return Grab(prefabName, true);
  }

  public GameObject Grab(string prefabName, bool activate) {
    GameObject t = null;

    if (this.poolHash.ContainsKey(prefabName)) {
      t = this.poolHash[prefabName].Grab();
    }

    if (t != null) {
      t.SetActive(activate);
    }

    return t;
  }

  public bool Release(GameObject poolOBJ) {
    // False when no pool matches the name, for example after a rename or Cleanup; the caller must
    // then dispose of the object itself.
    if (this.poolHash.ContainsKey(poolOBJ.name)) {
      poolOBJ.SetActive(false);
      poolOBJ.transform.parent = this.transform;
      this.poolHash[poolOBJ.name].Release(poolOBJ);
      return true;
    }

    return false;
  }

  public void Cleanup() {
    var removeKeys = new List<string>();
    // Keys are collected first, because the dictionary cannot change while it is being enumerated.
    foreach (var kvp in this.poolHash) {
      if (!kvp.Value.Preloaded) {
        removeKeys.Add(kvp.Key);
      }
    }

    foreach (var key in removeKeys) {
      this.poolHash[key].Clear();
      this.poolHash.Remove(key);
    }
  }
}
