/*
 * Reads and writes snapshot structs and tile data for Unity's NetworkReader and NetworkWriter.
 * Each read method must take fields in the same order and encoding as its matching write method,
 * because the stream holds only values. Arrays are sent as a ushort count followed by each
 * element; a null array writes a count of 0 and is read back as an empty array. The _A, _B and _C
 * writers emit the same bytes as the unsuffixed writer for their element type.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace Unity
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class GeneratedNetworkCode
	{
		/// <summary>
		/// Reads position, speed, rotation and rotationSpeed in the order the matching writer emits
		/// them; here rotation is a full Quaternion.
		/// </summary>
		public static FarmNetworkedTransform.PlayerSnapshot _ReadPlayerSnapshot_FarmNetworkedTransform(NetworkReader reader)
		{
			var output = new FarmNetworkedTransform.PlayerSnapshot();
			output.position = reader.ReadVector3();
			output.speed = reader.ReadVector3();
			output.rotation = reader.ReadQuaternion();
			output.rotationSpeed = reader.ReadVector3();
			return output;
		}

		/// <summary>
		/// Write side of the reader above; reordering or retyping any field breaks decoding on the
		/// receiving end.
		/// </summary>
		public static void _WritePlayerSnapshot_FarmNetworkedTransform(NetworkWriter writer, FarmNetworkedTransform.PlayerSnapshot value)
		{
			writer.Write(value.position);
			writer.Write(value.speed);
			writer.Write(value.rotation);
			writer.Write(value.rotationSpeed);
		}

		/// <summary>
		/// Farmhand snapshots carry rotation as one float instead of a Quaternion, so this layout
		/// is shorter than the transform snapshot above.
		/// </summary>
		public static NetworkFarmhandTransform.FarmhandSnapshot _ReadFarmhandSnapshot_NetworkFarmhandTransform(NetworkReader reader)
		{
			var output = new NetworkFarmhandTransform.FarmhandSnapshot();
			output.position = reader.ReadVector3();
			output.speed = reader.ReadVector3();
			output.rotation = reader.ReadSingle();
			return output;
		}

		public static void _WriteFarmhandSnapshot_NetworkFarmhandTransform(NetworkWriter writer, NetworkFarmhandTransform.FarmhandSnapshot value)
		{
			writer.Write(value.position);
			writer.Write(value.speed);
			writer.Write(value.rotation);
		}

		/// <summary>
		/// Same layout as the farmhand snapshot: two Vector3 values and one float rotation.
		/// </summary>
		public static NetworkPetTransform.PetSnapshot _ReadPetSnapshot_NetworkPetTransform(NetworkReader reader)
		{
			var output = new NetworkPetTransform.PetSnapshot();
			output.position = reader.ReadVector3();
			output.speed = reader.ReadVector3();
			output.rotation = reader.ReadSingle();
			return output;
		}

		public static void _WritePetSnapshot_NetworkPetTransform(NetworkWriter writer, NetworkPetTransform.PetSnapshot value)
		{
			writer.Write(value.position);
			writer.Write(value.speed);
			writer.Write(value.rotation);
		}

		/// <summary>
		/// Appends the running and vehicle booleans after the float rotation; the writer below
		/// keeps that same order.
		/// </summary>
		public static NetworkPlayerTransform.PlayerSnapshot _ReadPlayerSnapshot_NetworkPlayerTransform(NetworkReader reader)
		{
			var output = new NetworkPlayerTransform.PlayerSnapshot();
			output.position = reader.ReadVector3();
			output.speed = reader.ReadVector3();
			output.rotation = reader.ReadSingle();
			output.running = reader.ReadBoolean();
			output.vehicle = reader.ReadBoolean();
			return output;
		}

		public static void _WritePlayerSnapshot_NetworkPlayerTransform(NetworkWriter writer, NetworkPlayerTransform.PlayerSnapshot value)
		{
			writer.Write(value.position);
			writer.Write(value.speed);
			writer.Write(value.rotation);
			writer.Write(value.running);
			writer.Write(value.vehicle);
		}

		/// <summary>
		/// Coordinates travel as packed uint32 values; a negative coordinate is cast to a large
		/// uint on write and, in an unchecked context, back to the same int here.
		/// </summary>
		public static FarmTileId _ReadFarmTileId_None(NetworkReader reader)
		{
			FarmTileId value = new FarmTileId();
			value._TileX = (int)reader.ReadPackedUInt32();
			value._TileY = (int)reader.ReadPackedUInt32();
			return value;
		}

		/// <summary>
		/// Reads the ushort count first; zero returns a new empty array, so a null array sent by
		/// the writer arrives as empty, not null.
		/// </summary>
		static public FarmTileId[] _ReadArrayFarmTileId_None(NetworkReader reader)
		{
			int num = reader.ReadUInt16();
			if (num == 0)
			{
				return new FarmTileId[0];
			}
			FarmTileId[] array = new FarmTileId[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = _ReadFarmTileId_None(reader);
			}
			return array;
		}

		static public void _WriteFarmTileId_None(NetworkWriter writer, FarmTileId value)
		{
			writer.WritePackedUInt32((uint)value._TileX);
			writer.WritePackedUInt32((uint)value._TileY);
		}

		/// <summary>
		/// Null writes only a count of 0; three tile ids write 3 followed by three X, Y pairs.
		/// </summary>
		static public void _WriteArrayFarmTileId_None(NetworkWriter writer, FarmTileId[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < value.Length; num2 += 1)
			{
				_WriteFarmTileId_None(writer, value[num2]);
			}
		}

		/// <summary>
		/// Writes the same bytes as _WriteArrayFarmTileId_None.
		/// </summary>
		static public void _WriteArrayFarmTileId_None_A(NetworkWriter writer, FarmTileId[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < value.Length; num2 += 1)
			{
				_WriteFarmTileId_None(writer, value[num2]);
			}
		}

		/// <summary>
		/// Reads houseId and then the two coordinates, each as a packed uint32, in the writer's
		/// order.
		/// </summary>
		public static FWFNetworkLogicBehaviour.HouseTileData _ReadHouseTileData_FWFNetworkLogicBehaviour(NetworkReader reader)
		{
			var output = new FWFNetworkLogicBehaviour.HouseTileData();
			output.houseId = reader.ReadPackedUInt32();
			output.valueX = (int)reader.ReadPackedUInt32();
			output.valueY = (int)reader.ReadPackedUInt32();
			return output;
		}

		/// <summary>
		/// Same count-then-elements layout as the tile id array reader, with zero giving an empty
		/// array.
		/// </summary>
		static public FWFNetworkLogicBehaviour.HouseTileData[] _ReadArrayHouseTileData_None(NetworkReader reader)
		{
			int num = reader.ReadUInt16();
			if (num == 0)
			{
				return new FWFNetworkLogicBehaviour.HouseTileData[0];
			}
			FWFNetworkLogicBehaviour.HouseTileData[] array = new FWFNetworkLogicBehaviour.HouseTileData[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = _ReadHouseTileData_FWFNetworkLogicBehaviour(reader);
			}
			return array;
		}

		/// <summary>
		/// Writes houseId, valueX and valueY as packed uint32 values, in the order the reader
		/// expects.
		/// </summary>
		public static void _WriteHouseTileData_FWFNetworkLogicBehaviour(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData value)
		{
			writer.WritePackedUInt32((uint)value.houseId);
			writer.WritePackedUInt32((uint)value.valueX);
			writer.WritePackedUInt32((uint)value.valueY);
		}

		/// <summary>
		/// Null writes a zero count; otherwise the ushort length comes before the elements.
		/// </summary>
		static public void _WriteArrayHouseTileData_None(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < value.Length; num2 += 1)
			{
				_WriteHouseTileData_FWFNetworkLogicBehaviour(writer, value[num2]);
			}
		}

		/// <summary>
		/// Writes the same bytes as _WriteArrayHouseTileData_None.
		/// </summary>
		static public void _WriteArrayHouseTileData_None_A(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < value.Length; num2 += 1)
			{
				_WriteHouseTileData_FWFNetworkLogicBehaviour(writer, value[num2]);
			}
		}

		/// <summary>
		/// Writes the same bytes as _WriteArrayFarmTileId_None.
		/// </summary>
		static public void _WriteArrayFarmTileId_None_B(NetworkWriter writer, FarmTileId[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < value.Length; num2 += 1)
			{
				_WriteFarmTileId_None(writer, value[num2]);
			}
		}

		/// <summary>
		/// Writes the same bytes as _WriteArrayFarmTileId_None.
		/// </summary>
		static public void _WriteArrayFarmTileId_None_C(NetworkWriter writer, FarmTileId[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < value.Length; num2 += 1)
			{
				_WriteFarmTileId_None(writer, value[num2]);
			}
		}

		/// <summary>
		/// Writes the same bytes as _WriteArrayHouseTileData_None.
		/// </summary>
		static public void _WriteArrayHouseTileData_None_B(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < value.Length; num2 += 1)
			{
				_WriteHouseTileData_FWFNetworkLogicBehaviour(writer, value[num2]);
			}
		}

		/// <summary>
		/// Writes the same bytes as _WriteArrayHouseTileData_None.
		/// </summary>
		static public void _WriteArrayHouseTileData_None_C(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < value.Length; num2 += 1)
			{
				_WriteHouseTileData_FWFNetworkLogicBehaviour(writer, value[num2]);
			}
		}
	}
}
