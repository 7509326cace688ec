/*
 * Keeps the host player's slot in a synced byte so clients can tell which player hosts,
 * registering itself with MilkNetworkManager on Start and surviving scene loads. Full-state
 * packets carry only the slot; delta packets carry the dirty mask, then the slot when bit 1 is
 * set.
 */
using System;
using System.Runtime.InteropServices;
using Config;
using MessageData;
using UnityEngine;
using UnityEngine.Networking;


public partial class MilkNetworkServerBehaviour : NetworkBehaviour
{
	[SyncVar]
	private byte hostSlot;

	public byte HostSlot { get { return hostSlot; } }

	// Use this for initialization
	void Start()
	{

		UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
		MilkNetworkManager.singleton.SetServerBehaviour(this);
	}

	/// <summary>
	/// Ignored unless the manager reports this machine as host.
	/// </summary>
	public void SetHostSlot(byte slot)
	{

		if (MilkNetworkManager.singleton.IsHost)
			NetworkhostSlot = slot;


	}


}

public partial class MilkNetworkServerBehaviour
{

	void UNetVersion()
	{
	}

	public byte NetworkhostSlot
	{
		get {
			return hostSlot;
		}
		[param: In]
		set {
			SetSyncVar<byte>(value, ref this.hostSlot, 1);
		}
	}

	/// <summary>
	/// Returns false with a zero mask written when nothing changed.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		if (forceAll)
		{
			writer.WritePackedUInt32((uint)hostSlot);
			return true;
		}
		bool flag = false;
		if ((1u & base.syncVarDirtyBits) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.WritePackedUInt32((uint)hostSlot);
		}
		if (!flag)
		{
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		}
		return flag;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState)
		{
			hostSlot = (byte)reader.ReadPackedUInt32();
			return;
		}
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 1) != 0)
		{
			hostSlot = (byte)reader.ReadPackedUInt32();
		}
	}
}
