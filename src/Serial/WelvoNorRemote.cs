/*
 * Turns 14-byte frames from the remote into button, lever and dial events. Byte 5 selects the
 * kind. Value 0x01 carries button bits in bytes 6 to 13, which are found through a table from each
 * button to a byte index and a bit mask. Values 0x02 and 0x04 pass bytes 12 and 13 to the base
 * class's lever and dial handlers. Any pair where the old or new frame is not 14 bytes is logged
 * and skipped. The base class supplies the serial link, the handler delegates and the LED
 * commands.
 */
using Lib.Log;
using System;
using System.Collections.Generic;

namespace Lib.Remote.Serial
{
    public class WelvoNorRemote : WelvoNorRemoteBase
    {
        /// <summary>
        /// Item1 is the frame byte index and Item2 the bit mask. A button with enum value n sits in
        /// byte 13 - n / 8 at bit n % 8. For example, Button0401 has value 30, which gives byte 10
        /// and mask 1 &lt;&lt; 6, and Button0905 has value 56, which gives byte 6 and bit 0.
        /// </summary>
        private readonly Dictionary<WelvoNorRemoteButtonEnum, Tuple<int, int>> m_ButtonLayouts;
        /// <summary>
        /// Last button frame only. The base class's previous chunk may be a lever or dial frame, so
        /// button bits are compared against this copy instead.
        /// </summary>
        private byte[] ButtonOldData;
        private byte[] LeverOldData;
        private byte[] DialOldData;

        /// <summary>
        /// The flag goes to the base class, where it sets the dial loop's wait to 40 or 33 ms.
        /// </summary>
        public WelvoNorRemote(bool _IsPal) : base(_IsPal)
        {
            m_ButtonLayouts = new Dictionary<WelvoNorRemoteButtonEnum, Tuple<int, int>>
            {
                {WelvoNorRemoteButtonEnum.Button0101, new Tuple<int,int>(13,1 << 0) },
                {WelvoNorRemoteButtonEnum.Button0102, new Tuple<int,int>(13,1 << 1) },
                {WelvoNorRemoteButtonEnum.Button0103, new Tuple<int,int>(13,1 << 2) },
                {WelvoNorRemoteButtonEnum.Button0104, new Tuple<int,int>(13,1 << 3) },
                {WelvoNorRemoteButtonEnum.Button0105, new Tuple<int,int>(13,1 << 4) },
                {WelvoNorRemoteButtonEnum.Button0106, new Tuple<int,int>(13,1 << 5) },
                {WelvoNorRemoteButtonEnum.Button0107, new Tuple<int,int>(13,1 << 6) },
                {WelvoNorRemoteButtonEnum.Button0108, new Tuple<int,int>(13,1 << 7) },
                {WelvoNorRemoteButtonEnum.Button0109, new Tuple<int,int>(12,1 << 0) },
                {WelvoNorRemoteButtonEnum.Button0110, new Tuple<int,int>(12,1 << 1) },
                {WelvoNorRemoteButtonEnum.Button0201, new Tuple<int,int>(12,1 << 2) },
                {WelvoNorRemoteButtonEnum.Button0202, new Tuple<int,int>(12,1 << 3) },
                {WelvoNorRemoteButtonEnum.Button0203, new Tuple<int,int>(12,1 << 4) },
                {WelvoNorRemoteButtonEnum.Button0204, new Tuple<int,int>(12,1 << 5) },
                {WelvoNorRemoteButtonEnum.Button0205, new Tuple<int,int>(12,1 << 6) },
                {WelvoNorRemoteButtonEnum.Button0206, new Tuple<int,int>(12,1 << 7) },
                {WelvoNorRemoteButtonEnum.Button0207, new Tuple<int,int>(11,1 << 0) },
                {WelvoNorRemoteButtonEnum.Button0208, new Tuple<int,int>(11,1 << 1) },
                {WelvoNorRemoteButtonEnum.Button0209, new Tuple<int,int>(11,1 << 2) },
                {WelvoNorRemoteButtonEnum.Button0210, new Tuple<int,int>(11,1 << 3) },
                {WelvoNorRemoteButtonEnum.Button0211, new Tuple<int,int>(11,1 << 4) },
                {WelvoNorRemoteButtonEnum.Button0212, new Tuple<int,int>(11,1 << 5) },
                {WelvoNorRemoteButtonEnum.Button0213, new Tuple<int,int>(11,1 << 6) },
                {WelvoNorRemoteButtonEnum.Button0214, new Tuple<int,int>(11,1 << 7) },
                {WelvoNorRemoteButtonEnum.Button0301, new Tuple<int,int>(10,1 << 0) },
                {WelvoNorRemoteButtonEnum.Button0302, new Tuple<int,int>(10,1 << 1) },
                {WelvoNorRemoteButtonEnum.Button0303, new Tuple<int,int>(10,1 << 2) },
                {WelvoNorRemoteButtonEnum.Button0304, new Tuple<int,int>(10,1 << 3) },
                {WelvoNorRemoteButtonEnum.Button0305, new Tuple<int,int>(10,1 << 4) },
                {WelvoNorRemoteButtonEnum.Button0306, new Tuple<int,int>(10,1 << 5) },
                {WelvoNorRemoteButtonEnum.Button0401, new Tuple<int,int>(10,1 << 6) },
                {WelvoNorRemoteButtonEnum.Button0402, new Tuple<int,int>(10,1 << 7) },
                {WelvoNorRemoteButtonEnum.Button0403, new Tuple<int,int>(9,1 << 0) },
                {WelvoNorRemoteButtonEnum.Button0404, new Tuple<int,int>(9,1 << 1) },
                {WelvoNorRemoteButtonEnum.Button0405, new Tuple<int,int>(9,1 << 2) },
                {WelvoNorRemoteButtonEnum.Button0406, new Tuple<int,int>(9,1 << 3) },
                {WelvoNorRemoteButtonEnum.Button0501, new Tuple<int,int>(9,1 << 4) },
                {WelvoNorRemoteButtonEnum.Button0502, new Tuple<int,int>(9,1 << 5) },
                {WelvoNorRemoteButtonEnum.Button0503, new Tuple<int,int>(9,1 << 6) },
                {WelvoNorRemoteButtonEnum.Button0504, new Tuple<int,int>(9,1 << 7) },
                {WelvoNorRemoteButtonEnum.Button0601, new Tuple<int,int>(8,1 << 0) },
                {WelvoNorRemoteButtonEnum.Button0602, new Tuple<int,int>(8,1 << 1) },
                {WelvoNorRemoteButtonEnum.Button0603, new Tuple<int,int>(8,1 << 2) },
                {WelvoNorRemoteButtonEnum.Button0604, new Tuple<int,int>(8,1 << 3) },
                {WelvoNorRemoteButtonEnum.Button0701, new Tuple<int,int>(8,1 << 4) },
                {WelvoNorRemoteButtonEnum.Button0702, new Tuple<int,int>(8,1 << 5) },
                {WelvoNorRemoteButtonEnum.Button0703, new Tuple<int,int>(8,1 << 6) },
                {WelvoNorRemoteButtonEnum.Button0801, new Tuple<int,int>(8,1 << 7) },
                {WelvoNorRemoteButtonEnum.Button0802, new Tuple<int,int>(7,1 << 0) },
                {WelvoNorRemoteButtonEnum.Button0803, new Tuple<int,int>(7,1 << 1) },
                {WelvoNorRemoteButtonEnum.Button0804, new Tuple<int,int>(7,1 << 2) },
                {WelvoNorRemoteButtonEnum.Button0805, new Tuple<int,int>(7,1 << 3) },
                {WelvoNorRemoteButtonEnum.Button0901, new Tuple<int,int>(7,1 << 4) },
                {WelvoNorRemoteButtonEnum.Button0902, new Tuple<int,int>(7,1 << 5) },
                {WelvoNorRemoteButtonEnum.Button0903, new Tuple<int,int>(7,1 << 6) },
                {WelvoNorRemoteButtonEnum.Button0904, new Tuple<int,int>(7,1 << 7) },
                {WelvoNorRemoteButtonEnum.Button0905, new Tuple<int,int>(6,1 << 0) }
            };
        }





        /// <summary>
        /// A null old frame throws inside the try and is logged, like any other failure here.
        /// </summary>
        protected override void Decode(byte[] _OldData, byte[] _NewData)
        {
            try
            {
                if (_OldData.Length == 14 && _NewData.Length == 14)
                {
                    if (_NewData[5] == 0x01)
                    {
                        // ButtonOldData keeps the last button frame, so a held button reads as
                        // "was down" and only a newly set bit counts as a press.
                        if (ButtonOldData == null)
                        {
                            ButtonOldData = new byte[14];
                        }

                        // The break reports at most one press per frame. The whole frame is then
                        // copied to ButtonOldData, so any other bit that rose in the same frame
                        // counts as already down.
                        foreach (var item in m_ButtonLayouts)
                        {
                            // A press is a bit that is clear in the old frame and set in the new
                            // one. Example: byte 13 going from 0x02 to 0x03 raises bit 0, so
                            // Button0101 fires, while Button0102 stays down and does not fire
                            // again.
                            if ((ButtonOldData[item.Value.Item1] & item.Value.Item2) == 0 && (_NewData[item.Value.Item1] & item.Value.Item2) == item.Value.Item2)
                            {
                                ExecuteButtonDown(item.Key);
                                break;
                            }
                        }
                        // The copy comes after the test so the next frame is compared with this
                        // one. A falling bit, a release, produces no event.
                        Array.Copy(_NewData, ButtonOldData, 14);
                    }
                    else if (_NewData[5] == 0x02)
                    {
                        if (LeverOldData == null)
                        {
                            LeverOldData = new byte[14];
                        }
                        // Byte 12 goes out as the relative value and byte 13 as the absolute
                        // value, each widened to int without change.
                        ExecuteLever(_NewData[12], _NewData[13]);
                    }
                    else if (_NewData[5] == 0x04)
                    {
                        if (DialOldData == null)
                        {
                            DialOldData = new byte[14];
                        }
                        // The base class turns changes in byte 13, the absolute position, into a
                        // signed jog sum.
                        ExecuteMove(_NewData[12], _NewData[13]);
                    }
                }
                else
                {
                    // The message reports both lengths, so a chunk split by the serial read shows
                    // up here.
                    Logger.Info(m_LogType, "Remote - Incorrect size old: " + _OldData.Length + "new: " + _NewData.Length, null);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }

        }

        protected override void SetCommandForButton(byte[] commandData, WelvoNorRemoteButtonEnum _RemoteButton)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }

        
    }
    
    
}
