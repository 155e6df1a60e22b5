/*
 * Lays out the 16-byte header of RC10 messages: identity, message ID, function ID, payload length,
 * status, version and reserve. ToBytes writes the header and Decode reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lib.Remote.Udp
{
    internal class RC10MsgHeader
    {
        internal static ushort Size = 0x14;

        public uint Identity;
        public uint MsgID;
        public ushort FuncID;
        public ushort Length;
        public byte Status;
        public byte Version;
        public ushort Reserve;

        /// <summary>
        /// Identity, MsgID, FuncID and Length are written in host byte order, while Reserve is
        /// written most significant byte first.
        /// </summary>
        internal byte[] ToBytes()
        {
            List<byte> data = new();
            data.AddRange(BitConverter.GetBytes(Identity));
            data.AddRange(BitConverter.GetBytes(MsgID));
            data.AddRange(BitConverter.GetBytes(FuncID));
            data.AddRange(BitConverter.GetBytes(Length));
            data.Add(Status);
            data.Add(Version);
            data.AddRange(BitUtil.GetBytes(Reserve));
            return data.ToArray();
        }

        /// <summary>
        /// Reads the same 16-byte layout and returns the offset after it, so Decode(data, 0)
        /// returns 16. The reserve bytes are skipped rather than read, so Reserve keeps its
        /// previous value.
        /// </summary>
        internal int Decode(byte[] _NewData, int _offset)
        {
            Identity = BitUtil.GetUInt32BitField(_NewData, ref _offset);
            MsgID = BitUtil.GetUInt32BitField(_NewData, ref _offset);
            FuncID = BitConverter.ToUInt16(_NewData, _offset);
            _offset += 2;
            Length = BitConverter.ToUInt16(_NewData, _offset);
            _offset += 2;
            Status = _NewData[_offset];
            _offset++;
            Version = _NewData[_offset];
            _offset++;
            _offset += 2;
            return _offset;
        }

    }
}
