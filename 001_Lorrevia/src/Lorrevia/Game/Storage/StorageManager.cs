using System;
using System.Collections.Generic;
using Lorrevia.Game.Tasks;
using Lorrevia.Utils;

namespace Lorrevia.Game.Storage
{
	/// <summary>
	/// Storage for the machine and for each player's device. Every file operation is posted: it
	/// runs on the TaskManager worker with its container open, and the completion handler runs on
	/// the main thread on a later frame. Operations get a null container when there is no storage.
	/// </summary>
	public abstract class StorageManager
	{
		public delegate void MachineIOOperation(IStorageFile container, object parameters);
		public delegate void PlayerIOOperation(IPlayerStorageFile container, object parameters, Future<string> debugInfo);

		protected static StorageManager instance;

		public static StorageManager Instance
		{
			get { return instance; }
		}

		private Dictionary<PlayerIndex, IStorageDevice> devices = new Dictionary<PlayerIndex, IStorageDevice>();

		public virtual bool SupportsMachineStorage
		{
			get { return true; }
		}

		protected abstract IStorageFile OpenMachineStorage();

		/// <summary>
		/// The handler gets the chosen device, or null when none was chosen.
		/// </summary>
		public abstract bool AskForStorageDevice(PlayerIndex who, Action<IStorageDevice, PlayerIndex> handler);

		protected void setStorageDevice(PlayerIndex who, IStorageDevice device)
		{
			lock (devices)
			{
				devices[who] = device;
			}
		}

		public bool PlayerStorageDeviceReady(PlayerIndex who)
		{
			IStorageDevice device = GetStorageDevice(who);
			return device != null && device.IsConnected;
		}

		private IStorageDevice GetStorageDevice(PlayerIndex who)
		{
			IStorageDevice device;
			lock (devices)
			{
				devices.TryGetValue(who, out device);
			}
			return device;
		}

		public void Post(MachineIOOperation operation, object parameters, Action<object, Exception> onComplete = null)
		{
			TaskManager.Instance.Post(delegate(object p, Future<string> debugInfo)
			{
				IStorageFile container = SupportsMachineStorage ? OpenMachineStorage() : null;
				try
				{
					operation(container, p);
				}
				finally
				{
					if (container != null)
					{
						container.Dispose();
					}
				}
			}, parameters, onComplete);
		}

		/// <summary>
		/// The player's device is looked up when the operation runs, so a device chosen after
		/// posting is still used.
		/// </summary>
		public void Post(PlayerIndex who, PlayerIOOperation operation, object parameters, Action<object, Exception> onComplete = null)
		{
			TaskManager.Instance.Post(delegate(object p, Future<string> debugInfo)
			{
				IStorageDevice device = GetStorageDevice(who);
				IPlayerStorageFile container = (device != null && device.IsConnected) ? device.OpenContainer() : null;
				try
				{
					operation(container, p, debugInfo);
				}
				finally
				{
					if (container != null)
					{
						container.Dispose();
					}
				}
			}, parameters, onComplete);
		}

		public virtual void Dispose()
		{
			lock (devices)
			{
				devices.Clear();
			}
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
