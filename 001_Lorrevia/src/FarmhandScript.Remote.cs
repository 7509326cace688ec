/*
 * Some farmhand methods here only assign State, and the others forward to the base class or move
 * the farmhand. IsRemote always reports true. Moving to a tile or back to the building is an
 * instant position change, reported through InvokeTeleport with the old and new positions.
 */
using UnityEngine;
using System;

#pragma warning disable 618

internal class RemoteFarmhandScript : FarmhandScript
{
    public RemoteFarmhandScript()
    {
    }

    public override bool IsRemote
    {
        get { return true; }
    }

    /// <summary>
    /// Puts the farmhand on the building's top-left tile at that tile's height, with a random
    /// facing. It reports the jump, goes Idle and zeroes any rigidbody velocity so leftover motion
    /// does not carry it off the new spot.
    /// </summary>
    public override void ReturnToBase()
    {
        Vector3 target = GameGlobals.GetTilePosition(building.TopLeftTile,
            building.FarmData.GetTileHeight(building.TopLeftTile));

        Vector3 previousPos = this.transform.position;
        this.transform.position = target;
        this.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up);
        InvokeTeleport(previousPos, target);

        this.State = FarmhandState.Idle;
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
        }
    }

    public void StartWorking(FarmTileId targetTile)
    {
        base.StartWorking(targetTile);
    }

    public void SetIdle()
    {
        this.State = FarmhandState.Idle;
    }

    public void PerformWork(FarmTileId targetTile)
    {
        base.PerformWork(targetTile);
    }

    /// <summary>
    /// Moves instantly to the tile at its height without changing State.
    /// </summary>
    public void Teleport(FarmTileId targetTile)
    {
        Vector3 worldTarget = GameGlobals.GetTilePosition(targetTile,
            building.FarmData.GetTileHeight(targetTile));
        Vector3 prevPos = this.transform.position;
        this.transform.position = worldTarget;
        InvokeTeleport(prevPos, worldTarget);
    }

    public void StartTeleport()
    {
        this.State = FarmhandState.TeleportingToTile;
    }

    public void GoToTile(FarmTileId targetTile)
    {
        this.State = FarmhandState.GoingToTile;
    }

    public void StartJumpFence()
    {
        this.State = FarmhandState.Jump;
    }
}
