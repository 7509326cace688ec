/*
 * Publishes global shader parameters for a world-bending effect every frame. OnEnable caches the
 * property IDs. Update writes curvature, flat margin and scale, then an origin: the photo-mode
 * center, the player position, or this object's position when no stage exists. Awake makes the
 * last awakened object the static Instance.
 */
using UnityEngine;

/// <summary>
/// Runs in the editor too, so the globals are set outside play mode.
/// </summary>
[ExecuteInEditMode]
public class BendWorld : MonoBehaviour
{
    private int bendOriginHash;
    private int bendCurvatureHash;
    private int bendMarginHash;
    private int bendScaleHash;

    public static BendWorld Instance
    {
        get { return instance; }
    }

    private static BendWorld instance;

    #region Unity Methods
    void Awake()
    {
        instance = this;
    }

    //initialization
    void OnEnable()
    {
        bendOriginHash = Shader.PropertyToID("_BendOrigin");
        bendCurvatureHash = Shader.PropertyToID("_BendCurvature");
        bendMarginHash = Shader.PropertyToID("_BendFlatMargin");
        bendScaleHash = Shader.PropertyToID("_BendScale");
    }

    [Range(0f, 500f)]
    public float BendCurvature = 50f;

    [Range(1f, 1000f)]
    public float BendScale = 200f;

    [Range(0f, 500f)]
    public float BendFlatMargin = 100f;

    //Update is called once per frame
    void Update()
    {
        Shader.SetGlobalFloat(bendCurvatureHash, BendCurvature);
        Shader.SetGlobalFloat(bendMarginHash, BendFlatMargin);
        Shader.SetGlobalFloat(bendScaleHash, BendScale);

        if (BaseStageScript.HasInstance)
        {
            // These writes replace the values set just above in the same frame. Photo mode gets a
            // zero flat margin and half the curvature.
            if (StageScript.Instance.PhotoMode)
            {
                Shader.SetGlobalFloat(bendMarginHash, 0f);
                Shader.SetGlobalVector(bendOriginHash, StageScript.Instance.PhotoModeBehaviour.CenterPosition);
                Shader.SetGlobalFloat(bendCurvatureHash, this.BendCurvature * 0.5f);
            }
            else if (StageScript.Instance.Player != null)
            {
                Shader.SetGlobalVector(bendOriginHash, StageScript.Instance.Player.transform.position);
            }
        }
        else
        {
            Shader.SetGlobalVector(bendOriginHash, this.transform.position);
        }
    }
    #endregion
}
