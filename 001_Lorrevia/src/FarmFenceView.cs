/*
 * View for one farm fence. Create instantiates the fence definition's prefab under the chunk's
 * fences root, places and rotates it from orientation and flip, and links view and model. Init
 * leaves the object inactive and registers it with the farm's AutoDisabler, which then toggles it
 * through SetEnabled with a vertical wobble. For jumpable fences a coroutine keeps the fence
 * colliders off until the player is clear of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Utils;
using Logic.Farm;


public class FarmFenceView : NightLightsView, AutoDisabler.IAutoDisable
{
    Logic.Farm.FarmFence fence;
    FarmChunkView chunkView;

    Collider collider;

    public Logic.Farm.FarmFence Fence { get { return fence; } }

    public FarmChunkView ChunkView { get { return chunkView; } }


    override protected void Awake()
    {
        // Cached before base.Awake; only the first child collider found is exposed through
        // Collider.
        collider = GetComponentInChildren<Collider>();
        base.Awake();
             
    }



    public Collider Collider { get { return collider; } }

    public void Init(FarmChunkView view, Logic.Farm.FarmFence fence)
    {
        this.chunkView = view;
        this.fence = fence;

        //This is not active by default so when turned on by the 
        //AutoDisabler it actually triggers all the awake/start calls
        gameObject.SetActive(false);
       
        view.FarmDataView.AutoDisabler.AddItem(transform.position, this);

        // AddItem above activates the object at once when it lies near the player, so the check
        // starts here for such a fence; one out of range needs none.
        if (fence.Definition.AllowJump)
        {
            LocalPlayerScript player = StageScript.Instance.LocalPlayer;
            // StartCoroutine cannot run on an inactive GameObject, hence the activeInHierarchy
            // check.
            if (player != null && gameObject.activeInHierarchy)
                StartCoroutine(CheckPlayerCollision(player));
        }

    }
    bool targetEnabledValue = false;
    /// <summary>
    /// targetEnabledValue filters repeated values; it starts false, so a first SetEnabled(false)
    /// does nothing. Only enabling activates the object here.
    /// </summary>
    void AutoDisabler.IAutoDisable.SetEnabled(bool value)
    {
        if (targetEnabledValue != value)
        {
            targetEnabledValue = value;
            transform.localScale = Vector3.one;
            if (value)
            {
                gameObject.SetActive(value);
            }

            DoWobbles(value);
        }

    }
    
    protected void DoWobbles(bool value)
    {
        // Stopping the running wobble keeps two wobbles from driving the transform at once.
        if (wobbleCoroutine != null)
            StopCoroutine(wobbleCoroutine);

        wobbleCoroutine = FarmTileContentsView.Wobble_Vertical(transform, value, gameObject);
        StartCoroutine(wobbleCoroutine);
    }


    protected override void OnDestroy()
    {
        // Null chunkView means Init never ran. RemoveItem gets the current position, matching
        // AddItem's as long as the fence has not moved.
        if (chunkView != null)
            chunkView.FarmDataView.AutoDisabler.RemoveItem(transform.position, this);

        base.OnDestroy();
    }

    IEnumerator wobbleCoroutine;

    /// <summary>
    /// Turns all fence colliders off, waits 0.7 seconds, then checks each frame. While the player
    /// stands on either fence tile or its sphere collider overlaps a fence collider, it keeps
    /// waiting; the first clear frame re-enables all colliders.
    /// </summary>
    IEnumerator CheckPlayerCollision(LocalPlayerScript player)
    {
        FarmTileId tileId = fence.TileId, otherTileId = fence.OtherTileId;

        Collider[] colliders = GetComponentsInChildren<Collider>();
        if (colliders == null || colliders.Length == 0)
            yield break;

        var playerCol = player.GetComponent<SphereCollider>();

        for (int i = 0; i < colliders.Length; i++)
            colliders[i].enabled = false;

        const float FENCE_FREQUENCY = 0.7f;

        yield return new WaitForSeconds(FENCE_FREQUENCY);

        Vector3 outDir;
        float outDist;
        while (true)
        {
            bool stop = false;
            var playerTile = player.CurrentTileId;
            if (playerTile == tileId || playerTile == otherTileId)
            {
                stop = true;
            }
            else
            {
                playerCol.enabled = true;
                // Each collider is enabled only for its own penetration test and turned off
                // straight after.
                for (int i = 0; i < colliders.Length; i++)
                {
                    colliders[i].enabled = true;
                    bool comp = Physics.ComputePenetration(playerCol, player.transform.position, player.transform.rotation,
                        colliders[i], colliders[i].transform.position, colliders[i].transform.rotation, out outDir, out outDist);
                    colliders[i].enabled = false;
                    if (comp)
                    {
                        stop = true;
                        break;
                    }
                }

                playerCol.enabled = false;

            }


            if (!stop)
                break;

            yield return null;
        }

        for (int i = 0; i < colliders.Length; i++)
            colliders[i].enabled = true;
    }

    static public FarmFenceView Create(FarmChunkView chunk, Logic.Farm.FarmFence fence)
    {


        GameObject original = ShopManager.GetPrefab(fence.Definition);
        if (original != null)
        {
            GameObject fenceObj = UnityEngine.Object.Instantiate(original, chunk.FencesRoot.transform);

            Int2 tile = fence.Tile;

            fenceObj.transform.position = fence.WorldPosition;
            // Horizontal fences keep 0 degrees about Y, others turn 90; a flipped fence moves 2
            // units back along its new forward, then turns 180.
            fenceObj.transform.localRotation = Quaternion.AngleAxis(fence.Orientation == FenceOrientation.Horizontal ? 0 : 90, Vector3.up);
            if (fence.Flip)
            {
                fenceObj.transform.position -= fenceObj.transform.forward * 2f;
                fenceObj.transform.localRotation *= Quaternion.AngleAxis(180, Vector3.up);
            }

            FarmFenceView fenceLogic = fenceObj.GetComponent<FarmFenceView>();
            if (fenceLogic != null)
            {
                fenceLogic.Init(chunk, fence);
                fence.View = fenceLogic;
            }
            else
            {
                Debug.LogWarning("No 'FarmFenceView' found in fence");
            }

            // Null also when the prefab lacks a FarmFenceView.
            return fenceLogic;
        }

        return null;
    }

}
