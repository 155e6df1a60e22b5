/*
 * Drives a networked remote panel over UDP on top of UdpControllerBase. It builds big-endian
 * command frames, each a 32-byte LAN header, a 20-byte message header and a fixed-size body, and
 * turns decoded button, dial and lever readings into debounced callbacks through the protected
 * entry points ExecuteButtonDown/Up, ExecuteLever and ExecuteMove. Dial movement is summed into
 * m_JogValue on the caller's thread, and the DoMove task flushes that sum as DialMove calls at a
 * fixed pace. LED requests only edit m_LedStatus; the DoSendLed task rebuilds the full 256-slot
 * LED frame from it and sends it. StartWork launches both tasks, which loop until disposal sets
 * disposedValue, and a new connection clears the stored dial and lever positions, the pending jog
 * and the LED state.
 */
using Lib.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Remote.Udp
{
    public abstract class UdpRalmetroRemoteBase : UdpControllerBase
    {
        #region PROTOCOLE
        /// <summary>
        /// Fixed 32-byte outer header that starts every frame: seven UInt32 fields and two UInt16
        /// unit ids, which ToBytes writes most significant byte first, giving exactly Size bytes.
        /// </summary>
        protected class LanMsgHedV2
        {
            internal static UInt16 Size = 32;
            public UInt32 msghIdt;
            public UInt32 msgSize;
            public UInt32 msgFrmt;
            public UInt32 rsv1;
            public UInt32 rsv2;
            public UInt32 rsv3;
            public UInt16 unitId_Hi;
            public UInt16 unitId_Lo;
            public UInt32 rsv4;

            internal byte[] ToBytes()
            {
                List<byte> data = new List<byte>();
                data.AddRange(BitUtil.GetBytes(msghIdt));
                data.AddRange(BitUtil.GetBytes(msgSize));
                data.AddRange(BitUtil.GetBytes(msgFrmt));
                data.AddRange(BitUtil.GetBytes(rsv1));
                data.AddRange(BitUtil.GetBytes(rsv2));
                data.AddRange(BitUtil.GetBytes(rsv3));
                data.AddRange(BitUtil.GetBytes(unitId_Hi));
                data.AddRange(BitUtil.GetBytes(unitId_Lo));
                data.AddRange(BitUtil.GetBytes(rsv4));
                return data.ToArray();
            }

            /// <summary>
            /// Skips the header without reading it: the fields keep their values and the return is
            /// the offset just past its 32 bytes, so 0 gives 32.
            /// </summary>
            internal int Decode(byte[] _NewData, int _offset)
            {
                return _offset + LanMsgHedV2.Size;
            }
        }

        /// <summary>
        /// Inner header of ten UInt16 values, 20 bytes; size carries the length of the body that
        /// follows, not counting this header or the LAN header.
        /// </summary>
        protected class MsgHeader
        {
            internal static UInt16 Size = 20;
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

            internal byte[] ToBytes()
            {
                List<byte> data = new List<byte>();
                data.AddRange(BitUtil.GetBytes(commandID));
                data.AddRange(BitUtil.GetBytes(transactionID));
                data.AddRange(BitUtil.GetBytes(responseStatus));
                data.AddRange(BitUtil.GetBytes(rsv1));
                data.AddRange(BitUtil.GetBytes(rsv2));
                data.AddRange(BitUtil.GetBytes(rsv3));
                data.AddRange(BitUtil.GetBytes(rsv4));
                data.AddRange(BitUtil.GetBytes(rsv5));
                data.AddRange(BitUtil.GetBytes(rsv6));
                data.AddRange(BitUtil.GetBytes(size));
                return data.ToArray();
            }

            /// <summary>
            /// Reads only commandID; GetUInt16 has already moved _offset by 2, so adding Size - 2
            /// lands just past the header, so a start of 32 returns 52.
            /// </summary>
            internal int Decode(byte[] _NewData, int _offset)
            {
                commandID = BitUtil.GetUInt16(_NewData, ref _offset);
                return _offset + MsgHeader.Size - 2; // commandID is already read
            }
        }

        /// <summary>
        /// One datagram: the LAN header bytes followed by an already serialised command (message
        /// header plus body), joined by ToBytes.
        /// </summary>
        protected class RemoteMsg
        {
            public LanMsgHedV2 lanMsgHeader;
            public Byte[] cmd;

            internal byte[] ToBytes()
            {
                List<byte> data = new List<byte>();
                data.AddRange(lanMsgHeader.ToBytes());
                foreach (byte bCmd in cmd)
                {
                    data.Add(bCmd);
                }
                return data.ToArray();
            }
        }
        #endregion
        #region MESSAGE
        /// <summary>
        /// Operation-event request body; Size counts only the fields after the header: 2 + 6 + 2 +
        /// 30 + 16 + 32 = 88 bytes, so ToBytes, which puts the 20-byte header in front, returns 108
        /// bytes.
        /// </summary>
        protected class FMsgOprEvtStsV3
        {
            internal static UInt16 Size = 88;
            public MsgHeader header;
            public UInt16 unitId_1;
            public UInt16[] rsv1 = new UInt16[3];
            public UInt16 responseSendMode;
            public UInt16[] rsv2 = new UInt16[15];
            public UInt16[] gpiInpMskTbl = new UInt16[8];
            public UInt16[] cnsInpMskTbl = new UInt16[16];

            internal byte[] ToBytes()
            {
                List<byte> data = new List<byte>();
                data.AddRange(header.ToBytes());
                data.AddRange(BitUtil.GetBytes(unitId_1));
                foreach (UInt16 ui in rsv1)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                data.AddRange(BitUtil.GetBytes(responseSendMode));
                foreach (UInt16 ui in rsv2)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                foreach (UInt16 ui in gpiInpMskTbl)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                foreach (UInt16 ui in cnsInpMskTbl)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                return data.ToArray();
            }
        }

        /// <summary>
        /// Status reply layout; Decode fills only rsSysu and leaves every other field at its
        /// default.
        /// </summary>
        protected class RMsgRtsUnitV3
        {
            public MsgHeader header;
            public Int16 unitId_1;
            public Int16[] rsv1 = new Int16[3];
            public Int16 rsDevuTblBmp;
            public Int16[] rsv2 = new Int16[7];
            public RtsDevuV3[] rsDevuTbl = new RtsDevuV3[8];
            public RtsSysuV3 rsSysu;

            /// <summary>
            /// Skips 24 bytes before the system status block, so with _offset 0 the dial count is
            /// read at byte 236 (24 + 212), the two positions at 240 and 244, and the method
            /// returns 246.
            /// </summary>
            internal int Decode(byte[] _NewData, int _offset)
            {
                int offset = _offset;

                offset += 24;
                rsSysu = new RtsSysuV3();
                offset = rsSysu.Decode(_NewData, offset);
                return offset;
            }
        }

        /// <summary>
        /// Status-polling request body: 18 bytes of leading fields, 54 of rsv2, two 2-byte system
        /// fields, 16 of rtsTypDev and 64 of rsv3 make up the 156 of Size; ToBytes adds the 20-byte
        /// header in front.
        /// </summary>
        protected class FMsgRtsUnitV3
        {
            internal static UInt16 Size = 156;
            public MsgHeader header;
            public UInt16 unitId_1;
            public UInt16[] rsv1 = new UInt16[3];
            public UInt16 rtsReq;
            public UInt16 responseSendMode;
            public UInt16 rspIntvlSec;
            public UInt16 rspIntvlFrm;
            public UInt16 rspIntvlFrOpt;
            public UInt16[] rsv2 = new UInt16[27];
            public UInt16 rtsTypSys;
            public UInt16 rtsDevBmp;
            public UInt16[] rtsTypDev = new UInt16[8];
            public UInt16[] rsv3 = new UInt16[32];

            internal byte[] ToBytes()
            {
                List<byte> data = new List<byte>();
                data.AddRange(header.ToBytes());
                data.AddRange(BitUtil.GetBytes(unitId_1));
                foreach (UInt16 ui in rsv1)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                data.AddRange(BitUtil.GetBytes(rtsReq));
                data.AddRange(BitUtil.GetBytes(responseSendMode));
                data.AddRange(BitUtil.GetBytes(rspIntvlSec));
                data.AddRange(BitUtil.GetBytes(rspIntvlFrm));
                data.AddRange(BitUtil.GetBytes(rspIntvlFrOpt));
                foreach (UInt16 ui in rsv2)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                data.AddRange(BitUtil.GetBytes(rtsTypSys));
                data.AddRange(BitUtil.GetBytes(rtsTypSys));
                foreach (UInt16 ui in rtsTypDev)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                foreach (UInt16 ui in rsv3)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                return data.ToArray();
            }
        }


        /// <summary>
        /// System status area with three 320-byte views (c, s and rsSys_Typ1); Decode fills only
        /// rsSys_Typ1 and returns the offset just after the last value read.
        /// </summary>
        protected class RtsSysuV3
        {
            public Byte[] c = new Byte[320];
            public UInt16[] s = new UInt16[160];
            public UInt16 stsTyp;
            public RtsSysV3_Typ1 rsSys_Typ1;   // 320 bytes

            internal int Decode(byte[] _NewData, int _offset)
            {
                int offset = _offset;
                rsSys_Typ1 = new RtsSysV3_Typ1();
                offset = rsSys_Typ1.Decode(_NewData, offset);
                return offset;
            }
        }

        /// <summary>
        /// Type-1 system status; the fields declared before mcnDialCnt add up to 212 bytes, which
        /// is the jump Decode makes before its first read.
        /// </summary>
        protected class RtsSysV3_Typ1
        {
            public UInt16 sysStsTyp;
            public UInt16 sysUnitId_1;
            public UInt16 sysRunSts;
            public UInt16 sysIntrSts;
            public UInt16 sysRspCnt;
            public Int16 sysRsv11;
            public Int16 sysRsv12;
            public Int16 sysRsv13;
            public Byte refTyp;
            public Byte refExtSts;
            public Byte[] refRsv = new Byte[2];
            public Byte[] refGenTc = new Byte[4];
            public UInt32 gpiInRawSts;
            public UInt32 gpiOutRawSts;
            public UInt32 gpiEvtVldSts;
            public Byte ltcRdrTyp;
            public Byte ltcRdrSts;
            public Byte ltcGenTyp;
            public Byte ltcGenSts;
            public Byte[] ltcRdrTc = new Byte[4];
            public Byte[] ltcGenTc = new Byte[4];
            public Byte cmoDtyp;
            public Byte cmoDsiz;
            public Byte[] cmoRsv = new Byte[14];
            public Byte[] cmoDbuf = new Byte[128];
            public UInt16 mcnStsTyp;
            public UInt16 mcnRsv80;
            public Byte[] mcnRsv81 = new Byte[16];
            public Int16 mcnDialCnt;
            public Int16[] mcnRsv82 = new Int16[13];
            public Int16 mcnFdrLogPosi;
            public Int16 mcnFdrPhyPosi;
            public Byte[] mcnPioInpRawTbl = new Byte[32];
            public Byte[] mcnPioOutRawTbl = new Byte[32];
            public Byte[] mcnRsv83 = new Byte[12];

            /// <summary>
            /// Reads three big-endian Int16 values at relative bytes 212, 216 and 220, skipping two
            /// bytes before each of the last two, and returns start + 222; every other field keeps
            /// its default.
            /// </summary>
            internal int Decode(byte[] _NewData, int _offset)
            {
                _offset += 212;
                mcnDialCnt = BitUtil.GetInt16(_NewData, ref _offset); // mcnDialCnt
                _offset += 2;
                mcnFdrLogPosi = BitUtil.GetInt16(_NewData, ref _offset); //mcnFdrLogPosi
                _offset += 2;
                mcnFdrPhyPosi = BitUtil.GetInt16(_NewData, ref _offset); //mcnFdrPhyPosi
                return _offset;
            }
        }

        protected class RtsDevuV3
        {
            private UInt16 stsTyp;   // 2bytes
            private RtsDevThrV3_Typ1 rsDevThr_Typ1;  // 128 bytes
            private RtsDevCtrV3_Typ1 rsDevCtr_Typ1; // 128 bytes
            private RtsDevSlvV3_Typ1 rsDevSlv_Typ1;  // 128 bytes
            private Byte[] c = new Byte[128];
            private UInt16[] s = new UInt16[64];
        }

        protected class RtsDevThrV3_Typ1
        {
            private UInt16 stsTyp; //2bytes
            private UInt16 chLid; //2bytes
            private UInt16 runSts; //2bytes
            private UInt16 intrSts; //2bytes
            private Byte[] stsBuf = new Byte[120]; // 120 bytes
        }

        protected class RtsDevCtrV3_Typ1
        {
            private UInt16 stsTyp; // 2bytes
            private UInt16 chLid; // 2bytes
            private UInt16 runSts; // 2bytes
            private UInt16 intrSts; // 2bytes
            private UInt16 virMcnLid; // 2bytes
            private UInt16 slvAsn; // 2bytes
            private UInt16 contInhiBmp; // 2bytes
            private Byte[] contMcnId; // 16 bytes
            private UInt16 contVerId; // 2 bytes
            private Byte[] contComSts; // 1 byte
            private Byte[] contComHbCnt; // 1byte
            private Byte[] dTyp; //  1 byte
            private Byte[] dSiz; //  1 byte
            private Byte[] rsv1 = new Byte[13]; // 13 bytes
            private Byte[] inpStsTbl = new Byte[12]; // 12 bytes
            private Byte[] outStsTbl = new Byte[12]; // 12 bytes
            private Byte[] dBuf = new Byte[70]; // 70 bytes
        }

        protected class RtsDevSlvV3_Typ1
        {
            private UInt16 stsTyp; // 2 bytes
            private UInt16 chLid; // 2 bytes
            private UInt16 runSts; // 2 bytes
            private UInt16 intrSts; // 2 bytes
            private UInt16 virMcnLid; // 2 bytes
            private UInt16 ctrAsn; // 2 bytes
            private UInt32 vStsBmp;
            private UInt32 vExtBmp;
            private Byte dTyp;  // 1 byte
            private Byte dSiz;  // 1 byte
            private Byte[] posiTc = new Byte[12]; // 12 bytes
            private Byte[] pictTc = new Byte[12]; // 12 bytes
            private Byte[] optiTc = new Byte[12]; // 12 bytes
            private Byte[] dBuf = new Byte[70];
        }
        /// <summary>
        /// LED output request body of 360 bytes: unit id 2, reserved 6 + 64 + 30, count 2 and the
        /// 256-entry outCmdTbl. ToBytes writes outCmdTblCnt after the three reserved blocks, just
        /// before the table.
        /// </summary>
        protected class FMsgExPioOut
        {
            internal static UInt16 Size = 360;
            public MsgHeader header;
            public UInt16 unitId_1;
            public UInt16[] rsv10 = new UInt16[3];
            public UInt16 outCmdTblCnt;
            public UInt16[] rsv20 = new UInt16[32];
            public UInt16[] rsv30 = new UInt16[15];
            public Byte[] outCmdTbl = new Byte[256];

            internal byte[] ToBytes()
            {
                List<byte> data = new List<byte>();
                data.AddRange(header.ToBytes());
                data.AddRange(BitUtil.GetBytes(unitId_1));
                foreach (UInt16 ui in rsv10)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                foreach (UInt16 ui in rsv20)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                foreach (UInt16 ui in rsv30)
                {
                    data.AddRange(BitUtil.GetBytes(ui));
                }
                data.AddRange(BitUtil.GetBytes(outCmdTblCnt));
                foreach (Byte bi in outCmdTbl)
                {
                    data.Add(bi);
                }
                return data.ToArray();
            }
        }
        #endregion MESSAGE
        /// <summary>
        /// Byte-order helpers: the GetBytes writers and the GetUInt16/GetInt16 readers put the most
        /// significant byte first.
        /// </summary>
        protected static class BitUtil
        {
            public static byte[] GetBytes(UInt32 word)
            {
                return new byte[]
                {
                (Byte) ((word >> 24) & 0xFF), (Byte) ((word >> 16) & 0xFF),
                (Byte) ((word >> 8) & 0xFF),  (Byte) ((word >> 0) & 0xFF)
                };
            }

            /// <summary>
            /// For example, 0x1234 becomes { 0x12, 0x34 }.
            /// </summary>
            public static byte[] GetBytes(UInt16 word)
            {
                return new byte[] { (Byte)((word >> 8) & 0xFF), (Byte)((word >> 0) & 0xFF) };
            }

            /// <summary>
            /// Unlike GetUInt16, this treats the byte at _offset as the least significant, then
            /// moves _offset by 4. A top byte of 0x80 or more makes the int negative, but the cast
            /// back to UInt32 keeps the same bits.
            /// </summary>
            internal static UInt32 GetUInt32BitField(byte[] _NewData, ref int _offset)
            {
                int iRes = ((_NewData[_offset + 3]) << 24) +
                        ((_NewData[_offset + 2]) << 16) +
                        ((_NewData[_offset + 1]) << 8) +
                        (_NewData[_offset]);
                _offset += 4;
                return (UInt32)iRes;
            }

            /// <summary>
            /// Reads two bytes, high byte first, and advances _offset by 2; because _offset is
            /// passed by ref, the caller's position moves too.
            /// </summary>
            internal static UInt16 GetUInt16(byte[] _NewData, ref int _offset)
            {
                UInt16 uRes = (UInt16)(((_NewData[_offset]) << 8) +
                                 (_NewData[_offset + 1]));
                _offset += 2;
                return uRes;
            }

            /// <summary>
            /// Same layout as GetUInt16 but cast to Int16, so bytes 0xFF 0xFE give -2.
            /// </summary>
            internal static Int16 GetInt16(byte[] _NewData, ref int _offset)
            {
                Int16 iRes = (Int16)(((_NewData[_offset]) << 8) +
                                 (_NewData[_offset + 1]));
                _offset += 2;
                return iRes;
            }
        }

        /// <summary>
        /// BuildMsgLanHeader writes this as msghIdt at the start of every LAN header.
        /// </summary>
        protected const uint MESSAGE_HEADER_ID = 0x23030613;  // 589505315
        protected const UInt16 DEFAULT_UNIT_ID = 1;
        protected const UInt16 DEFAULT_PC_ID = 8;
        /// <summary>
        /// 0xFFFF, written into every reserved, mask and id field of outgoing requests that is not
        /// given a real value.
        /// </summary>
        protected const ushort DONT_CHECK_ID = 65535;

        /// <summary>
        /// Command ids that BuildMsgHeader places in commandID.
        /// </summary>
        protected const ushort FMSG_ExPioOut = 550;
        protected const ushort FMSG_OnlChkV3 = 513;
        protected const ushort FMSG_RtsUnitV3 = 130;
        protected const ushort FMSG_OprEvtStsV3 = 131;

        /// <summary>
        /// Per-slot values of the 256-byte LED table. LightLed writes LED_ON or LED_BLINK, while
        /// DoAlive and ResetHeartBeat fill the slots they do not touch with LED_DONT_CHANGE.
        /// </summary>
        protected const byte LED_OFF = 0;
        protected const byte LED_ON = 1;
        protected const byte LED_DONT_CHANGE = 0xFF;
        protected const byte LED_BLINK = 17;
        protected const byte LED_FAST_BLINK = 18;

        /// <summary>
        /// Red 1, Green 2 and Blue 4 are separate bits, so each mixed value is the sum of its bits.
        /// </summary>
        protected const byte COLOR_RED = 1;
        protected const byte COLOR_GREEN = 2;
        protected const byte COLOR_BLUE = 4;
        protected const byte COLOR_CYAN = 5; // Green + Blue
        protected const byte COLOR_LIGHT_BLUE = 6;  // Red + Blue
        protected const byte COLOR_ORANGE = 3; // Red + Green
        protected const byte COLOR_WHITE = 7; // Red + Green  + Blue

        /// <summary>
        /// The dial thread adds to the jog sum with Interlocked.Add, and DoMove takes and resets it
        /// in one Interlocked.Exchange, so no change made in between is lost.
        /// </summary>
        private Int32 m_JogValue = 0;
        /// <summary>
        /// IncrementJogValue sets this when it adds a nonzero amount; DoMove clears it before
        /// taking the sum.
        /// </summary>
        private bool m_JogValueIsIncremented = false;
        /// <summary>
        /// Marks that DialMove(0) is still owed: set after each dial reading and after each nonzero
        /// flush, and cleared by DoMove once it sends the zero.
        /// </summary>
        private bool m_JogZeroIsNotSended = false;
        /// <summary>
        /// Serves as DoMove's timed sleep; Dispose sets it so the loop wakes at once.
        /// </summary>
        private AutoResetEvent m_MoveARE = new AutoResetEvent(false);
        /// <summary>
        /// Wakes DoSendLed. ActivateLed, DeActivateLed and Dispose set it and nothing in this class
        /// resets it, so once set, DoSendLed's wait returns immediately on every pass.
        /// </summary>
        private ManualResetEvent m_SendLedMRE = new ManualResetEvent(false);
        /// <summary>
        /// Chooses DoMove's pause: 40 ms when true, 33 ms otherwise.
        /// </summary>
        private bool m_IsPal;
        /// <summary>
        /// Last lever position passed to LeverMove; null until the first reading after a
        /// connection.
        /// </summary>
        private int? m_PreviousLeverPosition = null;
        /// <summary>
        /// Dial position the jog sum was last measured from; null means the next reading only seeds
        /// it.
        /// </summary>
        private short? m_PreviousDialPosition = null;
        /// <summary>
        /// Dial position of the last step; it moves only when a step fires, so small turns add up.
        /// </summary>
        private short? m_PreviousStepPosition = null;

        /// <summary>
        /// Alternates on each DoAlive call, so heartbeat buttons are blue on one call and have no
        /// entry on the next.
        /// </summary>
        protected bool m_FlipFlap = false;

        /// <summary>
        /// Scaled against 920 - m_speed0Zone to give the width of the very-low and very-high bands
        /// that ExecuteLever splits between the two ends of the lever range.
        /// </summary>
        private Int32 m_LeverThresholdOn1000;
        /// <summary>
        /// Wanted colour and blink for each button; LightLed turns it into the full frame, so any
        /// button missing from it is sent dark.
        /// </summary>
        protected Dictionary<UdpRalmetroRemoteButtonEnum, Tuple<RalmetroColorEnum, RalmetroBlinkEnum>> m_LedStatus = new Dictionary<UdpRalmetroRemoteButtonEnum, Tuple<RalmetroColorEnum, RalmetroBlinkEnum>>();

        /// <summary>
        /// Time of the last accepted event per button; SetLastUsedTime resets every other button to
        /// DateTime.MinValue.
        /// </summary>
        private Dictionary<UdpRalmetroRemoteButtonEnum, DateTime> m_RemoveBounceDown = new Dictionary<UdpRalmetroRemoteButtonEnum, DateTime>();
        private Dictionary<UdpRalmetroRemoteButtonEnum, DateTime> m_RemoveBounceUp = new Dictionary<UdpRalmetroRemoteButtonEnum, DateTime>();

        /// <summary>
        /// Per-button bounce windows; a button with no entry is never treated as a bounce.
        /// </summary>
        protected Dictionary<UdpRalmetroRemoteButtonEnum, TimeSpan> m_RemoveBounceConfigDown = new Dictionary<UdpRalmetroRemoteButtonEnum, TimeSpan>();
        protected Dictionary<UdpRalmetroRemoteButtonEnum, TimeSpan> m_RemoveBounceConfigUp = new Dictionary<UdpRalmetroRemoteButtonEnum, TimeSpan>();
        /// <summary>
        /// Clamp limits for lever speed, set by UpdateParameters. Both stay 0 until a handled
        /// SpeedEnum is given, and with 0 and 0 no branch of ExecuteLever matches, so it reports 0.
        /// </summary>
        protected double m_MaxSpeed;
        protected double m_MinSpeed;
        /// <summary>
        /// Width of the zero-speed band in lever units; forced to 0 for Speed0_100.
        /// </summary>
        protected Int32 m_speed0Zone;
        private SpeedEnum m_SpeedEnum;
        /// <summary>
        /// Guards m_LedStatus between ActivateLed, DeActivateLed, SetIsConnected and LightLed,
        /// which runs on the DoSendLed task.
        /// </summary>
        private Object m_LockLed = new Object();
        /// <summary>
        /// True after a connection: the first changed dial reading only reseeds the stored position
        /// and yields no jog or step.
        /// </summary>
        private bool m_FirstIncrementJogValue = true;
        private bool m_FirstIncrementStep = true;
        /// <summary>
        /// Observed lever range, starting at 350..650. ExecuteLever only ever widens it and
        /// reconnection does not reset it; it sets the very-low and very-high thresholds.
        /// </summary>
        private Int32 m_MinLever = 350;
        private Int32 m_MaxLever = 650;

        /// <summary>
        /// Button callbacks whose defaults only write to the console. The bounce variants run
        /// instead when an event falls inside the button's window.
        /// </summary>
        public Action<UdpRalmetroRemoteButtonEnum> ButtonDown { get; set; } = ExecuteDefaultButtonDown;
        public Action<UdpRalmetroRemoteButtonEnum> ButtonUp { get; set; } = ExecuteDefaultButtonUp;
        public Action<UdpRalmetroRemoteButtonEnum> ButtonBounceDown { get; set; } = ExecuteDefaultButtonBounceDown;
        public Action<UdpRalmetroRemoteButtonEnum> ButtonBounceUp { get; set; } = ExecuteDefaultButtonBounceUp;

        /// <summary>
        /// DialMove runs on the DoMove task with the summed jog; DialStep gets true for a forward
        /// step and false for a backward one.
        /// </summary>
        public Action<Int32> DialMove { get; set; } = ExecuteDefaultDialMove;
        public Action<bool> DialStep { get; set; } = ExecuteDefaultDialStep;
        public Action<Int32, bool, bool> LeverMove { get; set; } = ExecuteDefaultLeverMove; // speed, VeryLow, VeryHigh

        /// <summary>
        /// Buttons that DoAlive blinks blue; the list itself is the lock object.
        /// </summary>
        protected List<UdpRalmetroRemoteButtonEnum> HeartBeatButtons = new List<UdpRalmetroRemoteButtonEnum>();

        protected abstract void SetCommandForButton(byte[] commandData, UdpRalmetroRemoteButtonEnum _RemoteButton);

        protected UdpRalmetroRemoteBase()
        {
            m_MinLever = 350;
            m_MaxLever = 650;
            // Points the base ReceiveFirstData hook at a method that returns the received bytes
            // unchanged.
            this.ReceiveFirstData = ExecuteReceiveFirstData;
        }

        /// <summary>
        /// Stores the lever, speed and target settings. For any SpeedEnum other than the two
        /// handled below, m_MinSpeed and m_MaxSpeed keep their previous values.
        /// </summary>
        public virtual void UpdateParameters(bool isPal, Int32 speed0Zone, Int32 threshold, SpeedEnum speedEnum, IPAddress _IPAddress, Int32 _Port)
        {
            m_IsPal = isPal;
            m_LeverThresholdOn1000 = threshold;
            m_SpeedEnum = speedEnum;
            m_speed0Zone = speed0Zone;
            // Same ranges as RC100, which drives the same panel.
            if (speedEnum == SpeedEnum.Speed0_100)
            {
                m_MinSpeed = 0;
                m_MaxSpeed = 600;
                // A forward-only range has no dead zone, so ExecuteLever scales positions
                // proportionally from 0.
                m_speed0Zone = 0;
            }
            else if (speedEnum == SpeedEnum.Speed_100_100)
            {
                m_MinSpeed = -600;
                m_MaxSpeed = 600;
            }
            // Base controller fields; the send endpoint pairs the given address with _Port.
            this.m_IPAddress = _IPAddress;
            this.m_IPEndPointSend = new IPEndPoint(_IPAddress, _Port);
        }

        private Byte[] ExecuteReceiveFirstData(Byte[] arg)
        {
            return arg;
        }

        /// <summary>
        /// Both loops start before the base begins work and run until disposedValue is set.
        /// LongRunning hints that each should get its own thread, since both block for long
        /// periods.
        /// </summary>
        public override void StartWork(IPAddress _IPAddress, int _Port)
        {
            Task.Factory.StartNew(DoMove, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(DoSendLed, TaskCreationOptions.LongRunning);
            base.StartWork(_IPAddress, _Port);
        }
        /// <summary>
        /// The base Dispose sets disposedValue, runs DesInit and closes the socket; signalling both
        /// waits then lets DoMove and DoSendLed leave their loops without waiting out their timeouts.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    base.Dispose(disposing);
                    m_MoveARE.Set();
                    m_SendLedMRE.Set();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Switches the heartbeat buttons in m_LedStatus between steady blue and no entry; those
        /// calls wake DoSendLed, which sends the real colours. The frame sent here has
        /// LED_DONT_CHANGE in every slot. A heartbeat button loses any other colour set on it,
        /// because DeActivateLed removes its whole entry.
        /// </summary>
        protected override void DoAlive()
        {
            try
            {
                byte[] cmd = new byte[256];
                for (int i = 0; i < cmd.Length; i++)
                {
                    cmd[i] = UdpRalmetroRemoteBase.LED_DONT_CHANGE;
                }
                lock (HeartBeatButtons)
                {
                    if (m_FlipFlap)
                    {
                        foreach (UdpRalmetroRemoteButtonEnum btn in HeartBeatButtons)
                        {
                            ActivateLed(btn, RalmetroColorEnum.Blue, RalmetroBlinkEnum.No);
                        }
                    }
                    else
                    {
                        foreach (UdpRalmetroRemoteButtonEnum btn in HeartBeatButtons)
                        {
                            DeActivateLed(btn);
                        }
                    }
                }
                // Toggled after the lock is released, so the next call takes the other branch.
                m_FlipFlap = !m_FlipFlap;
                SendMsgLed(cmd);
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }
        /// <summary>
        /// Sends the operation-event request first, then the status-polling request; a failure is
        /// logged and not retried here.
        /// </summary>
        protected override void Init()
        {
            try
            {
                SendMsgOperationEventStatus();
                SendMsgStatusPooling();
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }
        protected override void DesInit()
        {
            try
            {
                // All 256 slots are set to LED_OFF.
                LightAllLed(LED_OFF);
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }
        /// <summary>
        /// Starts with every slot off and turns on the Blue pad for button values 16 through 64
        /// inclusive, 49 slots in all, in a single frame.
        /// </summary>
        protected override void LightAllAtStartup()
        {
            try
            {
                Console.WriteLine(DateTime.Now.ToLongTimeString() + "." + DateTime.Now.Millisecond.ToString() + " Light all");
                byte[] cmd = new byte[256];
                for (int i = 0; i < cmd.Length; i++)
                {
                    cmd[i] = UdpRalmetroRemoteBase.LED_OFF;
                }
                // light all blue 
                for (int i = 16; i <= 64; i++)
                {
                    cmd[i + (int)RalmetroPadOffsetEnum.Blue] = UdpRalmetroRemoteBase.LED_ON;
                }
                SendMsgLed(cmd);
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }

        /// <summary>
        /// A new connection drops stored positions, the unsent jog and light state. Otherwise the
        /// first reading after reconnecting would be compared with stale values and could produce
        /// a huge jog or step.
        /// </summary>
        protected override void SetIsConnected(bool _IsConnected)
        {
            try
            {
                if (_IsConnected)
                {

                    m_JogValue = 0;
                    m_JogValueIsIncremented = false;
                    m_JogZeroIsNotSended = false;
                    m_FirstIncrementJogValue = true;
                    m_FirstIncrementStep = true;
                    m_PreviousLeverPosition = null;
                    m_PreviousDialPosition = null;
                    m_PreviousStepPosition = null;
                    // Uses the same lock as LightLed, which may be reading the dictionary on the
                    // DoSendLed task.
                    lock (m_LockLed)
                    {
                        m_LedStatus.Clear();
                    }
                }
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
            // Runs for both true and false; the reset above applies only when connecting.
            base.SetIsConnected(_IsConnected);
        }

        /// <summary>
        /// The first press of a button always runs. A later press runs if the button has no
        /// configured window, or if more than the window has passed since its last accepted press;
        /// otherwise ButtonBounceDown runs. Example with a 200 ms window: a press at 0 runs, one at
        /// 150 ms bounces without restamping, and one at 250 ms runs because time still counts from
        /// 0. An accepted press of another button resets this one, so alternating buttons never
        /// bounce.
        /// </summary>
        protected void ExecuteButtonDown(UdpRalmetroRemoteButtonEnum _RemoteButton)
        {
            bool doExecute = false;
            lock (m_RemoveBounceDown)
            {
                if (!m_RemoveBounceDown.TryGetValue(_RemoteButton, out var lastUsedTime))
                {
                    // DateTime.MinValue is only a placeholder; SetLastUsedTime below stamps the
                    // real time.
                    m_RemoveBounceDown.Add(_RemoteButton, DateTime.MinValue);
                    doExecute = true;
                }
                else
                {
                    if (m_RemoveBounceConfigDown.TryGetValue(_RemoteButton, out var removeBounceTime))
                    {
                        if ((DateTime.Now - lastUsedTime) > removeBounceTime)
                        {
                            doExecute = true;
                        }
                    }
                    else
                    {
                        doExecute = true;
                    }
                }
            }
            if (doExecute)
            {
                SetLastUsedTime(m_RemoveBounceDown, _RemoteButton);
                ButtonDown?.Invoke(_RemoteButton);
                Logger.Info(m_LogType, "UdpRalmetroRemote_Button Down on " + _RemoteButton.ToString(), null);
            }
            else
            {
                ButtonBounceDown?.Invoke(_RemoteButton);
                Logger.Info(m_LogType, "UdpRalmetroRemote_Button bounce Down on " + _RemoteButton.ToString(), null);
            }
        }

        /// <summary>
        /// Same debounce as ExecuteButtonDown but with separate dictionaries, so release timing
        /// never depends on press timing.
        /// </summary>
        protected void ExecuteButtonUp(UdpRalmetroRemoteButtonEnum _RemoteButton)
        {
            bool doExecute = false;
            lock (m_RemoveBounceUp)
            {
                if (!m_RemoveBounceUp.TryGetValue(_RemoteButton, out var lastUsedTime))
                {
                    m_RemoveBounceUp.Add(_RemoteButton, DateTime.MinValue);
                    doExecute = true;
                }
                else
                {
                    if (m_RemoveBounceConfigUp.TryGetValue(_RemoteButton, out var removeBounceTime))
                    {
                        if ((DateTime.Now - lastUsedTime) > removeBounceTime)
                        {
                            doExecute = true;
                        }
                    }
                    else
                    {
                        doExecute = true;
                    }
                }
            }
            if (doExecute)
            {
                SetLastUsedTime(m_RemoveBounceUp, _RemoteButton);
                ButtonUp?.Invoke(_RemoteButton);
                Logger.Info(m_LogType, "UdpRalmetroRemote_Button Up on " + _RemoteButton.ToString(), null);
            }
            else
            {
                ButtonBounceUp?.Invoke(_RemoteButton);
                Logger.Info(m_LogType, "UdpRalmetroRemote_Button Bounce Up on " + _RemoteButton.ToString(), null);
            }
        }

        /// <summary>
        /// Stamps _RemoteButton with the current time and every other known button with
        /// DateTime.MinValue, so only the most recently accepted button can bounce.
        /// </summary>
        private void SetLastUsedTime(Dictionary<UdpRalmetroRemoteButtonEnum, DateTime> _RemoveBounce, UdpRalmetroRemoteButtonEnum _RemoteButton)
        {
            try
            {
                lock (_RemoveBounce)
                {
                    List<UdpRalmetroRemoteButtonEnum> buttonsToModify = new List<UdpRalmetroRemoteButtonEnum>();
                    buttonsToModify.AddRange(_RemoveBounce.Keys);
                    foreach (UdpRalmetroRemoteButtonEnum button in buttonsToModify)
                    {
                        _RemoveBounce[button] = DateTime.MinValue;
                    }
                    _RemoveBounce[_RemoteButton] = DateTime.Now;
                }

            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }

        private static void ExecuteDefaultButtonDown(UdpRalmetroRemoteButtonEnum _RemoteButton)
        {
            Console.WriteLine("Down on " + _RemoteButton.ToString());
        }
        private static void ExecuteDefaultButtonUp(UdpRalmetroRemoteButtonEnum _RemoteButton)
        {
            Console.WriteLine("Up on " + _RemoteButton.ToString());
        }
        private static void ExecuteDefaultButtonBounceDown(UdpRalmetroRemoteButtonEnum _RemoteButton)
        {
            Console.WriteLine("Down on " + _RemoteButton.ToString());
        }

        private static void ExecuteDefaultButtonBounceUp(UdpRalmetroRemoteButtonEnum _RemoteButton)
        {
            Console.WriteLine("Up on " + _RemoteButton.ToString());
        }

        /// <summary>
        /// Maps a raw lever reading to a speed and widens the observed lever range. It then calls
        /// LeverMove with the clamped speed and the very-low/very-high flags, but only once the
        /// reading has moved 5 or more units from the last reported one. The first reading after a
        /// connection is only stored.
        /// </summary>
        protected void ExecuteLever(Int32 _AbsolutePosition)
        {
            Int32 finalValue = 0;
            double fChangedPosition = _AbsolutePosition;

            // Two-way range: 920 - m_speed0Zone is shared between reverse and forward in
            // proportion to |min| and |max|. Example: min -600, max 600 and zone 20 give
            // fS0NegZone 450 and rates of 600/450 ≈ 1.33. Readings 450..470 give 0, 100 gives (100
            // - 450) × 1.33 = -466, and 920 gives (920 - 20 - 450) × 1.33 = 600.
            if (m_MinSpeed < 0.0 && m_MaxSpeed > 0.0)
            {
                // lecteur en marche avant ou arrière en sens reverse
                double fS0NegZone = (920 - m_speed0Zone) * (Math.Abs(m_MinSpeed) / (Math.Abs(m_MaxSpeed) + Math.Abs(m_MinSpeed)));
                double fMinRate = Math.Abs(m_MinSpeed) / fS0NegZone;
                double fPosiMax = (920 - m_speed0Zone) * (Math.Abs(m_MaxSpeed) / (Math.Abs(m_MaxSpeed) + Math.Abs(m_MinSpeed)));
                double fPosiRate = Math.Abs(m_MaxSpeed) / fPosiMax;

                if (fChangedPosition >= fS0NegZone && fChangedPosition <= (920 - fPosiMax))
                {
                    // S0
                    finalValue = 0;
                }
                else if (fChangedPosition < fS0NegZone)
                {
                    // arrière					
                    fChangedPosition = fChangedPosition - fS0NegZone;
                    finalValue = (Int32)(fChangedPosition * fMinRate);
                }
                else
                {
                    // avant
                    fChangedPosition = fChangedPosition - m_speed0Zone - fS0NegZone;
                    finalValue = (Int32)(fChangedPosition * fPosiRate);
                }
            }
            else if (m_MinSpeed < 0.0 && m_MaxSpeed <= 0.0)
            {
                // lecteur en marche arrière
                fChangedPosition = -fChangedPosition;
                // Single-direction ranges scale the reading linearly over 920 with no dead band.
                // For Speed0_100 (0..600) a reading of 460 gives 300; here the reading is negated
                // first, so a range of 600 gives -300.
                finalValue = (Int32)(fChangedPosition * (Math.Abs(m_MaxSpeed) + Math.Abs(m_MinSpeed)) / 920);
            }
            else if (m_MinSpeed >= 0.0 && m_MaxSpeed > 0.0)
            {
                // lecteur en marche avant
                finalValue = (Int32)(fChangedPosition * (Math.Abs(m_MaxSpeed) + Math.Abs(m_MinSpeed)) / 920);
            }

            // The range only grows: a reading of 340 moves m_MinLever from 350 to 340 for the life
            // of the object.
            if (_AbsolutePosition < m_MinLever)
            {
                m_MinLever = _AbsolutePosition;
            }
            if (_AbsolutePosition > m_MaxLever)
            {
                m_MaxLever = _AbsolutePosition;
            }

            bool currentVeryLow = false;
            bool currentVeryHigh = false;
            // Band width is (range × threshold) / (920 - zone) in integer arithmetic, with half
            // going to each end. Example: range 350..650, threshold 100 and zone 20 give 30000 /
            // 900 = 33, so very low is below 366 and very high is above 634.
            Int32 offset = ((m_MaxLever - m_MinLever) * m_LeverThresholdOn1000) / (920 - m_speed0Zone);
            Int32 currentVeryLowMinLever = m_MinLever + (offset / 2);
            Int32 currentVeryHighMaxLever = m_MaxLever - (offset / 2);

            if (LeverMove != null)
            {
                // The first reading after a connection only seeds the position, so no speed is
                // reported for it.
                if (!m_PreviousLeverPosition.HasValue)
                {
                    m_PreviousLeverPosition = _AbsolutePosition;
                    return;
                }
                // Jitter below 5 units is ignored. The position is stored only when LeverMove
                // fires, so slow drift still fires once it adds up to 5.
                if (Math.Abs(m_PreviousLeverPosition.Value - _AbsolutePosition) > 4)
                {
                    if (_AbsolutePosition < currentVeryLowMinLever)
                    {
                        currentVeryLow = true;
                    }
                    if (_AbsolutePosition > currentVeryHighMaxLever)
                    {
                        currentVeryHigh = true;
                    }
                    // Correction de la vitesse par la vitesse retournée par le player ?
                    if (finalValue < m_MinSpeed)
                    {
                        // Readings outside 0..920 would otherwise scale past the limits: in the
                        // two-way example above, a reading of 1000 gives 706, which is clamped to
                        // 600.
                        finalValue = (Int32)m_MinSpeed;
                    }
                    if (finalValue > m_MaxSpeed)
                    {
                        finalValue = (Int32)m_MaxSpeed;
                    }
                    LeverMove(finalValue, currentVeryLow, currentVeryHigh);
                    Logger.Info("Remote_Lever_Speed.log", "absolutePosition : " + _AbsolutePosition.ToString() + " currentLeverValue : " + finalValue.ToString() + " currentVeryLowMinLever : " + currentVeryLowMinLever.ToString() +
                         " currentVeryHighMaxLever : " + currentVeryHighMaxLever.ToString() + " veryLow : " + currentVeryLow.ToString() + " veryHigh : " + currentVeryHigh.ToString(), null);
                    m_PreviousLeverPosition = _AbsolutePosition;
                }
            }
        }

        private static void ExecuteDefaultLeverMove(Int32 _Speed, bool _VeryLow, bool _VeryHigh)
        {
            DateTime dt = DateTime.Now;
            Console.WriteLine("Execute Lever Move at " + dt.Second.ToString("D2") + ":" + dt.Millisecond.ToString("D3") + " : " + _Speed.ToString());
        }



        /// <summary>
        /// The first reading after a connection seeds both stored positions; after that, each
        /// changed reading feeds the jog sum and the step check. Because of the first-increment
        /// flags, the first changed reading after that is also absorbed, so jog and steps start
        /// with the third reading. An unchanged reading does nothing.
        /// </summary>
        protected void ExecuteMove(Int16 _AbsolutePosition)
        {
            // Increment Jog
            if (DialMove != null)
            {
                if (!m_PreviousDialPosition.HasValue || !m_PreviousStepPosition.HasValue)
                {
                    m_PreviousDialPosition = _AbsolutePosition;
                    m_PreviousStepPosition = _AbsolutePosition;
                    return;
                }
                if (m_PreviousDialPosition != _AbsolutePosition)
                {
                    IncrementJogValue((Int16)m_PreviousDialPosition, _AbsolutePosition);
                    if (m_PreviousStepPosition != null)
                    {
                        IncrementStep((Int16)m_PreviousStepPosition, _AbsolutePosition);
                    }
                }
            }
        }

        /// <summary>
        /// Fires one DialStep per reading once the change since the last step exceeds 50 in either
        /// direction, then measures from that reading. Example: step base 100, then readings 130
        /// (+30, nothing) and 160 (+60) give DialStep(true) and a new base of 160. A jump of +500
        /// still gives only one step.
        /// </summary>
        private void IncrementStep(Int16 _PreviousAbsolutePosition, Int16 _NewAbsolutePosition)
        {
            if (!m_FirstIncrementStep)
            {

                Int32 iIncrement = GetIncrement(_PreviousAbsolutePosition, _NewAbsolutePosition);
                if (iIncrement > 50)
                {
                    DialStep?.Invoke(true);
                    m_PreviousStepPosition = _NewAbsolutePosition;
                }
                else if (iIncrement < -50)
                {
                    DialStep?.Invoke(false);
                    m_PreviousStepPosition = _NewAbsolutePosition;
                }
            }
            else
            {
                m_PreviousStepPosition = _NewAbsolutePosition;
                m_FirstIncrementStep = false;
            }
        }

        /// <summary>
        /// Adds the wrapped difference to the shared sum with Interlocked.Add and always marks a
        /// zero as owed, so even a reading that GetIncrement rejects (0) is followed by
        /// DialMove(0). The stored position moves on every call.
        /// </summary>
        private void IncrementJogValue(Int16 _PreviousAbsolutePosition, Int16 _NewAbsolutePosition)
        {
            if (!m_FirstIncrementJogValue)
            {
                Int32 iIncrement = GetIncrement(_PreviousAbsolutePosition, _NewAbsolutePosition);
                Interlocked.Add(ref m_JogValue, iIncrement);
                if (iIncrement != 0)
                {
                    m_JogValueIsIncremented = true;
                }
                m_JogZeroIsNotSended = true;
                m_PreviousDialPosition = _NewAbsolutePosition;
            }
            else
            {
                m_PreviousDialPosition = _NewAbsolutePosition;
                m_FirstIncrementJogValue = false;
            }
        }

        /// <summary>
        /// Counter difference that allows for 16-bit wrap. A sign change where the new value is
        /// larger than 16383 in magnitude is counted as a wrap: previous -32000 and new 32000 give
        /// 64000 - 65536 = -1536. Results larger than 1000 in magnitude are set to 0.
        /// </summary>
        private Int32 GetIncrement(Int16 _PreviousAbsolutePosition, Int16 _NewAbsolutePosition)
        {
            Int32 iIncrement = 0;
            try
            {
                // Small sign crossings take the normal branch: previous -5 and new 5 give 10. In
                // the other wrap direction, previous 32000 and new -32000 give -64000 + 65536 =
                // 1536.
                if (_NewAbsolutePosition > 0 && _PreviousAbsolutePosition < 0 && Math.Abs(_NewAbsolutePosition) > 16383)
                {
                    // Revient de l'autre côté de zéro
                    iIncrement = _NewAbsolutePosition - _PreviousAbsolutePosition - 65536;
                    Logger.Info("GetIncrement", "Special GetIncrement (-) - increment : " + iIncrement.ToString() + " - new : " + _NewAbsolutePosition.ToString() + " -  previous :" + _PreviousAbsolutePosition.ToString(), null);
                }
                else if (_NewAbsolutePosition < 0 && _PreviousAbsolutePosition > 0 && Math.Abs(_NewAbsolutePosition) > 16383)
                {
                    // Revient de l'autre côté de zéro
                    iIncrement = _NewAbsolutePosition - _PreviousAbsolutePosition + 65536;
                    Logger.Info("GetIncrement", "Special GetIncrement (+) - increment : " + iIncrement.ToString() + " - new : " + _NewAbsolutePosition.ToString() + " -  previous :" + _PreviousAbsolutePosition.ToString(), null);
                }
                else
                {
                    // Comportement normal
                    iIncrement = _NewAbsolutePosition - _PreviousAbsolutePosition;
                }

                if (Math.Abs(iIncrement) > 1000)
                {
                    Console.WriteLine("Weird increment on " + iIncrement.ToString() + " - " + _NewAbsolutePosition.ToString() + " - " + _PreviousAbsolutePosition.ToString());
                    iIncrement = 0;
                }
            }
            catch (Exception _Ex)
            {
                iIncrement = 0;
                Logger.Error(m_LogType, "", _Ex);
            }
            return iIncrement;
        }

        /// <summary>
        /// Each pass sends the jog summed since the last pass, or a single 0 once movement stops,
        /// then waits 40 or 33 ms, plus up to 5 s more while disconnected. Readings that arrive
        /// during one wait merge into one call. An exception in a pass is logged and the loop
        /// continues until disposedValue is set.
        /// </summary>
        private void DoMove()
        {
            Logger.Info(m_LogType, "Starting Process", null);
            try
            {
                while (!disposedValue)
                {
                    try
                    {
                        if (m_JogValueIsIncremented)
                        {
                            // The receive thread adds to m_JogValue, so the flag is cleared first
                            // and the sum is taken and reset in one step.
                            m_JogValueIsIncremented = false;
                            int jogValue = Interlocked.Exchange(ref m_JogValue, 0);
                            DialMove?.Invoke(jogValue);
                            m_JogZeroIsNotSended = true;
                        }
                        else if (m_JogZeroIsNotSended)
                        {
                            DialMove?.Invoke(0);
                            m_JogZeroIsNotSended = false;
                        }
                        m_MoveARE.WaitOne(m_IsPal ? 40 : 33);
                        if (!IsConnected)
                        {
                            m_MoveARE.WaitOne(5000);
                        }
                    }
                    catch (Exception _Ex)
                    {
                        Logger.Error(m_LogType, "", _Ex);
                    }
                }
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
            finally
            {
                Logger.Info(m_LogType, "Stopping Process", null);
            }
        }

        /// <summary>
        /// Waits up to 10 s for m_SendLedMRE, so before any Set the full frame still goes out about
        /// every 10 s; once set, each pass takes about 20 ms of sleeps plus the send. A
        /// ThreadAbortException ends the loop.
        /// </summary>
        private void DoSendLed()
        {
            Logger.Info(m_LogType, "Starting Process", null);
            try
            {
                while (!disposedValue)
                {
                    try
                    {
                        m_SendLedMRE.WaitOne(10000);
                        Thread.Sleep(10);
                        LightLed();
                        Thread.Sleep(10);
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception _Ex)
                    {
                        Logger.Error(m_LogType, "", _Ex);
                    }
                }
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
            finally
            {
                Logger.Info(m_LogType, "Stopping Process", null);
            }
        }

        private static void ExecuteDefaultDialMove(Int32 _JogValue)
        {
            DateTime dt = DateTime.Now;
            Console.WriteLine("ExecuteMove at " + dt.Second.ToString("D2") + ":" + dt.Millisecond.ToString("D3") + " : " + _JogValue.ToString());
        }

        private static void ExecuteDefaultDialStep(bool _Increment)
        {
            DateTime dt = DateTime.Now;
            Console.WriteLine("ExecuteStep at " + dt.Second.ToString("D2") + ":" + dt.Millisecond.ToString("D3") + " : " + _Increment.ToString());
        }

        /// <summary>
        /// Fills all 256 slots with _cmd and sends them without touching m_LedStatus, so the next
        /// LightLed frame restores the stored colours.
        /// </summary>
        protected virtual void LightAllLed(byte _cmd)
        {
            try
            {
                byte[] cmd = new byte[256];
                for (int i = 0; i < cmd.Length; i++)
                {
                    cmd[i] = _cmd;
                }
                SendMsgLed(cmd);
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }

        /// <summary>
        /// Every slot starts as LED_OFF, and each button sets the pads of its colour at index
        /// button value + pad offset. Slow blink gives LED_BLINK and any other blink value gives
        /// LED_ON. Mixed colours set several pads, e.g. Orange sets Red and Green, and a colour not
        /// in the switch leaves the button dark. The frame is built under m_LockLed but sent after
        /// the lock is released.
        /// </summary>
        protected virtual void LightLed()
        {
            try
            {
                byte[] cmd = new byte[256];
                lock (m_LockLed)
                {
                    for (int i = 0; i < cmd.Length; i++)
                    {
                        cmd[i] = UdpRalmetroRemoteBase.LED_OFF;
                    }
                    foreach (var ledStatus in m_LedStatus)
                    {
                        byte blink = LED_ON;
                        if (ledStatus.Value.Item2 == RalmetroBlinkEnum.Slow)
                        {
                            blink = LED_BLINK;
                        }
                        switch (ledStatus.Value.Item1)
                        {
                            case RalmetroColorEnum.Red:
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Red] = blink;
                                break;
                            case RalmetroColorEnum.Green:
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Green] = blink;
                                break;
                            case RalmetroColorEnum.Blue:
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Blue] = blink;
                                break;
                            case RalmetroColorEnum.Purple:
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Red] = blink;
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Blue] = blink;
                                break;
                            case RalmetroColorEnum.LightBlue:
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Green] = blink;
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Blue] = blink;
                                break;
                            case RalmetroColorEnum.Orange:
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Red] = blink;
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Green] = blink;
                                break;
                            case RalmetroColorEnum.white:
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Red] = blink;
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Green] = blink;
                                cmd[(int)ledStatus.Key + (int)RalmetroPadOffsetEnum.Blue] = blink;
                                break;
                        }

                    }
                }
                SendMsgLed(cmd);
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }

        /// <summary>
        /// Frame of 32 + 20 + 88 = 140 bytes: the LAN header's msgSize is this total, while the
        /// message header's size is the 88-byte body alone. Every id, reserved and mask field gets
        /// DONT_CHECK_ID.
        /// </summary>
        protected virtual void SendMsgOperationEventStatus()
        {
            try
            {
                RemoteMsg msg = new RemoteMsg();
                msg.lanMsgHeader = BuildMsgLanHeader((ushort)(LanMsgHedV2.Size + MsgHeader.Size + FMsgOprEvtStsV3.Size));
                FMsgOprEvtStsV3 cmd = new FMsgOprEvtStsV3();
                // Each request sent by this class takes the next value of the shared
                // m_TransactionID.
                m_TransactionID++;
                cmd.header = BuildMsgHeader(FMSG_OprEvtStsV3, m_TransactionID, FMsgOprEvtStsV3.Size);
                cmd.unitId_1 = DONT_CHECK_ID;
                for (int i = 0; i < cmd.rsv1.Length; i++)
                {
                    cmd.rsv1[i] = DONT_CHECK_ID;
                }
                for (int i = 0; i < cmd.rsv2.Length; i++)
                {
                    cmd.rsv2[i] = DONT_CHECK_ID;
                }
                cmd.responseSendMode = 11;
                for (int i = 0; i < cmd.gpiInpMskTbl.Length; i++)
                {
                    cmd.gpiInpMskTbl[i] = DONT_CHECK_ID;
                }
                for (int i = 0; i < cmd.cnsInpMskTbl.Length; i++)
                {
                    cmd.cnsInpMskTbl[i] = DONT_CHECK_ID;
                }
                msg.cmd = cmd.ToBytes();
                byte[] data = msg.ToBytes();
                WriteData(data, data.Length);
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }

        /// <summary>
        /// Same framing with the 156-byte body, 208 bytes in all; apart from rtsReq,
        /// responseSendMode and rspIntvlFrm, every field is DONT_CHECK_ID.
        /// </summary>
        protected virtual void SendMsgStatusPooling()
        {
            try
            {
                RemoteMsg msg = new RemoteMsg();
                msg.lanMsgHeader = BuildMsgLanHeader((ushort)(LanMsgHedV2.Size + MsgHeader.Size + FMsgRtsUnitV3.Size));
                FMsgRtsUnitV3 cmd = new FMsgRtsUnitV3();
                m_TransactionID++;
                cmd.header = BuildMsgHeader(FMSG_RtsUnitV3, m_TransactionID, FMsgRtsUnitV3.Size);
                cmd.unitId_1 = DONT_CHECK_ID;
                for (int i = 0; i < cmd.rsv1.Length; i++)
                {
                    cmd.rsv1[i] = DONT_CHECK_ID;
                }
                // Response type
                cmd.rtsReq = 2;
                cmd.responseSendMode = 11;
                cmd.rspIntvlSec = DONT_CHECK_ID;
                cmd.rspIntvlFrm = 1;
                cmd.rspIntvlFrOpt = DONT_CHECK_ID;
                for (int i = 0; i < cmd.rsv2.Length; i++)
                {
                    cmd.rsv2[i] = DONT_CHECK_ID;
                }
                cmd.rtsTypSys = DONT_CHECK_ID;
                cmd.rtsDevBmp = DONT_CHECK_ID;
                for (int i = 0; i < cmd.rtsTypDev.Length; i++)
                {
                    cmd.rtsTypDev[i] = DONT_CHECK_ID;
                }
                for (int i = 0; i < cmd.rsv3.Length; i++)
                {
                    cmd.rsv3[i] = DONT_CHECK_ID;
                }
                msg.cmd = cmd.ToBytes();
                byte[] data = msg.ToBytes();
                WriteData(data, data.Length);
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }

        /// <summary>
        /// Wraps a 256-byte LED table in the 360-byte body, 412 bytes in all. _cmd must hold at
        /// least 256 bytes: a shorter array throws during the copy, the catch logs it and nothing
        /// is sent. Bytes past 256 are ignored.
        /// </summary>
        protected void SendMsgLed(byte[] _cmd)
        {
            try
            {
                RemoteMsg msg = new RemoteMsg();
                msg.lanMsgHeader = BuildMsgLanHeader((ushort)(LanMsgHedV2.Size + MsgHeader.Size + FMsgExPioOut.Size));
                FMsgExPioOut cmd = new FMsgExPioOut();
                m_TransactionID++;
                cmd.header = BuildMsgHeader(FMSG_ExPioOut, m_TransactionID, FMsgExPioOut.Size);
                cmd.unitId_1 = DONT_CHECK_ID;
                for (int i = 0; i < cmd.rsv10.Length; i++)
                {
                    cmd.rsv10[i] = DONT_CHECK_ID;
                }
                for (int i = 0; i < cmd.rsv20.Length; i++)
                {
                    cmd.rsv20[i] = DONT_CHECK_ID;
                }
                for (int i = 0; i < cmd.rsv30.Length; i++)
                {
                    cmd.rsv30[i] = DONT_CHECK_ID;
                }
                cmd.outCmdTblCnt = 256;
                for (int i = 0; i < cmd.outCmdTbl.Length; i++)
                {
                    cmd.outCmdTbl[i] = _cmd[i];
                }
                msg.cmd = cmd.ToBytes();
                byte[] data = msg.ToBytes();
                WriteData(data, data.Length);
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }

        /// <summary>
        /// Switches off the blue pad of each button in the new list, then replaces HeartBeatButtons
        /// under its lock. Buttons dropped from the list keep whatever entry DoAlive last left in
        /// m_LedStatus. A null list sends nothing, and AddRange then throws after Clear, so the
        /// list ends empty and the error is logged.
        /// </summary>
        public void SetHeartBeat(List<UdpRalmetroRemoteButtonEnum> _HeartBeatButtons)
        {
            try
            {
                ResetHeartBeat(_HeartBeatButtons);
                lock (HeartBeatButtons)
                {
                    HeartBeatButtons.Clear();
                    HeartBeatButtons.AddRange(_HeartBeatButtons);
                }
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }

        /// <summary>
        /// Adds or replaces the button's entry. DoSendLed sends the frame, and the finally block
        /// wakes it even if the update failed.
        /// </summary>
        public void ActivateLed(UdpRalmetroRemoteButtonEnum _RemoteButton, RalmetroColorEnum _Color, RalmetroBlinkEnum _Blink)
        {
            try
            {
                lock (m_LockLed)
                {
                    if (!m_LedStatus.ContainsKey(_RemoteButton))
                    {
                        m_LedStatus.Add(_RemoteButton, new Tuple<RalmetroColorEnum, RalmetroBlinkEnum>(_Color, _Blink));
                    }
                    else
                    {
                        m_LedStatus[_RemoteButton] = new Tuple<RalmetroColorEnum, RalmetroBlinkEnum>(_Color, _Blink);
                    }
                }
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
            finally
            {
                if (m_SendLedMRE != null)
                {
                    m_SendLedMRE.Set();
                }
            }
        }

        /// <summary>
        /// Removing a button that has no entry does nothing, but DoSendLed is still woken.
        /// </summary>
        public void DeActivateLed(UdpRalmetroRemoteButtonEnum _RemoteButton)
        {
            try
            {
                lock (m_LockLed)
                {
                    if (m_LedStatus.ContainsKey(_RemoteButton))
                    {
                        m_LedStatus.Remove(_RemoteButton);
                    }
                }
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
            finally
            {
                if (m_SendLedMRE != null)
                {
                    m_SendLedMRE.Set();
                }
            }
        }

        public void ActivateStop()
        {
        }

        public void DeactivatedStop()
        {
        }

        /// <summary>
        /// Sends a frame in which only the listed buttons' blue pads are LED_OFF and every other
        /// slot is LED_DONT_CHANGE. m_LedStatus is not changed, so a later LightLed frame can light
        /// these pads again.
        /// </summary>
        protected virtual void ResetHeartBeat(List<UdpRalmetroRemoteButtonEnum> _HeartBeatButtons)
        {
            try
            {
                if (_HeartBeatButtons != null)
                {
                    byte[] cmd = new byte[256];
                    for (int i = 0; i < cmd.Length; i++)
                    {
                        cmd[i] = LED_DONT_CHANGE;
                    }
                    foreach (var button in _HeartBeatButtons)
                    {
                        cmd[(int)RalmetroPadOffsetEnum.Blue + (int)button] = UdpRalmetroRemoteBase.LED_OFF;
                    }
                    SendMsgLed(cmd);
                }
            }
            catch (Exception _Ex)
            {
                Logger.Error(m_LogType, "", _Ex);
            }
        }

        /// <summary>
        /// responseStatus and the reserved fields are zero; _size is the body length only.
        /// </summary>
        private MsgHeader BuildMsgHeader(UInt16 _commandID, UInt16 _transactionID, UInt16 _size)
        {
            MsgHeader msg = new MsgHeader();
            msg.commandID = _commandID;
            msg.transactionID = _transactionID;
            msg.responseStatus = 0;
            msg.rsv1 = 0;
            msg.rsv2 = 0;
            msg.rsv3 = 0;
            msg.rsv4 = 0;
            msg.rsv5 = 0;
            msg.rsv6 = 0;
            msg.size = _size;
            return msg;
        }

        /// <summary>
        /// msgSize is the whole datagram, headers included; the unit ids come from DEFAULT_UNIT_ID
        /// and DEFAULT_PC_ID.
        /// </summary>
        private LanMsgHedV2 BuildMsgLanHeader(UInt16 _size)
        {
            LanMsgHedV2 msg = new LanMsgHedV2();
            msg.msghIdt = MESSAGE_HEADER_ID;
            msg.msgSize = _size;
            msg.msgFrmt = 0;
            msg.rsv1 = 0;
            msg.rsv2 = 0;
            msg.rsv3 = 0;
            msg.unitId_Hi = DEFAULT_UNIT_ID;
            msg.unitId_Lo = DEFAULT_PC_ID;
            msg.rsv4 = 0;
            return msg;
        }
    }
}
