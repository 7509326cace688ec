using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
class CameraDownsampleEffect : MonoBehaviour
{
    public int Width = 1600;
    public int Height = 900;

    private Camera _camera;

    // backups
    private RenderTexture downsampleTarget;
    private RenderTexture originalTarget;
    private CameraClearFlags originalFlags;
    private GameObject childCamera;
    private CommandBuffer cb;

    void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    /// <summary>
    /// Rebuilds the texture and child camera so changes to Width or Height take effect. Does
    /// nothing while disabled.
    /// </summary>
    public void UpdateValues()
    {
        if (enabled)
        {
            OnDisable();
            OnEnable();
        }
    }

    private bool started;

    void Start()
    {
        started = true;
        OnEnable();
    }

    void OnEnable()
    {
        // OnEnable runs before Start on the first enable. This guard defers setup until Start has
        // run.
        if (!started)
        {
            return;
        }

        //Save the old target
        originalTarget = _camera.targetTexture;
        originalFlags = _camera.clearFlags;

        Camera childCam;
        if (childCamera == null)
        {
            childCamera = new GameObject("DownsampleCamera");
            childCamera.transform.parent = transform;
            childCam = childCamera.AddComponent<Camera>();
            childCam.clearFlags = CameraClearFlags.Nothing;
            // Culling mask 0 means the child camera draws nothing; its only job is the blit.
            childCam.cullingMask = 0; // Don't render anything since we are just blitting
            // The higher depth makes it render after this camera has filled downsampleTarget.
            childCam.depth = _camera.depth + 0.1f;
            childCam.renderingPath = RenderingPath.Forward; // Always use a forward camera since we are just blitting
            childCam.useOcclusionCulling = false;
            childCam.allowMSAA = false;
            childCam.allowHDR = false;

            childCam.targetTexture = originalTarget;

            downsampleTarget = new RenderTexture(
                Width, Height,
                24,
                _camera.allowHDR ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.Default,
                RenderTextureReadWrite.sRGB); // Unity will use gamma correct writes if this is true when rendering to the backbuffer
            downsampleTarget.name = "Downsample";
            downsampleTarget.filterMode = FilterMode.Bilinear; // We could change this to use any filtering we want
            downsampleTarget.anisoLevel = 0;
            downsampleTarget.autoGenerateMips = false; // This saves time, but you could use it if you wanted
            downsampleTarget.wrapMode = TextureWrapMode.Clamp;

            //Setup new camera settings
            if (_camera.clearFlags == CameraClearFlags.Nothing)
            {
                // A fresh texture needs at least a depth clear before rendering.
                _camera.clearFlags = CameraClearFlags.Depth;
            }

            cb = new CommandBuffer();
            cb.name = "Downsample";
            cb.Blit(downsampleTarget, BuiltinRenderTextureType.CameraTarget);
            childCam.AddCommandBuffer(CameraEvent.AfterImageEffects, cb);
        }
        else
        {
            childCam = childCamera.GetComponent<Camera>();
        }

        var aspect = _camera.aspect;
        if (_camera.targetTexture == null)
        {
            // Keeps the screen's aspect rather than the texture's. On a 1920x1200 screen the
            // camera keeps 1.6, not 1600/900 ≈ 1.78.
            aspect = (float)Screen.width / Screen.height;
        }

        _camera.targetTexture = downsampleTarget;

        _camera.aspect = aspect;
        childCam.aspect = aspect;
    }

    void OnDisable()
    {
        if (!started)
        {
            return;
        }

        //Destroy the current camera
        if (childCamera != null)
        {
            Destroy(childCamera);
            childCamera = null;
        }

        //Apply the original target
        _camera.targetTexture = originalTarget;
        // Restores the clear flags that may have been changed from Nothing to Depth.
        _camera.clearFlags = originalFlags;

        //Destory the buffer
        if (downsampleTarget != null)
        {
            downsampleTarget.Release();
            downsampleTarget = null;
        }
    }
}
