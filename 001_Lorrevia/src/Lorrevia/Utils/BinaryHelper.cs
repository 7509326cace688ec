/*
 * Extension methods that read and write an Int2 as two consecutive values, x then y, using four,
 * two or one byte each. A FarmTileId is stored as its WorldTile in the two-byte form. Reader and
 * writer must use the same mode, because the stream carries no marker of the width.
 */
using System.IO;

namespace Lorrevia.Utils {
    public static class BinaryHelper {
        public enum Int2WriteMode {
            Int, Short, Byte
        }

        public static Int2 ReadInt2(this BinaryReader reader, Int2WriteMode writeMode = Int2WriteMode.Int) {
            switch (writeMode) {
                case Int2WriteMode.Short: {
                        short x = reader.ReadInt16();
                        short y = reader.ReadInt16();
                        return new Int2(x, y);
                    }
                case Int2WriteMode.Byte: {
                        byte x = reader.ReadByte();
                        byte y = reader.ReadByte();
                        // Bytes are read back unsigned, in the range 0 to 255.
                        return new Int2(x, y);
                    }
                default: {
                        int x = reader.ReadInt32();
                        int y = reader.ReadInt32();
                        return new Int2(x, y);
                    }
            }
        }

        public static FarmTileId ReadTileId(this BinaryReader reader) {
            return new FarmTileId(reader.ReadInt2(Int2WriteMode.Short));
        }

        public static void WriteInt2(this BinaryWriter writer, Int2 value, Int2WriteMode writeMode = Int2WriteMode.Int) {
            switch (writeMode) {
                case Int2WriteMode.Short:
                    // The casts narrow each coordinate to the chosen width, so values outside it
                    // do not read back unchanged; for example, 40000 in Short mode or -1 in Byte
                    // mode, which comes back as 255.
                    writer.Write((short)value.x);
                    writer.Write((short)value.y);
                    break;
                case Int2WriteMode.Byte:
                    writer.Write((byte)value.x);
                    writer.Write((byte)value.y);
                    break;
                default:
                    writer.Write(value.x);
                    writer.Write(value.y);
                    break;
            }
        }

        public static void WriteTileId(this BinaryWriter writer, FarmTileId value) {
            writer.WriteInt2(value.WorldTile, Int2WriteMode.Short);
        }
    }
}
