/*
 * Shows a fruit tree on a farm tile: Init turns, offsets and scales the model at random, hooks the
 * tree's harvest and state events, and sets the growth look. A coroutine then writes fruit
 * progress into the albedo alpha of the renderer once per second through a property block. State
 * changes snap the value to 0 or 1, and harvests spawn effects while the view is active.
 */
using HarvestMoon;
using Logic.Farm.Contents;
using Logic.Farm;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class TreeView : FarmTileContentsView
{
    [Range(0f, 1f)]
    public float PositionVariation = 1f;
    /// <summary>
    /// Seconds to next fruit that map to zero progress.
    /// </summary>
    private const int GrowthTime = 480;

    private MaterialPropertyBlock treePropertyBlock;
    private MeshRenderer treeRenderer;
    private FarmTree tree;
    private IEnumerator updateCoroutine;

    /// <summary>
    /// A single shared one-second wait serves every tree's update loop.
    /// </summary>
    private static WaitForSeconds wait = new WaitForSeconds(1f);

    protected override void Awake()
    {
        base.Awake();

        treePropertyBlock = new MaterialPropertyBlock();
    }

    protected void Start()
    {
        // tree is set in Init, and without it no update loop is started.
        if (tree != null)
        {
            updateCoroutine = updateTree();
            StartCoroutine(updateCoroutine);
        }
    }

    /// <summary>
    /// Overall size is 0.95 to 1.15, and each axis is then scaled by 0.95 to 1.05, so one axis can
    /// range from about 0.90 to 1.21.
    /// </summary>
    public static Vector3 GetRandomTreeScale()
    {
        float baseScale = Lorrevia.Utils.GameMath.Random.NextFloat(0.95f, 1.15f);
        return new Vector3(
            baseScale * Lorrevia.Utils.GameMath.Random.NextFloat(0.95f, 1.05f),
            baseScale * Lorrevia.Utils.GameMath.Random.NextFloat(0.95f, 1.05f),
            baseScale * Lorrevia.Utils.GameMath.Random.NextFloat(0.95f, 1.05f));
    }

    public override void Init(FarmTileView tileView, FarmTileContents content)
    {
        tree = content as FarmTree;

        // Randomize position within tile
        gameObject.transform.localRotation = Quaternion.AngleAxis(Lorrevia.Utils.GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up);
        // The random circle point is scaled by 0.2 times PositionVariation, so a PositionVariation
        // of 0 keeps the tree centered.
        gameObject.transform.localPosition = GameMath._X0Y(Lorrevia.Utils.GameMath.RandomPointInCircle() * 2f * 0.1f * PositionVariation);

        // Randomize scale
        float treeScale = Lorrevia.Utils.GameMath.Random.NextFloat(0.95f, 1.15f);
        baseScale = gameObject.transform.localScale = GetRandomTreeScale();

        base.Init(tileView, content);
        tree.OnHarvest += Tree_OnHarvest;
        tree.OnStateChange += Tree_OnStateChange;
        treeRenderer = GetComponentInChildren<MeshRenderer>(true);

        // Applies the current state at once, without waiting for the first coroutine tick.
        Tree_OnStateChange(tree.State);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (tree != null)
        {
            tree.OnHarvest -= Tree_OnHarvest;
            tree.OnStateChange -= Tree_OnStateChange;
            tree = null;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (updateCoroutine != null)
        {
            // Starting the stored enumerator again continues the update loop after the view was
            // disabled.
            StartCoroutine(updateCoroutine);
        }
    }

    protected IEnumerator updateTree()
    {
        float progress = 0f;
        while (true)
        {
            if (tree.State == FarmTree.TreeState.Grown)
            {
                progress = 1f;
            }
            else
            {
                // Example: 120 seconds until fruit gives 1 - 120/480 = 0.75, and anything over 480
                // is clamped to 0.
                progress = Mathf.Clamp01(1f - (float)tree.TimeUntilNextFruit / GrowthTime);
            }

            updateVisualGrowth(progress);

            yield return wait;
        }
    }

    private void updateVisualGrowth(float progress)
    {
        // Reads the existing block first so other per-renderer values stay as they were; only the
        // albedo color changes.
        treeRenderer.GetPropertyBlock(treePropertyBlock);
        treePropertyBlock.SetColor(FarmCropView.AlbedoHash, new Color(1, 1, 1, progress));
        treeRenderer.SetPropertyBlock(treePropertyBlock);
    }

    private void Tree_OnStateChange(FarmTree.TreeState state)
    {
        updateVisualGrowth(state == FarmTree.TreeState.Grown ? 1 : 0);
    }

    private void Tree_OnHarvest(bool isSuperHarvest)
    {
        if (!gameObject.activeInHierarchy)
            return;

        InstantiateHarvestFX(tree.Definition, transform, isSuperHarvest);
    }
}
