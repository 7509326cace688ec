using System;
using Game;
using Logic.Farm;

namespace Logic.Mode
{
	/// <summary>
	/// Exposes level and money read-only; derived classes assign the protected fields and implement
	/// farm loading.
	/// </summary>
	public abstract class FarmHeader
	{
		public uint Level
		{
			get
			{
				return this.level;
			}
		}

		public FarmMoney Money
		{
			get
			{
				return this.money;
			}
		}

		/// <summary>
		/// Returns FarmData and also takes a callback receiving FarmData and a flag;
		/// implementations decide when it runs.
		/// </summary>
		public abstract FarmData LoadFarm(Action<FarmData, bool> onFarmLoaded);

		public abstract FarmhandSelection FarmhandSelection { get; }

		protected uint level;

		protected FarmMoney money;
	}
}
