/*
 * Builds and parses a 20-byte command header made of ten 16-bit fields. ToBytes writes all ten in
 * declaration order. Decode recovers only the command ID and steps over the rest, leaving the
 * other fields unchanged.
 */
using Lib.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lib.Remote.Udp
{
    class MsgHeader
    {

        #region 전역 변수

        /// <summary>
        /// Ten 2-byte fields give 10 × 2 = 20, the length ToBytes produces.
        /// </summary>
        internal static ushort Size = 20;

        public UInt16 commandID;
        public UInt16 transactionID;
        public UInt16 responseStatus;

        public UInt16 rsv1;
        public UInt16 rsv2;
        public UInt16 rsv3;
        public UInt16 rsv4;
        public UInt16 rsv5;
        public UInt16 rsv6;
        public UInt16 size;
        #endregion
        #region 발신용 메서드

        internal byte[] ToBytes()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(BitUtil.GetBytes(commandID));
            buffer.AddRange(BitUtil.GetBytes(transactionID));
            buffer.AddRange(BitUtil.GetBytes(responseStatus));
            buffer.AddRange(BitUtil.GetBytes(rsv1));
            buffer.AddRange(BitUtil.GetBytes(rsv2));
            buffer.AddRange(BitUtil.GetBytes(rsv3));
            buffer.AddRange(BitUtil.GetBytes(rsv4));
            buffer.AddRange(BitUtil.GetBytes(rsv5));
            buffer.AddRange(BitUtil.GetBytes(rsv6));
            buffer.AddRange(BitUtil.GetBytes(size));

            return buffer.ToArray();
        }
        internal int Decode(byte[] _NewData, int _offset)
        {
            int currOffset = _offset;
            commandID  = BitUtil.GetUInt16(_NewData, ref currOffset);
            // Assumes the read above advanced currOffset by 2, so the total step equals Size. A
            // header at offset 32 then returns 52, where the message body begins.
            currOffset += 18;
            return currOffset;
        }
        #endregion 
        #region 수신용 메서드

        #endregion

    }
}
