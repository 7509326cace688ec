using UnityEngine;

[AddComponentMenu("Lorrevia/PooledObject")]
public class PooledObject : MonoBehaviour {
  public PooledObject() { }

  // can't be final so it can be accessed from subclasses
  virtual public void Awake() {

  }

  virtual public void Update() {

  }

  virtual public void Start() {

  }

  /// <summary>
  /// Returns the object to the shared pool, or destroys it if there is no pool or none for its
  /// name.
  /// </summary>
  virtual public void Destroy() {
    if (GameObjectPool.Instance != null) {
      if (!GameObjectPool.Instance.Release(gameObject)) {
        Destroy(gameObject);
      }
    } else {
      Destroy(gameObject);
    }
  }
}
