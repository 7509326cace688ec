/*
 * Edit-mode component that only holds a GameObject reference, exposed as ProxyObject.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrefabProxyPreview : MonoBehaviour {
  GameObject proxyObject;

  public GameObject ProxyObject {
    get { return proxyObject; }
    set { proxyObject = value; }
  }
}
