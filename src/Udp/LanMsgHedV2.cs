/*
 * Serializes a 32-byte message header into bytes in field order. On receipt, it skips past that
 * header without reading any field and returns the offset where the following data starts.
 */
using Lib.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lib.Remote.Udp
{
    class LanMsgHedV2
    {

        #region 전역 변수

        /// <summary>
        /// Matches the serialized length: seven 4-byte fields plus two 2-byte fields give 28 + 4 =
        /// 32.
        /// </summary>
        internal static ushort Size = 32;

        public UInt32 msghIdt;
        public UInt32 msgSize;
        public UInt32 msgFrmt;
        public UInt32 rsv1;
        public UInt32 rsv2;
        public UInt32 rsv3;
        public UInt16 unitId_Hi;
        public UInt16 unitId_Lo;
        public UInt32 rsv4;
        #endregion
        #region 발신용 메서드

        internal byte[] ToBytes()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(BitUtil.GetBytes(msghIdt));
            buffer.AddRange(BitUtil.GetBytes(msgSize));
            buffer.AddRange(BitUtil.GetBytes(msgFrmt));
            buffer.AddRange(BitUtil.GetBytes(rsv1));
            buffer.AddRange(BitUtil.GetBytes(rsv2));
            buffer.AddRange(BitUtil.GetBytes(rsv3));
            // The unit ID is carried as two 16-bit halves, written high half before low half.
            buffer.AddRange(BitUtil.GetBytes(unitId_Hi));
            buffer.AddRange(BitUtil.GetBytes(unitId_Lo));
            buffer.AddRange(BitUtil.GetBytes(rsv4));

            return buffer.ToArray();
        }


        /// <summary>
        /// Fills no fields and only advances past the header, so a start offset of 0 returns 32;
        /// the input bytes are never read.
        /// </summary>
        internal int Decode(byte[] _NewData, int _offset)
        {
            int currOffset = _offset;
            //msghlDt   4
            //msghSiz   4
            //msghFmtt  4
            //msghRsv11 4
            //msghRsv12 4
            //msghRsc13 4
            //unitDIDh  2
            //unitDIDl  2
            //msghRsv20 4  Header           32
            currOffset += LanMsgHedV2.Size;

            return currOffset;
        }

        #endregion 
        #region 수신용 메서드

        #endregion
    }
}
