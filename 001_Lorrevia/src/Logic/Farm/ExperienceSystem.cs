/*
 * Tracks a level that starts at 1 and the experience gathered toward the next level. A
 * caller-supplied function maps each level to the experience it needs, and a cap of 0 means there
 * is no cap. At runtime, Earn raises the level and carries leftover experience across several
 * levels in one call. The whole state is two numbers, written and read in the same order by the
 * JSON, binary, network and XML pairs. Each static reader builds a fresh instance with the
 * function and cap it is given.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia.Utils;
using System.Xml.Linq;

namespace Logic.Farm
{
	public class Experience
	{
		public const string JSON_LEVEL = "Level";
		public const string JSON_PROGRESS = "Progress";

		private uint levelProgress;
		private uint levelCap;
		private Func<UInt32, UInt32> experienceFunction;
		private uint level = 1;

		public Experience( Func<uint, uint> experienceFunction, uint levelCap = 0 )
		{
			levelProgress = 0;
			level = 1;
			this.levelCap = levelCap;
			this.experienceFunction = experienceFunction;
		}

		public uint Level
		{
			get { return level; }
		}

		public float Progress
		{
			get
			{
				if( levelCap == 0 || level < levelCap )
				{
					return levelProgress / (float)experienceFunction.Invoke( level );
				}
				else
				{
					return 1;
				}
			}
		}

		public uint ExperienceToNextLevel
		{
			get
			{
				if(levelCap == 0 || level < levelCap)
				{
					uint requirementForLevel = experienceFunction.Invoke( level );
					// Math.Min stops the unsigned subtraction from wrapping when progress already
					// exceeds the requirement, so the result is 0 instead.
					return requirementForLevel - Math.Min( requirementForLevel, levelProgress );
				}
				else
				{
					return 0;
				}
			}
		}

		public bool Earn( UInt32 experienceIncrease )
		{
			// Experience is added before the cap test, so at the cap it still piles up in
			// levelProgress without changing the level.
			levelProgress += experienceIncrease;

			bool hasLeveledUp = false;

			if( levelCap == 0 || level < levelCap )
			{
				var requirementForLevel = experienceFunction.Invoke( level );
				// Example with a requirement of 100 × level, at level 1, earning 250: 250 ≥ 100
				// leaves 150 at level 2, whose requirement of 200 ends the loop, and the call
				// returns true.
				while( (levelCap == 0 || level < levelCap) && levelProgress >= requirementForLevel )
				{
					levelProgress -= requirementForLevel;
					level++;
					// When the cap is reached the requirement is not refreshed; the cap test ends
					// the loop, and the leftover stays in levelProgress.
					if( levelCap == 0 || level < levelCap )
						requirementForLevel = experienceFunction.Invoke( level );
					hasLeveledUp = true;
				}
			}

			return hasLeveledUp;
		}

		public void Reset()
		{
			level = 1;
			levelProgress = 0;
		}

		public JObject ToJson()
		{
			JObject json = new JObject();

			json.Add( JSON_LEVEL, level );
			json.Add( JSON_PROGRESS, levelProgress );

			return json;
		}

		public void ToBinary( System.IO.BinaryWriter writer )
		{
			writer.Write( level );
			writer.Write( levelProgress );
		}

		public void ToBinary( NetworkWriter writer )
		{
			writer.Write( level );
			writer.Write( levelProgress );
		}

		public static Experience FromJson( JObject json, Func<UInt32, UInt32> experienceFunction, uint levelCap = 0 )
		{
			Experience experience = new Experience( experienceFunction, levelCap );

			// Missing attributes fall back to level 1 and no progress; only the level is clamped
			// to the cap, and progress is kept as read.
			experience.level = json.ParseUIntAttribute( JSON_LEVEL, 1 );
			experience.levelProgress = json.ParseUIntAttribute( JSON_PROGRESS, 0 );

			if( levelCap != 0 )
			{
				experience.level = Math.Min( experience.level, levelCap );
			}

			return experience;
		}

		/// <summary>
		/// Use this when changing the level cap of an existing table
		/// </summary>
		public static Experience FromJson_ReadaptLevelCap( JObject json, Func<UInt32, UInt32> oldExperienceFunction, Func<UInt32, UInt32> experienceFunction, uint levelCap = 0 )
		{
			Experience experience = new Experience( experienceFunction, levelCap );

			experience.level = json.ParseUIntAttribute( JSON_LEVEL, 1 );
			experience.levelProgress = json.ParseUIntAttribute( JSON_PROGRESS, 0 );

			long exp = experience.levelProgress;
			// Converts the saved state into a total under the old curve by adding the old
			// requirement of every level below the saved one, down to 0. With 10 per level, level
			// 3 and progress 5 give 5 + 10 + 10 + 10 = 35.
			for( int i = ((int)experience.level - 1); i >= 0; i-- )
			{
				exp += oldExperienceFunction.Invoke( (UInt32)i );
			}

			// Starting from level 0 lets Earn replay that total against the new function and cap.
			experience.level = 0;
			experience.levelProgress = 0;
			experience.Earn( (uint)exp );


			if( levelCap != 0 )
			{
				experience.level = Math.Min( experience.level, levelCap );
			}

			return experience;
		}


		public static Experience FromBinary( System.IO.BinaryReader reader, Func<uint, uint> experienceFunction, uint levelCap = 0 )
		{
			Experience experience = new Experience( experienceFunction, levelCap );
			// Level and progress are read in the order ToBinary writes them, with no clamp to the
			// cap.
			experience.level = reader.ReadUInt32();
			experience.levelProgress = reader.ReadUInt32();
			return experience;
		}

		public static Experience FromBinary( NetworkReader reader, Func<uint, uint> experienceFunction, uint levelCap = 0 )
		{
			Experience experience = new Experience( experienceFunction, levelCap );
			experience.level = reader.ReadUInt32();
			experience.levelProgress = reader.ReadUInt32();
			return experience;
		}

		public void ToXml( XElement xe )
		{
			xe.SetUIntAttribute( JSON_LEVEL, level );
			xe.SetUIntAttribute( JSON_PROGRESS, levelProgress );
		}

		public static Experience FromXml( XElement xe, Func<uint, uint> experienceFunction, uint levelCap )
		{
			Experience experience = new Experience( experienceFunction, levelCap );

			experience.level = xe.ParseUIntAttribute( JSON_LEVEL );
			experience.levelProgress = xe.ParseUIntAttribute( JSON_PROGRESS );

			if( levelCap != 0 && experience.level > levelCap ) experience.level = levelCap;

			return experience;
		}
	}
}
