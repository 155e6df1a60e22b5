/*
 * Packs and unpacks integers in byte arrays. GetBytes writes the most significant byte first, and
 * GetUInt16 and GetInt16 read in that order. GetUInt32BitField instead reads the least significant
 * byte first. The readers take the offset by ref and move it past the bytes they read.
 */
namespace Lib.Remote
{
    internal static class BitUtil
    {
        public static byte[] GetBytes(uint word)
        {
            return
            [
                (byte)((word >> 24) & 0xFF),
                (byte)((word >> 16) & 0xFF),
                (byte)((word >> 8) & 0xFF),
                (byte)(word & 0xFF)
            ];
        }
        public static byte[] GetBytes(ushort word)
        {
            return
            [
                (byte)((word >> 8) & 0xFF),
                (byte)(word & 0xFF)
            ];
        }

        /// <summary>
        /// Bytes 78 56 34 12 at the offset give 0x12345678. A top byte of 0x80 or more makes the
        /// int sum negative, and the uint cast keeps the bit pattern.
        /// </summary>
        internal static uint GetUInt32BitField(byte[] _NewData, ref int _offset)
        {
            var data = ((_NewData[_offset + 3] << 24)
                        + (_NewData[_offset + 2] << 16)
                        + (_NewData[_offset + 1] << 8)
                        + _NewData[_offset]);
            _offset += 4;
            return (uint)data;
        }

        internal static ushort GetUInt16(byte[] _NewData, ref int _offset)
        {
            ushort data = (ushort)((_NewData[_offset] << 8) + _NewData[_offset + 1]);
            _offset += 2;
            return data;
        }
        internal static short GetInt16(byte[] _NewData, ref int _offset)
        {
            short data = (short)((_NewData[_offset] << 8) + _NewData[_offset + 1]);
            _offset += 2;
            return data;
        }
    }
}  
