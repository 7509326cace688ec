using Lorrevia.GameUtils.Mode;

namespace Logic.Mode
{
	/// <summary>
	/// One visit to a farm: PrepareStage lists the farm and the players the stage loads.
	/// Internal, like the StageParameters it hands out.
	/// </summary>
	class FarmWithFriendsGameRound : GameRound<FarmWithFriendsGameData>
	{
		private StageParameters stageParameters;
		private StageScript stage;

		public FarmWithFriendsGameRound(FarmWithFriendsGameData gameData) : base(gameData)
		{
		}

		public StageParameters StageParameters
		{
			get { return stageParameters; }
		}

		/// <summary>
		/// A joined farm brings the players already there; then comes the main player, who owns a
		/// local farm and starts where the owner was last saved. A dedicated server plays no one.
		/// </summary>
		public override void PrepareStage()
		{
			stageParameters = new StageParameters();
			stageParameters.Farm = gameData.Farm;

			LocalFarmHeader localFarm = gameData.Farm as LocalFarmHeader;
			RemoteFarmHeader remoteFarm = gameData.Farm as RemoteFarmHeader;
			if (remoteFarm != null)
			{
				foreach (RemotePlayerSpawnData spawnData in remoteFarm.SpawnData)
				{
					stageParameters.AddSelection(spawnData.CreateSelection());
				}
			}
			if (GameInit.Instance.DedicatedServer)
			{
				return;
			}

			byte slot = gameData.IsOnline ? MilkNetworkManager.singleton.LocalSlot : (byte)0;
			PlayerPermissions permissions = localFarm != null ? PlayerPermissions.Owner : remoteFarm.Permissions;
			PlayerSpawnInfo spawnInfo = localFarm != null ? localFarm.GetLocalPlayerSpawnInfo() : remoteFarm.GetLocalPlayerSpawnInfo();
			FarmManager manager = FarmManager.Instance;
			stageParameters.AddSelection(new LocalPlayerSelection(gameData.PlayerIndex, localFarm != null, slot, gameData.Avatar, manager.PlayerExperience, manager.PlayerEffort, permissions, spawnInfo));
		}

		public void SetStage(StageScript stage)
		{
			this.stage = stage;
		}
	}
}
