/*
 * Fades out and destroys a thrown object. Awake collects every child renderer material that has a
 * _Tint property, together with its tint. Start runs Dissolve, which waits three seconds unless
 * SkipWait came first, then turns off shadows, switches the materials to the CARTOON_DISSOLVE
 * alpha-test path and lowers the tint alpha from 1 to 0 over one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhysicThrowDissolve : MonoBehaviour {
    
    private const string MAT_TINT = "_Tint";

    private Renderer[] mRenderers;

    private List<Material> mainMaterials = new List<Material>();
    private List<Color> tints = new List<Color>();
    bool skipWait = false;
    
    void Awake()
    {
        mRenderers = gameObject.GetComponentsInChildren<Renderer>(true);
        foreach (var r in mRenderers)
        {
            if (r != null && r.material.HasProperty(MAT_TINT))
            {
                mainMaterials.Add(r.material);
                tints.Add(r.material.GetColor(MAT_TINT));
            }
        }
    }

    void Start () {

        // With no tinted materials the coroutine never starts, so this component never destroys
        // the object.
        if (mainMaterials.Count > 0)
            StartCoroutine(Dissolve());
    }
    
    public void SkipWait(){
        // Takes effect only if called before Dissolve reaches its first check.
        skipWait = true;
    }

    IEnumerator Dissolve () {
    	if (!skipWait)
        	yield return new WaitForSeconds(3);

        float startTime = Time.time;
        float delta = 0;
        
        foreach (var ren in mRenderers) {
            ren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }       
        
        foreach (var r in mainMaterials) {
            r.SetOverrideTag("RenderType", "AlphaTest");
            r.EnableKeyword("CARTOON_DISSOLVE");
        }
        
        do {
            yield return null;
            delta = (Time.time-startTime);
            for (int i = 0; i < mainMaterials.Count; i++)
            {
                tints[i] = new Color(tints[i].r, tints[i].g, tints[i].b, Mathf.Clamp01(1-delta));
                mainMaterials[i].SetColor(MAT_TINT, tints[i]);
            }
        }
        while ( delta < 1 );
        Destroy( gameObject );
    }
}
