/*
 * Holds the per-player data a session starts from: avatar, spawn info, slot, permissions, gamer,
 * experience, effort and the farm-owner flag. Everything is set once in the protected constructor
 * and exposed read-only. Two subclasses supply the gamer differently: the local one from a
 * controller index and the network one from the slot.
 */
using System;
using Logic.Farm;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;

public abstract class PlayerSelection
{
    public enum PlayerType
    {
        Local,
        Network
    }

    private PlayerType type;
    private PlayerAvatar playerAvatar;
    private PlayerSpawnInfo playerSpawnInfo;
    private byte slot;
    private PlayerPermissions permissions;
    private IGamer gamer;
    private Experience playerExperience;
    private Effort playerEffort;
    private bool isFarmOwner;


    protected PlayerSelection(PlayerType type, bool isFarmOwner, IGamer gamer, byte slot, PlayerAvatar avatar, Experience experience, Effort effort, PlayerPermissions permissions, PlayerSpawnInfo playerSpawnInfo)
    {
        this.type = type;
        this.isFarmOwner = isFarmOwner;
        this.slot = slot;
        this.playerAvatar = avatar;
        this.playerSpawnInfo = playerSpawnInfo;
        this.playerExperience = experience;
        this.playerEffort = effort;
        this.permissions = permissions;
        this.gamer = gamer;
    }

    public PlayerType Type
    {
        get { return this.type; }
    }

    public PlayerAvatar Avatar
    {
        get { return this.playerAvatar; }
    }

    public PlayerSpawnInfo SpawnInfo
    {
        get { return this.playerSpawnInfo; }
    }

    public byte Slot
    {
        get { return this.slot; }
    }

    public PlayerPermissions Permissions
    {
        get { return this.permissions; }
    }

    public IGamer Gamer
    {
        get { return this.gamer; }
    }

    /// <summary>
    /// The gamer may be null, for example when a network slot could not be resolved, so an empty
    /// string is returned instead.
    /// </summary>
    public string Gamertag
    {
        get { return this.gamer != null ? this.gamer.Gamertag : string.Empty; }
    }

    public Experience PlayerExperience
    {
        get { return this.playerExperience; }
    }

    public Effort PlayerEffort
    {
        get { return this.playerEffort; }
    }

    public bool IsFarmOwner
    {
        get { return this.isFarmOwner; }
    }
}

/// <summary>
/// A player on this machine. The gamer is fetched from PlatformInterface.Instance for the given
/// controller index while the base constructor runs, and the index is kept for later lookup.
/// </summary>
public class LocalPlayerSelection : PlayerSelection
{
    private PlayerIndex playerIndex;


    public LocalPlayerSelection(PlayerIndex pi, bool isFarmOwner, byte slot, PlayerAvatar avatar, Experience experience, Effort effort, PlayerPermissions permissions, PlayerSpawnInfo spawnInfo) :
        base(PlayerType.Local, isFarmOwner, PlatformInterface.Instance.GetGamer(pi), slot, avatar, experience, effort, permissions, spawnInfo)
    {
        this.playerIndex = pi;
    }

    public PlayerIndex PlayerIndex
    {
        get { return this.playerIndex; }
    }
}
