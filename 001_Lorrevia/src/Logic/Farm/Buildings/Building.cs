/*
 * Implements the interactive farm building as a state machine that Tick and Work advance. It
 * decides when the building can be harvested, sell or exchange goods, refill a player's fuel,
 * refill an adjacent animal field's feeder, or keep a paid farmhand. The constructor picks the
 * starting state from the definition's interaction. CanInteract and Work share one path: with
 * performWork false it only validates, and with true it applies payments, rewards and state
 * changes. waitTimeElapsed counts up toward InteractionInterval for most interactions, but for a
 * farmhand it counts down the remaining paid time. Fields specific to an interaction are saved
 * after the base fields in both JSON and binary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.Buildings
{
	public class Building : BaseBuilding
	{
		/// <summary>
		/// States are saved as their integer value, so reordering members changes how existing
		/// saves load; Autofinished is another name for Waiting with the same value.
		/// </summary>
		public enum BuildingState
		{
			Waiting,
			Ready,
			FuelWaiting,
			FuelReady,
			Farmhand,
			Autofinished = Waiting,
		}

		private const string JSON_STATE = "BuildingState";
		private const string JSON_WAITTIMEELAPSED = "BuildingWaitTime";
		
		private const string JSON_FUELPROGRESS = "FuelProgress";
		private const string JSON_TELEPORTINDEX = "TeleportIndex";
		
		private const string JSON_ANIMALFIELDID = "AnimalFieldId";

		private const string JSON_FARMHANDRANDOM = "FarmhandRandom";
		
		
		private BuildingState state;
		/// <summary>
		/// For most interactions these are ticks since the last use, counted up by Tick; for
		/// Farmhand they are the remaining paid ticks, which Tick counts down.
		/// </summary>
		private uint waitTimeElapsed;
		/// <summary>
		/// Fuel stored in a refuel depot: Tick raises it up to FuelCapacity and Work lowers it by
		/// the amount given out.
		/// </summary>
		private float fuelProgress;
		private uint teleportIndex;
		/// <summary>
		/// The farm generator's seed captured when a farmhand building is constructed, then saved
		/// and restored.
		/// </summary>
		private long farmhandRandom;

		private FarmhandScript farmhand;

		#region Properties

		public event Action<BuildingState> OnStateChange;
		/// <summary>
		/// Raises OnStateChange with the new value before storing it, and only when the value
		/// differs; direct writes to the field in the constructor, the loaders and the Farmhand
		/// payment raise no event.
		/// </summary>
		public BuildingState State
		{
			get { return state; }
			protected set
			{
				if (state != value && OnStateChange != null)
					OnStateChange(value);
				
				state = value;
			}
		}

		/// <summary>
		/// Hides the base Definition with a cast, and gives null if the stored definition is not a
		/// BuildingDefinition.
		/// </summary>
		public BuildingDefinition Definition { get { return definition as BuildingDefinition; } }

		public PlayerPermissions RequiredPermissions
		{
			get
			{
				switch (Definition.Interaction)
				{
					case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
					case BuildingDefinition.BuildingInteractions.SellGold:
						return PlayerPermissions.Full;
					case BuildingDefinition.BuildingInteractions.Feeder:
					case BuildingDefinition.BuildingInteractions.PurchaseResources:
						return PlayerPermissions.Plant;
					case BuildingDefinition.BuildingInteractions.Teleport:
						return PlayerPermissions.None;
					case BuildingDefinition.BuildingInteractions.Farmhand:
						return PlayerPermissions.Build;
					default:
						return PlayerPermissions.Harvest;

				}
			}
		}

		public float WaitProgress
		{
			get
			{
				// Farmhand time can reach four intervals, so with an interval of 100 and 250 ticks
				// left this gives 0.625.
				if (Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
					return waitTimeElapsed / (4f * Definition.InteractionInterval);
				
				// An interval of 0 means there is no wait, so the building reports full progress.
				if (Definition.InteractionInterval > 0)
					return waitTimeElapsed / (float) Definition.InteractionInterval;
				
				return 1;
			}
		}

		public uint RemainingTime
		{
			get
			{
				// For Farmhand the field is already a countdown; other interactions subtract the
				// elapsed ticks from the interval.
				if (Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
					return waitTimeElapsed;
				
				return Definition.InteractionInterval - waitTimeElapsed;
			}
		}

		public uint TeleportIndex { get { return teleportIndex; }}

		public long FarmhandRandom { get { return farmhandRandom; } }

		#endregion
		
		#region Methods

		public event Action OnHarvest;

		public Building(FarmData data, BuildingDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id) : base(data, definition, topLeftTile, floorHeight, rotation, id)
		{
			// Each interaction chooses its starting state; PeriodicHarvest starts Waiting with
			// nothing elapsed, so it needs one full interval before the first harvest.
			if (definition.Interaction == BuildingDefinition.BuildingInteractions.PeriodicHarvest)
			{
				this.waitTimeElapsed = 0;
				this.state = BuildingState.Waiting;
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.RefillFuel)
			{
				// A new depot starts full and Ready to refuel.
				this.fuelProgress = Definition.FuelCapacity;
				this.state = BuildingState.FuelReady;
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport)
			{
				this.state = BuildingState.Ready;
				// Each teleport takes the next index from the farm when it is placed.
				this.teleportIndex = farmData.GetNextTeleportIndex();
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.Feeder)
			{
				this.state = BuildingState.Ready;
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
			{
				this.state = BuildingState.Farmhand;
				// Stores the current seed, then draws and discards one value so the generator
				// moves on.
				this.farmhandRandom = data.FarmRandom.CurrentSeed;
				data.FarmRandom.NextUInt();
				// A new farmhand starts with one interval of paid time.
				this.waitTimeElapsed = Definition.InteractionInterval;
			}
			else
			{
				// Starting with the full interval elapsed leaves RemainingTime at 0 and the
				// building Ready.
				this.waitTimeElapsed = Definition.InteractionInterval;
				this.state = BuildingState.Ready;
			}

			// Recycling in Work reverses this with DecreaseResourceCapacity.
			farmData.IncreaseResourceCapacity(Definition.Storage);
		}
		
		public Building(FarmData data) : base(data)
		{
			
		}

		/// <summary>
		/// This is the only place the farmhand object is created; Removed and Reposition skip it
		/// while it is null.
		/// </summary>
		public void LoadFarmhand()
		{
			if (Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
			{
				farmhand = StageScript.Instance.LoadFarmhand(this);
			}

		}
		
		public bool ShowInteractTileIcon
		{
			get
			{
				if (Definition.Interaction == BuildingDefinition.BuildingInteractions.RefillFuel)
				{
					// A depot shows its icon only while the local player's fuel is below full;
					// every other interaction always shows it.
					return StageScript.Instance.LocalPlayer.FuelProgress < 1;
				}

				return true;
			}
		}

		public bool CanInteract(PlayerScript player, out FailedActionReason failReason)
		{
			// Teleport is always allowed. SellGold checks only the permission and a nonzero gold
			// nugget stock, because Work's SellGold path needs encoded sale data. All other
			// interactions do a dry run of Work.
			switch (Definition.Interaction)
			{
				case BuildingDefinition.BuildingInteractions.Teleport:
					failReason = FailedActionReason.None;
					return true;
				case BuildingDefinition.BuildingInteractions.SellGold:
                    if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
                        return false;
                    if (farmData.GetResource(FarmResourceType.GoldNugget).Amount == 0)
                    {
                        failReason = FailedActionReason.NotEnoughResources;
                        return false;
                    }
                    return true;
				default:
					return Work(player, false, WorkType.Harvest, out failReason);
			}
		}
		
		public FarmMoney InteractionMoney(PlayerScript player)
		{
			// Gives the price shown for an interaction: refuelling costs nothing, a feeder costs
			// whatever the adjacent animal field asks, and every other interaction costs the
			// definition's money.
			switch (Definition.Interaction)
			{
				case BuildingDefinition.BuildingInteractions.RefillFuel:
					return default(FarmMoney);
				case BuildingDefinition.BuildingInteractions.Feeder:
					// Each read of Feeder_AnimalField scans again, and Feeder_InteractionMoney
					// reads it once more.
					AnimalField field = Feeder_AnimalField;
					if (field == null)
						return default(FarmMoney);
					
					FarmMoney money;
					FarmResource? resources;
					uint xp;
					FailedActionReason failReason;
					Feeder_InteractionMoney(player, out money, out resources, out xp, out failReason);
					return money;
			}
			return Definition.InteractionMoney;
		}

		public float ResourceProgress
		{
			get
			{
				switch (Definition.Interaction)
				{
					case BuildingDefinition.BuildingInteractions.SellResources:
					case BuildingDefinition.BuildingInteractions.ExchangeResources:
						// Only the first entry is measured, capped at 1: with a price of 10 and 4
						// held this gives 0.4, and with 15 held it gives 1.
						FarmResource price = Definition.ResourceVariation[0];
						long current = farmData.GetResource(price.Type).Amount;
						return Math.Min(current, price.Amount) / (float)price.Amount;
					case BuildingDefinition.BuildingInteractions.RefillFuel:
						return fuelProgress / Definition.FuelCapacity;
				}

				return 0;
			}
		}

		/// <summary>
		/// With performWork false every check runs but nothing changes, which is how CanInteract
		/// uses it. For SellGold the rotation argument carries the encoded sale from
		/// EncodeSellGoldData.
		/// </summary>
		public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
		{
			switch (workType)
			{
				case WorkType.Harvest:
					// Waiting and FuelWaiting block every harvest-type interaction; Teleport has
					// no case below and goes straight to the shared post-step.
					if (state != BuildingState.Ready && state != BuildingState.FuelReady && state != BuildingState.Farmhand)
					{
						failReason = FailedActionReason.BuildingNotReady;
						return false;
					}

					switch (Definition.Interaction)
					{
						case BuildingDefinition.BuildingInteractions.PeriodicHarvest:
							// Pays out money, resources, xp and one unit of effort, and reports
							// them at the building's position.
							if (performWork)
							{
								farmData.EarnMoney(Definition.InteractionMoney, player);
								farmData.EarnResources(Definition.ResourceVariation);
								uint xp = farmData.EarnXp(Definition.InteractionXp, player);
								if (player != null)
									player.EarnEffort(1);

								farmData.ActionPerformed(WorldPosition, xp, Definition.InteractionMoney, Definition.ResourceVariation);
								
								if (Definition.InteractionInterval > 0)
								{
									State = BuildingState.Waiting;
									this.waitTimeElapsed = 0;
								}
							}
							break;
						case BuildingDefinition.BuildingInteractions.PurchaseResources:
							if (!farmData.CheckPermissions(player, PlayerPermissions.Plant, out failReason))
								return false;
							
							if (!farmData.CanPay(Definition.InteractionMoney, out failReason))
								return false;
							
							// Cost and storage room are both checked before anything is paid, so a
							// purchase fails without charging if the resources cannot be taken in.
							if (!farmData.CanEarnResources(Definition.ResourceVariation, out failReason))
								return false;

							if (performWork)
							{
								farmData.TryBuy(Definition.InteractionMoney, player);
								farmData.EarnResources(Definition.ResourceVariation);
								uint xpReward = farmData.EarnXp(Definition.InteractionXp, player, false);
								// Money spent is reported as a negative amount.
								farmData.ActionPerformed(WorldPosition, xpReward, -Definition.InteractionMoney, Definition.ResourceVariation);
							}
							break;
						case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
							if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
								return false;
							if (!farmData.CanPay(Definition.InteractionMoney, out failReason))
								return false;
							if (performWork)
							{
								farmData.TryBuy(Definition.InteractionMoney, player);
								farmData.EarnMoney(Definition.InteractionMoney2, player);
								uint xp = farmData.EarnXp(Definition.InteractionXp, player, false);
                                // Reports the net change: the second currency received minus the
                                // first paid.
                                farmData.ActionPerformed(WorldPosition, xp, -Definition.InteractionMoney + Definition.InteractionMoney2);
                            }
							break;
						case BuildingDefinition.BuildingInteractions.ExchangeResources:
							if (!farmData.CheckPermissions(player, PlayerPermissions.Plant, out failReason))
								return false;
							// Only ResourceVariation[0] is paid and only [1] is received, so the
							// definition needs at least two entries.
							if (!farmData.HasResources(Definition.ResourceVariation[0], out failReason))
								return false;
							if (performWork)
							{
								farmData.EarnMoney(Definition.InteractionMoney, player);
								farmData.PayResources(Definition.ResourceVariation[0]);
								farmData.EarnResources(Definition.ResourceVariation[1]);
								uint xp = farmData.EarnXp(Definition.InteractionXp, player, false);
                                List<FarmResource> resources = new List<FarmResource>(2);
                                // The paid resource is reported with a negated amount next to the
                                // received one.
                                resources.Add(new FarmResource(Definition.ResourceVariation[0].Type, -Definition.ResourceVariation[0].Amount));
                                resources.Add(Definition.ResourceVariation[1]);

                                farmData.ActionPerformed(WorldPosition, xp, Definition.InteractionMoney, resources);
                            }
							break;
                        case BuildingDefinition.BuildingInteractions.RefillFuel:
							if (player == null)
							{
								failReason = FailedActionReason.NoTile;
								return false;
							}
							if (!player.CanGetFuel(out failReason))
								return false;

							// With 50 fuel needed, 30 in the depot and a minimum charge of 20, the
							// refill is allowed and gives 30; with only 10 in the depot it is
							// refused. If the depot covers the full need, the minimum charge does
							// not apply.
							uint neededFuel = player.MaxFuel - player.Fuel;
							uint canPay = (uint) fuelProgress;
							if (canPay < neededFuel && canPay < GameGlobals.FuelDepot_MinFuelCharge)
							{
								failReason = FailedActionReason.NotEnoughResources;
								return false;
							}
							// Catches a player who needs no fuel while the depot is empty, which
							// the previous check lets through because 0 < 0 is false.
							if (canPay == 0)
							{
								failReason = FailedActionReason.NotEnoughResources;
								return false;
							}
							if (performWork)
							{
								uint fuelAmount = Math.Min(canPay, neededFuel);
								player.FillFuel(fuelAmount);
								// The fractional part of fuelProgress stays in the depot, since
								// only whole units from the truncated canPay are given out.
								fuelProgress -= fuelAmount;
							}
							break;
						case BuildingDefinition.BuildingInteractions.SellResources:
							if (!farmData.CheckPermissions(player, PlayerPermissions.Plant, out failReason))
								return false;
							
							if (!farmData.HasResources(Definition.ResourceVariation, out failReason))
								return false;

							if (performWork)
							{
								farmData.PayResources(Definition.ResourceVariation);
								farmData.EarnMoney(Definition.InteractionMoney, player);
								uint xp = farmData.EarnXp(Definition.InteractionXp, player, false);
								farmData.ActionPerformed(WorldPosition, xp, Definition.InteractionMoney, Definition.ResourceVariation, true);
							}
                            break;
						case BuildingDefinition.BuildingInteractions.Feeder:
							if (!farmData.CheckPermissions(player, PlayerPermissions.Plant, out failReason))
								return false;

							// Only animal fields on tiles bordering the footprint count; with none
							// nearby the feeder is not permitted.
							AnimalField field = LookForNearbyAnimalField();
							if (field == null)
							{
								failReason = FailedActionReason.NotPermitted;
								return false;
							}
							
							FarmMoney price;
							FarmResource? feederResources;
							uint feederXp;
							if (!Feeder_InteractionMoney(player, out price, out feederResources, out feederXp, out failReason))
								return false;
							if (!farmData.CanPay(price, out failReason))
								return false;
							if (feederResources != null && !farmData.HasResources(feederResources.Value, out failReason))
								return false;
							
							if (performWork)
							{
								// Refilling runs before any payment, so when it fails no money or
								// resources are taken.
								if (!field.FeederRefill(Definition.FeederCapacity, out failReason))
									return false;

								farmData.TryBuy(price, player);

								if (feederResources != null)
									farmData.PayResources(feederResources.Value);
								
								farmData.EarnXp(feederXp, player, false);
								
								if (feederResources != null)
									farmData.ActionPerformed(WorldPosition, feederXp, -price, feederResources.Value, true);
								else
									farmData.ActionPerformed(WorldPosition, feederXp, -price);
							}
							
							
							break;
						case BuildingDefinition.BuildingInteractions.Farmhand:
							if (!farmData.CheckPermissions(player, PlayerPermissions.Build, out failReason))
								return false;

							if (!farmData.CanPay(Definition.InteractionMoney, out failReason))
								return false;

							// Paid time is capped at four intervals: with an interval of 100,
							// payment is refused once more than 300 ticks remain.
							if (state == BuildingState.Farmhand && waitTimeElapsed > Definition.InteractionInterval * 3)
							{
								failReason = FailedActionReason.BuildingNotReady;
								return false;
							}
							
							if (performWork)
							{
								farmData.TryBuy(Definition.InteractionMoney, player);
								uint xp = farmData.EarnXp(Definition.InteractionXp, player, false);
								
								farmData.ActionPerformed(WorldPosition, xp, -Definition.InteractionMoney);
								// Written to the field directly, so no state event fires here, and
								// the shared step below then sets the same state.
								state = BuildingState.Farmhand;
							}
							break;
                        case BuildingDefinition.BuildingInteractions.SellGold:
                            if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
                                return false;
                            GoldExchangeData exchangeData;
                            int numberOfItems;
                            // Unpacks the count and exchange data from the rotation argument, and
                            // treats the call as a success only if failReason comes back None.
                            DecodeSellGoldData(rotation, out exchangeData, out numberOfItems);
                            farmData.PerformGoldExchange(StageScript.Instance.LocalPlayer, this, performWork, exchangeData, numberOfItems, out failReason);
                            if (failReason != FailedActionReason.None)
                                return false;
                            break;
					}

					// A shared step after every successful performed harvest-type interaction, run
					// only when the definition has a nonzero interval.
					if (performWork && Definition.InteractionInterval > 0)
					{
						switch (Definition.Interaction)
						{
							case BuildingDefinition.BuildingInteractions.RefillFuel:
								waitTimeElapsed = 0;
								State = BuildingState.FuelWaiting;
								break;
							case BuildingDefinition.BuildingInteractions.Farmhand:
								// Adds time instead of resetting it: 80 ticks left plus an
								// interval of 100 gives 180.
								waitTimeElapsed += Definition.InteractionInterval;
								State = BuildingState.Farmhand;
								break;
							default:
								waitTimeElapsed = 0;
								State = BuildingState.Waiting;
								break;
						}

						// OnHarvest fires only inside this block, so interactions with an interval
						// of 0 never raise it.
						if (OnHarvest != null)
							OnHarvest();
					}
					failReason = FailedActionReason.None;
					
					return true;
				case WorkType.Recycle:
					// Recycling refunds money, removes the storage capacity this building added,
					// takes it off the farm and reports the refund; it has no checks and always
					// returns true.
					if (performWork)
					{
						FarmMoney money = farmData.GetRecycleMoney(Definition);
						farmData.EarnMoney(money, player);
						farmData.DecreaseResourceCapacity(Definition.Storage);
						farmData.RemoveBuilding(this);
						farmData.ActionPerformed(WorldPosition, 0, money);
					}
					
					failReason = FailedActionReason.None;
					return true;
			}
			// Any other work type fails, with no reason set.
			failReason = FailedActionReason.None;
			return false;
		}

		/// <summary>
		/// Returns false with a zero price, no resources and AnimalNotReady when no adjacent animal
		/// field exists; otherwise the field computes the price for this feeder's capacity.
		/// </summary>
		public bool Feeder_InteractionMoney(PlayerScript player, out FarmMoney price, out FarmResource? resources, out uint xp, out FailedActionReason failReason)
		{
			AnimalField field = Feeder_AnimalField;
			if (field == null)
			{
				failReason = FailedActionReason.AnimalNotReady;
				price = FarmMoney.zero;
				resources = null;
				xp = 0;
				return false;
			}
			
			return field.GetFeederRefillPrice(Definition.FeederCapacity, out price, out resources, out xp, out failReason);
		}

		public AnimalField Feeder_AnimalField => LookForNearbyAnimalField();

		/// <summary>
		/// Scans the tiles one step outside the top and bottom edges first, then the left and right
		/// edges only if nothing was found, and returns the first animal field hit. Diagonal corner
		/// tiles are never checked.
		/// </summary>
		private AnimalField LookForNearbyAnimalField()
		{
			FarmTileId topLeft, bottomRight;
			FarmData.GetBuildingBounds(definition, topLeftTile, rotation, out topLeft, out bottomRight);

			AnimalField foundAnimal = null;
			for (int i = topLeft._TileX; i <= bottomRight._TileX; i++)
			{
				if (CheckAnimalTile(new FarmTileId(new Int2(i, topLeft._TileY)) + Int2.Down, out foundAnimal))
					break;
				if (CheckAnimalTile(new FarmTileId(new Int2(i, bottomRight._TileY)) + Int2.Up, out foundAnimal))
					break;
			}
			
			if (foundAnimal == null)
				for (int i = topLeft._TileY; i <= bottomRight._TileY; i++)
				{
					if (CheckAnimalTile(new FarmTileId(new Int2(topLeft._TileX, i)) + Int2.Left, out foundAnimal))
						break;
					if (CheckAnimalTile(new FarmTileId(new Int2(bottomRight._TileX, i)) + Int2.Right, out foundAnimal))
						break;
				}

			return foundAnimal;
		}

		/// <summary>
		/// A missing tile, an empty tile or non-Animal contents all give false with a null field.
		/// </summary>
		private bool CheckAnimalTile(FarmTileId farmTile, out AnimalField foundAnimal)
		{
			foundAnimal = null;
			FarmTile tile = farmData.GetTile(farmTile);
			if (tile == null || tile.IsEmpty)
				return false;
			if (tile.Contents.Category != FarmTileContentsType.Animal)
				return false;
			
			AnimalFieldContents animalField = tile.Contents as AnimalFieldContents;
			foundAnimal = animalField.Field;
			return true;
		}

		public FarmhandScript Farmhand => farmhand;

        /// <summary>
        /// The count fills the low 16 bits and the exchange data the high 16 bits: 3 items with
        /// data 5 give 3 + (5 &lt;&lt; 16) = 327683.
        /// </summary>
        public int EncodeSellGoldData(GoldExchangeData exchangeData, int numberOfItems)
        {
            short left = (short)numberOfItems;
            short right = exchangeData.EncodeToShort();
            return left + (right << 16);
        }

        public void DecodeSellGoldData(int value, out GoldExchangeData exchangeData, out int numberOfItems)
        {
            // Masks out the low half for the count, then shifts the high half down and narrows it
            // back to the exchange data's short.
            short left = (short)(value & 0xFFFF);
            short right = (short)((value & 0xFFFF0000L) >> 16);
            exchangeData = GoldExchangeData.DecodeFromShort(right);
            numberOfItems = left;
        }

		#endregion

		#region Save/Load

		/// <summary>
		/// State and wait time are always saved; fuel, teleport index or farmhand seed are added
		/// only for the matching interaction.
		/// </summary>
		public override JObject ToJson()
		{
			JObject jobj = base.ToJson();
			jobj.Add(JSON_STATE, (int)state);
			jobj.Add(JSON_WAITTIMEELAPSED, GameMath.UIntToString(waitTimeElapsed));
			
			switch (Definition.Interaction)
			{
				case BuildingDefinition.BuildingInteractions.RefillFuel:
					jobj.Add(JSON_FUELPROGRESS, GameMath.FloatToString(fuelProgress));
					break;
				case BuildingDefinition.BuildingInteractions.Teleport:
					jobj.Add(JSON_TELEPORTINDEX, GameMath.UIntToString(teleportIndex));
					break;
				case BuildingDefinition.BuildingInteractions.Farmhand:
					jobj.Add(JSON_FARMHANDRANDOM, farmhandRandom);
					break;
			}

			return jobj;
		}
		
		/// <summary>
		/// The base has already resolved the definition, which must succeed before
		/// Definition.Interaction chooses the extra field to read.
		/// </summary>
		public override bool FromJson(JObject json)
		{
			if (!base.FromJson(json))
				return false;
			
			state = (BuildingState)json.ParseIntAttribute(JSON_STATE, 0);
			waitTimeElapsed = json.ParseUIntAttribute(JSON_WAITTIMEELAPSED, 0);

			switch (Definition.Interaction)
			{
				case BuildingDefinition.BuildingInteractions.RefillFuel:
					fuelProgress = json.ParseFloatAttribute(JSON_FUELPROGRESS, 0);
					break;
				case BuildingDefinition.BuildingInteractions.Teleport:
					teleportIndex = json.ParseUIntAttribute(JSON_TELEPORTINDEX, 0);
					break;
				case BuildingDefinition.BuildingInteractions.Farmhand:
					farmhandRandom = json.ParseLongAttribute(JSON_FARMHANDRANDOM, 0);
					break;
			}

			return true;
		}
		
		/// <summary>
		/// Must match FromBinary's order: base fields, state byte, wait time, then the optional
		/// field.
		/// </summary>
		public override void ToBinary(BinaryWriter writer)
		{
			base.ToBinary(writer);
			writer.Write((byte)state);
			writer.Write(waitTimeElapsed);
			switch (Definition.Interaction)
			{
				case BuildingDefinition.BuildingInteractions.RefillFuel:
					writer.Write(fuelProgress);
					break;
				case BuildingDefinition.BuildingInteractions.Teleport:
					// Stored in two bytes, so only teleport indices up to 65535 survive a binary
					// round trip.
					writer.Write((ushort) teleportIndex);
					break;
				case BuildingDefinition.BuildingInteractions.Farmhand:
					writer.Write(farmhandRandom);
					break;
			}
		}
		
		public override void FromBinary(BinaryReader reader)
		{
			base.FromBinary(reader);
			state = (BuildingState)reader.ReadByte();
			waitTimeElapsed = reader.ReadUInt32();
			
			switch (Definition.Interaction)
			{
				case BuildingDefinition.BuildingInteractions.RefillFuel:
					fuelProgress = reader.ReadSingle();
					break;
				case BuildingDefinition.BuildingInteractions.Teleport:
					teleportIndex = reader.ReadUInt16();
					break;
				case BuildingDefinition.BuildingInteractions.Farmhand:
					farmhandRandom = reader.ReadInt64();
					break;
			}
		}

		#endregion

		
		#region Settlers

		public override BaseBuildingTileContents CreateTile(FarmTile tile)
		{
			return new BuildingTileContents(this, tile);
		}

		/// <summary>
		/// Ready and any state not listed do nothing. Counting states move to their next state as
		/// soon as the count reaches the interval, and a depot keeps refilling while FuelReady or
		/// FuelWaiting.
		/// </summary>
		public override void Tick(uint ticksPassed)
		{
			switch (state)
			{
				case BuildingState.Waiting:
					waitTimeElapsed += ticksPassed;
					if (waitTimeElapsed >= Definition.InteractionInterval)
					{
						State = BuildingState.Ready;
					}
					
					break;
				case BuildingState.FuelReady:
					fuelProgress = Math.Min(fuelProgress + ticksPassed * Definition.FuelRefillRate, Definition.FuelCapacity);
					break;
				
				case BuildingState.FuelWaiting:
					fuelProgress = Math.Min(fuelProgress + ticksPassed * Definition.FuelRefillRate, Definition.FuelCapacity);	
					waitTimeElapsed += ticksPassed;
					if (waitTimeElapsed >= Definition.InteractionInterval)
					{
						State = BuildingState.FuelReady;
					}
					
					break;
				case BuildingState.Farmhand:
					// A farmhand ignores any single tick step of 10 or more, so its paid time runs
					// down only with small steps.
					if (ticksPassed >= 10)
						return;

					// A countdown that would reach or pass zero is clamped to 0, and the building
					// becomes Ready, which Work accepts for a new payment.
					if (waitTimeElapsed <= ticksPassed)
					{
						waitTimeElapsed = 0;
						State = BuildingState.Ready;
					}
					else
						waitTimeElapsed -= ticksPassed;
					
					break;
			}
		}

		/// <summary>
		/// Raises OnRemoved through the base before destroying any loaded farmhand.
		/// </summary>
		public override void Removed()
		{
			base.Removed();
			if (Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand && farmhand != null)
			{
				farmhand.Destroy();
			}
		}

		public bool IsFarmhandPaid => state == BuildingState.Farmhand;

		/// <summary>
		/// Moves the building first, then sends a loaded farmhand back to it.
		/// </summary>
		public override void Reposition(FarmTile topLeftTile, int rotation)
		{
			base.Reposition(topLeftTile, rotation);
			if (Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand && farmhand != null)
			{
				farmhand.ReturnToBase();
			}
		}

		#endregion

	}
}
