/*
 * Each time the component is enabled, copies UseJitterForTransparent onto the attached camera's
 * setting for using the jittered projection matrix when rendering transparent objects.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraJitterFix : MonoBehaviour {

	public bool UseJitterForTransparent;

	void OnEnable()
    {
        var cam = GetComponent<Camera>();
        cam.useJitteredProjectionMatrixForTransparentRendering = UseJitterForTransparent;
    }
}
