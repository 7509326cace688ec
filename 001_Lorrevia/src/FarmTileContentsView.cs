/*
 * Shows what sits on a farm tile (crop, tree, animal, pond, road or flower) and grows or shrinks
 * it in and out of view with a scale wobble. Create picks the prefab from the shop definition,
 * places it under the tile and calls Init, which hides the object and registers it by world
 * position with the auto-disabler. That auto-disabler later calls SetEnabled, which activates the
 * object when showing and starts a wobble coroutine. When hiding, the coroutine deactivates the
 * object at its end. baseScale, read in Awake, is the resting scale that every transition starts
 * from.
 */
using System.Collections;
using System.Collections.Generic;
using static AutoDisabler;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;

public abstract partial class FarmTileContentsView : MonoBehaviour, IAutoDisable
{
    /// <summary>
    /// Resting scale read in Awake, before any wobble changes it; SetEnabled and OnEnable restore
    /// it.
    /// </summary>
    protected Vector3 baseScale;
    protected FarmTileContents content;
    protected FarmTileView tileView;
    protected IEnumerator wobbleCoroutine;
    /// <summary>
    /// Last state requested through SetEnabled. It starts false and Init deactivates the object, so
    /// a first SetEnabled(false) does nothing.
    /// </summary>
    bool targetEnabledValue;

    public FarmTileContents Content { get { return content; }}
    public FarmTileView TileView { get { return tileView; } }

    protected virtual void Awake()
    {
        baseScale = transform.localScale;
    }

    // always use this to instance a new harvest fx
    public static void InstantiateHarvestFX(FarmItemDefinition def, Transform transform, bool isSuperHarvest)
    {
        // The normal and super effects are separate checks, so a super harvest spawns both when
        // both prefabs are set. The effects are placed at the transform's pose but not parented to
        // it.
        var resDef = ShopManager.GetResources(def);

        if (resDef.HarvestFxPrefab != null)
        {
            Instantiate(resDef.HarvestFxPrefab, transform.position, transform.rotation);
        }

        if (isSuperHarvest && resDef.SuperHarvestFxPrefab != null)
        {
            Instantiate(resDef.SuperHarvestFxPrefab, transform.position, transform.rotation);
        }
    }
       
    public virtual void Init(FarmTileView tileView, FarmTileContents content)
    {
        this.content = content;
        this.tileView = tileView;

        // The object stays hidden until the auto-disabler calls SetEnabled(true).
        gameObject.SetActive(false);
        tileView.ChunkView.FarmDataView.AutoDisabler.AddItem(transform.position, this);
    }

    void IAutoDisable.SetEnabled(bool value)
    {
        if (value != targetEnabledValue)
        {
            targetEnabledValue = value;
            // The scale is reset before the wobble starts because Wobble records the current scale
            // as the one to restore. Without the reset, a scale left by a stopped coroutine
            // halfway through would become permanent.
            transform.localScale = baseScale;

            if (value)
            {
                // Only showing activates here. Hiding leaves the object active so the shrink can
                // play, and Wobble deactivates it afterwards.
                gameObject.SetActive(value);
            }
            
            DoWobbles(value);
        }
    }

    protected virtual void DoWobbles(bool value)
    {
        // We can override this method on inherited classes to decide when to wobble
        // and also when to disable the wobble

        if (wobbleCoroutine != null)
        {
            StopCoroutine(wobbleCoroutine);
        }

        // The coroutine is stored so the next state change can stop it. Without that, two wobbles
        // would fight over the scale.
        wobbleCoroutine = Wobble(transform, value, gameObject);
        StartCoroutine(wobbleCoroutine);
    }

    public static IEnumerator Wobble(Transform transform, bool targetState, GameObject disableObject)
    {
        var scale = transform.localScale;

        if (targetState)
        {
            yield return Coroutines.LerpValue(1, 0, (f) =>
            {
                var t = 1 + (f * Mathf.Sin(Time.time * 12) * 0.75f);
                var o = 1 + (f * Mathf.Cos(Time.time * 12) * 0.4f);
                // v = clamp((1-f)*4, .001, 1). At f=1, v is .001, so the object is nearly
                // invisible; at f=0.75 or below, v is 1. The sin/cos squash factors t and o differ
                // from 1 by at most 0.75f and 0.4f, so the wobble fades as f nears 0.
                var v = Mathf.Clamp((1f - f) * 4f, .001f, 1);
                transform.localScale = new Vector3(scale.x * v * o, scale.y * v * t, scale.z * v * o);
            },
                Coroutines.LerpType.SmoothStep, 0.7f);
        }
        else
        {
            yield return Coroutines.LerpValue( 0, 1, (f) =>
                {
                    var v = Mathf.Clamp((1f - f) * 4f, .001f, 1);
                    transform.localScale = new Vector3(scale.x * v, scale.y * v, scale.z * v);
                },
                    Coroutines.LerpType.SmoothStep, 0.7f);
        }

        // The recorded scale is restored exactly, whatever the last lerp step left.
        transform.localScale = scale;

        // disable the fake tree
        if ( disableObject != null && !targetState )
        {
            disableObject.SetActive(false);
        }
    }

    /// <summary>
    /// Same animation for several objects, each paired with its own resting scale. The range stops
    /// at 0.9 instead of 1, so v only reaches (1-0.9)*4 = 0.4: objects go no smaller than 40%
    /// before the final reset and the deactivation.
    /// </summary>
    public static IEnumerator Wobble(List<KeyValuePair<Transform, Vector3>> transforms, bool targetState, GameObject disableObject = null)
    {
        var count = transforms.Count;

        if (targetState)
        {
            yield return Coroutines.LerpValue(0.9f, 0, (f) =>
            {
                var t = 1 + (f * Mathf.Sin(Time.time * 12) * 0.75f);
                var o = 1 + (f * Mathf.Cos(Time.time * 12) * 0.4f);
                var v = Mathf.Clamp((1f - f) * 4f, .001f, 1);

                for (int i = 0; i < count; i++)
                {
                    Vector3 scale = transforms[i].Value;
                    transforms[i].Key.localScale = new Vector3(scale.x * v * o, scale.y * v * t, scale.z * v * o);
                }
            },
                Coroutines.LerpType.SmoothStep, 0.7f);
        }
        else
        {
            yield return Coroutines.LerpValue(0f, 0.9f, (f) =>
                {
                    var v = Mathf.Clamp((1f - f) * 4f, .001f, 1);

                    for (int i = 0; i < count; i++)
                    {
                        Vector3 scale = transforms[i].Value;
                        transforms[i].Key.localScale = new Vector3(scale.x * v, scale.y * v, scale.z * v);
                    }

                },
                Coroutines.LerpType.SmoothStep, 0.7f);

        }

        for (int i = 0; i < count; i++)
        {
            // Every transform is reset to its stored scale, not to the scale it had on entry.
            transforms[i].Key.localScale = transforms[i].Value;
        }

        // disable the barn/house/npc
        if (disableObject != null && !targetState)
        {
            disableObject.SetActive(false);
        }
    }

    /// <summary>
    /// Same as the single-transform Wobble, but only the y axis is stretched and squashed; x and z
    /// stay at the recorded scale.
    /// </summary>
    public static IEnumerator Wobble_Vertical(Transform transform, bool targetState, GameObject disableObject)
    {
        var scale = transform.localScale;

        if (targetState)
        {
            yield return Coroutines.LerpValue(1, 0, (f) =>
            {
                var t = 1 + (f * Mathf.Sin(Time.time * 12) * 0.75f);
                var v = Mathf.Clamp((1f - f) * 4f, .001f, 1);
                transform.localScale = new Vector3(scale.x, scale.y * v * t, scale.z);
            },
                Coroutines.LerpType.SmoothStep, 0.7f);
        }
        else
        {
            yield return Coroutines.LerpValue( 0, 1, (f) =>
                {
                    var v = Mathf.Clamp((1f - f) * 4f, .001f, 1);
                    transform.localScale = new Vector3(scale.x, scale.y * v, scale.z);
                },
                    Coroutines.LerpType.SmoothStep, 0.7f);
        }

        transform.localScale = scale;

        // disable the fake tree
        if ( disableObject != null && !targetState )
        {
            disableObject.SetActive(false);
        }
    }

    protected virtual void OnEnable()
    {
        // Reactivation always starts at the resting scale, whatever scale the object was left at.
        transform.localScale = baseScale;
    }

    protected virtual void OnDestroy()
    {
        // content is only set in Init, so views never initialised are not removed. Removal is
        // keyed by transform.position, as the registration in Init was.
        if (content != null)
        {
            StageScript.Instance.FarmScript.FarmDataView.AutoDisabler.RemoveItem(transform.position, this);
        }
    }

    public static FarmTileContentsView Create(FarmTileView tile, FarmTileContents content)
    {
        GameObject prefab = null;

        // Any other category leaves prefab null, and Create returns null without logging.
        switch (content.Category)
        {
            case FarmTileContentsType.Crop:
            case FarmTileContentsType.Tree:
            case FarmTileContentsType.Animal:
            case FarmTileContentsType.Pond:
            case FarmTileContentsType.Road:
            case FarmTileContentsType.Flower:
                prefab = ShopManager.GetPrefab(content.ShopItemDefinition);
                if (prefab == null)
                {
                    Debug.LogError("Prefab not found: " + content.ShopItemDefinition.FullId);
                }
                break;
        }

        if (prefab != null)
        {
            var instance = Instantiate(prefab, tile.transform);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;

            // If the prefab has no FarmTileContentsView, the instance stays under the tile but
            // null is returned and Init is never called.
            var view = instance.GetComponent<FarmTileContentsView>();

            if (view != null)
            {
                view.Init(tile, content);
            }
            else
            {
                Debug.LogError("FarmTileContentsView not present!", instance);
            }

            return view;
        }

        return null;
    }
}
