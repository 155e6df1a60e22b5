/*
 * Turns packets from a remote control panel into button presses and releases, jog moves and T-bar
 * positions, and sends the messages that set its button LEDs. Decode checks each packet's
 * RC10MsgHeader and compares the two 32-bit button words with those kept from the previous packet,
 * reporting only changes. m_ButtonLayouts serves both directions: it tells Decode which bit
 * belongs to each button, and it tells LightLed and LightAllLed which buttons to write. LED
 * messages are lists of (LED index, colour) byte pairs. SendMsgLed frames them with a header
 * before WriteData sends them.
 */
using Lib.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Lib.Remote.Udp
{
    internal class RC10 : RemoteBase
    {
        /// <summary>
        /// Decode drops incoming packets whose header carries a different identity or version.
        /// SendMsgLed puts both values into every outgoing header.
        /// </summary>
        private const uint MSG_IDENTITY = 0x5abcdef0;
        private const byte MSG_VERSION = 0x01;

        /// <summary>
        /// Button words from the last BTNSTATE packet, kept so that edges can be detected. Because
        /// both start at 0, any bit already set in the first packet is reported as a press.
        /// </summary>
        private ulong m_ButtonOldDataLo = 0;
        private ulong m_ButtonOldDataHi = 0;

        /// <summary>
        /// Fills the three tables for all 32 buttons. In m_ButtonLayouts, Item1 picks the word
        /// (false for low, true for high) and Item2 picks the bit within it. The first 16 buttons
        /// use bits 16 to 31 of the low word, and the last 16 use bits 0 to 15 of the high word.
        /// </summary>
        public RC10() : base(1018)
        {
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_ESC, new Tuple<bool, int>(false, 16));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_SHIFT, new Tuple<bool, int>(false, 17));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_1, new Tuple<bool, int>(false, 18));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_2, new Tuple<bool, int>(false, 19));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_3, new Tuple<bool, int>(false, 20));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_4, new Tuple<bool, int>(false, 21));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_5, new Tuple<bool, int>(false, 22));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_6, new Tuple<bool, int>(false, 23));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_7, new Tuple<bool, int>(false, 24));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_8, new Tuple<bool, int>(false, 25));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_9, new Tuple<bool, int>(false, 26));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_0, new Tuple<bool, int>(false, 27));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_CLR, new Tuple<bool, int>(false, 28));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_ENT, new Tuple<bool, int>(false, 29));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_A_DOWN, new Tuple<bool, int>(false, 30));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_B_DOWN, new Tuple<bool, int>(false, 31));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_C_DOWN, new Tuple<bool, int>(true, 0));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_D_DOWN, new Tuple<bool, int>(true, 1));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_E_DOWN, new Tuple<bool, int>(true, 2));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F_DOWN, new Tuple<bool, int>(true, 3));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PGM1, new Tuple<bool, int>(true, 4));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PGM2, new Tuple<bool, int>(true, 5));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PGM12, new Tuple<bool, int>(true, 6));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_REPLAY, new Tuple<bool, int>(true, 7));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_LIVE, new Tuple<bool, int>(true, 8));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PLAY, new Tuple<bool, int>(true, 9));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PRV_CTL, new Tuple<bool, int>(true, 10));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PLST, new Tuple<bool, int>(true, 11));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_SAVE, new Tuple<bool, int>(true, 12));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_IN, new Tuple<bool, int>(true, 13));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_OUT, new Tuple<bool, int>(true, 14));
            m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_TAKE, new Tuple<bool, int>(true, 15));

            // Every button gets the same 50 ms entry here for presses and in
            // m_RemoveBounceConfigUp for releases.
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_ESC, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_SHIFT, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_1, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_2, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_3, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_4, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_5, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_6, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_7, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_8, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_9, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_0, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_CLR, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_ENT, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_A_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_B_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_C_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_D_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_E_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PGM1, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PGM2, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PGM12, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_REPLAY, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_LIVE, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PLAY, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PRV_CTL, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PLST, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_SAVE, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_IN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_OUT, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_TAKE, new TimeSpan(0, 0, 0, 0, 50));


            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_ESC, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_SHIFT, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_1, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_2, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_3, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_4, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_5, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_6, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_7, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_8, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_9, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_0, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_CLR, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_ENT, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_A_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_B_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_C_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_D_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_E_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F_DOWN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PGM1, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PGM2, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PGM12, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_REPLAY, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_LIVE, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PLAY, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PRV_CTL, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PLST, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_SAVE, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_IN, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_OUT, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_TAKE, new TimeSpan(0, 0, 0, 0, 50));
        }

        /// <summary>
        /// Calls the base first, then sets m_MinSpeed, m_MaxSpeed and m_speed0Zone for this panel,
        /// so these values replace anything the base call assigned to them. Speed0_100 gives a
        /// range of 0 to 600 and forces the zero zone to 0, ignoring speed0Zone. Speed_100_100
        /// gives -600 to 600 and keeps the given zone. Any other SpeedEnum value leaves the base's
        /// values in place.
        /// </summary>
        public override void UpdateParameters(int moveRate, int speed0Zone, int threshold, SpeedEnum speedEnum, IPAddress ipAddress, int port, int factor)
        {
            base.UpdateParameters(moveRate, speed0Zone, threshold, speedEnum, ipAddress, port, factor);

            if (speedEnum == SpeedEnum.Speed0_100)
            {
                m_MinSpeed = 0;
                m_MaxSpeed = 600;
                m_speed0Zone = 0;
            }
            else if (speedEnum == SpeedEnum.Speed_100_100)
            {
                m_speed0Zone = speed0Zone;
                m_MinSpeed = -600;
                m_MaxSpeed = 600;
            }


        }

        /// <summary>
        /// Packets with a wrong identity or version, and function IDs other than BTNSTATE, JOG and
        /// TBAR, are ignored without logging. Any exception, such as one from a packet too short
        /// for the reads, is caught and logged here rather than passed to the caller.
        /// </summary>
        protected override void Decode(byte[] data)
        {
            try
            {
                int index = 0;
                RC10MsgHeader header = new RC10MsgHeader();
                // The header read covers the first 16 bytes, so index becomes 16, the offset where
                // the JOG and TBAR payloads are read.
                index = header.Decode(data, index);
                if (header.Identity == MSG_IDENTITY && header.Version == MSG_VERSION)
                {
                    switch (header.FuncID)
                    {
                        case (ushort)EFuncID.BTNSTATE:
                            // The button words are read starting at byte 14, not at the offset
                            // returned by the header. Bytes 14 to 17 form the low word and bytes
                            // 18 to 21 the high word, each least significant byte first.
                            index = 14;

                            ulong buttonL = BitUtil.GetUInt32BitField(data, ref index);
                            ulong buttonH = BitUtil.GetUInt32BitField(data, ref index);

                            // Edge detection per button uses the mask n = 1 << bit. A bit that was
                            // clear and is now set raises a press, one that was set and is now
                            // clear raises a release, and an unchanged bit raises nothing.
                            // Example: SWITCH_1 is low-word bit 18, with mask 0x00040000. An old
                            // low word of 0 and a new one of 0x00040000 gives
                            // ExecuteButtonDown(SWITCH_1); a later low word of 0 then gives
                            // ExecuteButtonUp(SWITCH_1).
                            foreach(KeyValuePair<RemoteButtonEnum, Tuple<bool,int>> v in m_ButtonLayouts)
                            {
                                // Both words are held in ulong, but only their low 32 bits are
                                // filled, and every layout bit is below 32.
                                ulong n = (((ulong)0x01) << v.Value.Item2);
                                if (!v.Value.Item1)
                                {
                                    if ((m_ButtonOldDataLo & n) == 0 && (buttonL & n) == n)
                                    {
                                        ExecuteButtonDown(v.Key);
                                    }
                                    else if((m_ButtonOldDataLo & n) == n && (buttonL & n) == 0)
                                    {
                                        ExecuteButtonUp(v.Key);
                                    }
                                }
                                else
                                {
                                    // High-word buttons use the same test against buttonH and
                                    // m_ButtonOldDataHi. SWITCH_TAKE, for example, is bit 15, with
                                    // mask 0x8000.
                                    if ((m_ButtonOldDataHi & n) == 0 && (buttonH & n) == n)
                                    {
                                        ExecuteButtonDown(v.Key);
                                    }
                                    else if ((m_ButtonOldDataHi & n) == n && (buttonH & n) == 0)
                                    {
                                        ExecuteButtonUp(v.Key);
                                    }
                                }
                            }

                            // The previous words are replaced only after every button has been
                            // compared. If an Execute call throws, the loop stops, the old words
                            // stay, and the next packet is compared against them again.
                            m_ButtonOldDataLo = buttonL;
                            m_ButtonOldDataHi = buttonH;

                            break;
                        case (ushort)EFuncID.JOG:
                            // BitConverter reads four bytes in host byte order, and the cast to
                            // Int16 keeps only the low 16 bits. So an int of 0x0001FFFE becomes -2
                            // before it reaches ExecuteMove.
                            Int16 jogPosition = (Int16)BitConverter.ToInt32(data, index);
                            index += 4;
                            ExecuteMove(jogPosition);
                            break;
                        case (ushort)EFuncID.TBAR:
                            // The lever position is the two bytes at offset 16, read in host byte
                            // order and passed unchanged to ExecuteLever.
                            ushort leverPosition = BitConverter.ToUInt16(data, index);
                            ExecuteLever(leverPosition);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }

        protected override void SendMsgOperationEventStatus()
        {
          
        }

        protected override void SendMsgStatusPooling()
        {
        }

        /// <summary>
        /// Turns every LED in m_ButtonLayouts off by sending the off colour for each button in one
        /// LEDSWITCH message.
        /// </summary>
        protected override void DesInit()
        {
            try
            {
                LightAllLed(LED_OFF);
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }

        /// <summary>
        /// Each call flips m_FlipFlap, so the heartbeat LEDs alternate between steady Blue and off
        /// on successive calls, and a full on-off cycle takes two calls. LightLed sends the Blue
        /// colour as the red-and-green code.
        /// </summary>
        protected override void DoAlive()
        {
            try
            {
                if (m_FlipFlap)
                {
                    foreach (var button in HeartBeatButtons)
                    {
                        ActivateLed(button.Key, RalmetroColorEnum.Blue, RalmetroBlinkEnum.No);
                    }
                }
                else
                {
                    foreach (var button in HeartBeatButtons)
                    {
                        DeActivateLed(button.Key);
                    }
                }

                // If ActivateLed or DeActivateLed throws, this line is skipped, and the next call
                // repeats the same phase.
                m_FlipFlap = !m_FlipFlap;
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "DoAlive error", ex);
            }
        }




        /// <summary>
        /// Shows the startup test pattern. Errors are logged instead of thrown.
        /// </summary>
        protected override void LightAllAtStartup()
        {
            try
            {
                // Startup test: LED_ON makes LightAllLed light every LED red.
                LightAllLed(LED_ON);
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "LightAllAtStartup error", ex);
            }
        }

        /// <summary>
        /// Rebuilds the LED state of all buttons from m_LedStatus, whose values hold the colour in
        /// Item1 and the blink mode in Item2. It sends two messages: LEDSWITCH with the steady
        /// colours, then LEDBLINKGROUP with the fast-blinking ones. A button with blink mode No is
        /// lit only in the first, and one with Fast only in the second. A button missing from
        /// m_LedStatus, or with any other blink mode, is off in both, so it stays dark.
        /// </summary>
        protected override void LightLed()
        {
            try
            {
                List<byte> message = new();

                foreach(KeyValuePair<RemoteButtonEnum, Tuple<bool,int>> v in m_ButtonLayouts)
                {
                    // Each button adds two bytes, the LED index then the colour, so the 32 layout
                    // entries give a 64-byte payload.
                    message.Add(GetLedIndex(v.Key));

                    if (m_LedStatus.ContainsKey(v.Key))
                    {
                        // A blinking LED is set to off in the steady message; its colour goes only
                        // into the blink message below.
                        if (m_LedStatus[v.Key].Item2 == RalmetroBlinkEnum.No)
                        {
                            // Only red, green and red-and-green codes exist. Red and Purple map to
                            // red, Green maps to green, and Blue, LightBlue, Orange, white and any
                            // other colour map to red-and-green.
                            switch (m_LedStatus[v.Key].Item1)
                            {
                                case RalmetroColorEnum.Red:
                                    {
                                        message.Add(GetColor(LedValue.RED));
                                        break;
                                    }
                                case RalmetroColorEnum.Green:
                                    {
                                        message.Add(GetColor(LedValue.GREEN));
                                        break;
                                    }
                                case RalmetroColorEnum.Blue:
                                    {
                                        message.Add(GetColor(LedValue.REDANDGREEN));
                                        break;
                                    }
                                case RalmetroColorEnum.Purple:
                                    {
                                        message.Add(GetColor(LedValue.RED));
                                        break;
                                    }
                                case RalmetroColorEnum.LightBlue:
                                    {
                                        message.Add(GetColor(LedValue.REDANDGREEN));
                                        break;
                                    }
                                case RalmetroColorEnum.Orange:
                                    {
                                        message.Add(GetColor(LedValue.REDANDGREEN));
                                        break;
                                    }
                                case RalmetroColorEnum.white:
                                    {
                                        message.Add(GetColor(LedValue.REDANDGREEN));
                                        break;
                                    }
                                default:
                                    {
                                        message.Add(GetColor(LedValue.REDANDGREEN));
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            message.Add(GetColor(LedValue.OFF));
                        }
                    }
                    else
                    {
                        // Buttons with no entry in m_LedStatus are still written, as off, so every
                        // layout button appears in each message.
                        message.Add(GetColor(LedValue.OFF));
                    }
                }

                SendMsgLed(EFuncID.LEDSWITCH, message);

                // The list can be cleared because SendMsgLed has already copied the bytes into its
                // own list. The blink payload starts with the four fixed bytes below, followed by
                // the same two-byte pairs, for 4 + 64 = 68 bytes.
                message.Clear();
                message.Add(0x05);
                message.Add(0x00);
                message.Add(0x05);
                message.Add(0x00);

                foreach (KeyValuePair<RemoteButtonEnum, Tuple<bool, int>> v in m_ButtonLayouts)
                {
                    message.Add(GetLedIndex(v.Key));

                    if (m_LedStatus.ContainsKey(v.Key))
                    {
                        // Only Fast is sent as blinking. The colour mapping matches the steady
                        // message but uses the codes from GetColorForBlink.
                        if (m_LedStatus[v.Key].Item2 == RalmetroBlinkEnum.Fast)
                        {
                            switch (m_LedStatus[v.Key].Item1)
                            {
                                case RalmetroColorEnum.Red:
                                    {
                                        message.Add(GetColorForBlink(LedValue.RED));
                                        break;
                                    }
                                case RalmetroColorEnum.Green:
                                    {
                                        message.Add(GetColorForBlink(LedValue.GREEN));
                                        break;
                                    }
                                case RalmetroColorEnum.Blue:
                                    {
                                        message.Add(GetColorForBlink(LedValue.REDANDGREEN));
                                        break;
                                    }
                                case RalmetroColorEnum.Purple:
                                    {
                                        message.Add(GetColorForBlink(LedValue.RED));
                                        break;
                                    }
                                case RalmetroColorEnum.LightBlue:
                                    {
                                        message.Add(GetColorForBlink(LedValue.REDANDGREEN));
                                        break;
                                    }
                                case RalmetroColorEnum.Orange:
                                    {
                                        message.Add(GetColorForBlink(LedValue.REDANDGREEN));
                                        break;
                                    }
                                case RalmetroColorEnum.white:
                                    {
                                        message.Add(GetColorForBlink(LedValue.REDANDGREEN));
                                        break;
                                    }
                                default:
                                    {
                                        message.Add(GetColorForBlink(LedValue.REDANDGREEN));
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            // Steady buttons and blinking ones other than Fast get blink code 0x00
                            // here.
                            message.Add(GetColorForBlink(LedValue.OFF));
                        }
                    }
                    else
                    {
                        message.Add(GetColorForBlink(LedValue.OFF));
                    }
                }

                SendMsgLed(EFuncID.LEDBLINKGROUP, message);

            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "LightLed error", ex);
            }
        }

        /// <summary>
        /// Steady colour codes for LEDSWITCH. Each one is the matching code from GetColorForBlink
        /// plus 0x18; for example, red is 0x80 + 0x18 = 0x98. An unknown LedValue gives 0x00, which
        /// differs from the steady off code 0x18.
        /// </summary>
        private static byte GetColor(LedValue ledValue)
        {
            switch (ledValue)
            {
                case LedValue.OFF:
                    return 0x18;
                case LedValue.RED:
                    return 0x98;
                case LedValue.GREEN:
                    return 0x58;
                case LedValue.REDANDGREEN:
                    return 0xD8;
                default:
                    return 0x00;
            }
        }

        /// <summary>
        /// Colour codes for LEDBLINKGROUP. OFF and any unknown LedValue both give 0x00.
        /// </summary>
        private static byte GetColorForBlink(LedValue ledValue)
        {
            switch (ledValue)
            {
                case LedValue.OFF:
                    return 0x00;
                case LedValue.RED:
                    return 0x80;
                case LedValue.GREEN:
                    return 0x40;
                case LedValue.REDANDGREEN:
                    return 0xc0;
                default:
                    return 0x00;
            }
        }

        /// <summary>
        /// Maps the 32 buttons to LED indexes 0x00 to 0x1F in constructor order. The index follows
        /// from the input bit: low-word buttons use bit − 16 (ESC, bit 16, gives 0x00), and
        /// high-word buttons use bit + 16 (TAKE, bit 15, gives 0x1F). Any other button gives 0xFF.
        /// </summary>
        private static byte GetLedIndex(RemoteButtonEnum remoteButton)
        {
            switch (remoteButton)
            {
                case RemoteButtonEnum.SWITCH_ESC:
                    return 0x00;
                case RemoteButtonEnum.SWITCH_SHIFT:
                    return 0x01;
                case RemoteButtonEnum.SWITCH_1:
                    return 0x02;
                case RemoteButtonEnum.SWITCH_2:
                    return 0x03;
                case RemoteButtonEnum.SWITCH_3:
                    return 0x04;
                case RemoteButtonEnum.SWITCH_4:
                    return 0x05;
                case RemoteButtonEnum.SWITCH_5:
                    return 0x06;
                case RemoteButtonEnum.SWITCH_6:
                    return 0x07;
                case RemoteButtonEnum.SWITCH_7:
                    return 0x08;
                case RemoteButtonEnum.SWITCH_8:
                    return 0x09;
                case RemoteButtonEnum.SWITCH_9:
                    return 0x0A;
                case RemoteButtonEnum.SWITCH_0:
                    return 0x0B;
                case RemoteButtonEnum.SWITCH_CLR:
                    return 0x0C;
                case RemoteButtonEnum.SWITCH_ENT:
                    return 0x0D;
                case RemoteButtonEnum.SWITCH_A_DOWN:
                    return 0x0E;
                case RemoteButtonEnum.SWITCH_B_DOWN:
                    return 0x0F;
                case RemoteButtonEnum.SWITCH_C_DOWN:
                    return 0x10;
                case RemoteButtonEnum.SWITCH_D_DOWN:
                    return 0x11;
                case RemoteButtonEnum.SWITCH_E_DOWN:
                    return 0x12;
                case RemoteButtonEnum.SWITCH_F_DOWN:
                    return 0x13;
                case RemoteButtonEnum.SWITCH_PGM1:
                    return 0x14;
                case RemoteButtonEnum.SWITCH_PGM2:
                    return 0x15;
                case RemoteButtonEnum.SWITCH_PGM12:
                    return 0x16;
                case RemoteButtonEnum.SWITCH_REPLAY:
                    return 0x17;
                case RemoteButtonEnum.SWITCH_LIVE:
                    return 0x18;
                case RemoteButtonEnum.SWITCH_PLAY:
                    return 0x19;
                case RemoteButtonEnum.SWITCH_PRV_CTL:
                    return 0x1A;
                case RemoteButtonEnum.SWITCH_PLST:
                    return 0x1B;
                case RemoteButtonEnum.SWITCH_SAVE:
                    return 0x1C;
                case RemoteButtonEnum.SWITCH_IN:
                    return 0x1D;
                case RemoteButtonEnum.SWITCH_OUT:
                    return 0x1E;
                case RemoteButtonEnum.SWITCH_TAKE:
                    return 0x1F;
                default:
                    return 0xff;
            }
        }

        /// <summary>
        /// Sends one LEDSWITCH message with a pair for every button in m_ButtonLayouts. m_LedStatus
        /// is neither read nor changed, and no blink-group message is sent.
        /// </summary>
        protected override void LightAllLed(byte cmd)
        {
            List<byte> message = new List<byte>();
            try
            {
                // The buffer is reused for every button: LED index and colour, the same two-byte
                // entries that LightLed sends.
                byte[] data = new byte[2];
                foreach (var v in m_ButtonLayouts)
                {
                    data[0] = GetLedIndex(v.Key);
                    // Only LED_ON lights the LEDs; any other value turns them off.
                    if (cmd == LED_ON)
                    {
                        data[1] = GetColor(LedValue.RED);
                    }
                    else
                    {
                        data[1] = GetColor(LedValue.OFF);
                    }

                    // AddRange copies the two bytes, so overwriting data on the next pass leaves
                    // the pairs already added intact.
                    message.AddRange(data);
                }

                SendMsgLed(EFuncID.LEDSWITCH, message);
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }


        /// <summary>
        /// Turns off the LED of every entry in HeartBeatButtons. m_FlipFlap is left as it is, so
        /// the next DoAlive continues from the current phase.
        /// </summary>
        protected override void ResetHeartBeat(List<RemoteButtonEnum> heartBeatButtons)
        {
            try
            {
                foreach (var button in HeartBeatButtons)
                {
                    DeActivateLed(button.Key);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }

        /// <summary>
        /// Frames a payload with an RC10MsgHeader and passes the bytes to WriteData. Length counts
        /// only the payload, so a 64-byte LEDSWITCH payload gives Length 64 and an 80-byte packet
        /// once the 16-byte header is included. Every message uses MsgID 1 and status 0. An
        /// exception is logged, not rethrown.
        /// </summary>
        protected void SendMsgLed(EFuncID eFunc, List<byte> cmd)
        {
            List<byte> message = new();
            try
            {
                
                RC10MsgHeader header= new RC10MsgHeader
                {
                    Identity = MSG_IDENTITY,
                    MsgID = 0x01,
                    FuncID = (ushort)eFunc,
                    Status = 0x00,
                    Version = MSG_VERSION,
                    Reserve = 0x00
                };

                header.Length = (ushort)cmd.Count;
                message.AddRange(header.ToBytes());
                message.AddRange(cmd);


                // message.Count equals the array length: the header bytes plus the payload.
                WriteData(message.ToArray(), message.Count);

            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }

    }
}
