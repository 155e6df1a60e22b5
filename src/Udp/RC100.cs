/*
 * Handles a UDP control panel as a RemoteBase subclass, both reading its buttons and controls and
 * driving its LEDs. The constructor maps each button to a bit in one of two 32-bit words and fills
 * the press and release debounce maps. The send methods wrap LED tables, event-status requests and
 * status-poll requests in a LanMsgHedV2 and a MsgHeader, give each request a new transaction ID,
 * and pass the bytes to WriteData. Replies arrive in Decode, which turns bit changes in the button
 * bitmaps into press and release events and hands lever and dial values to ExecuteLever and
 * ExecuteMove. Each LED method builds a 256-byte table indexed by button value plus colour offset,
 * where LED_DONT_CHANGE marks slots to leave alone.
 */
using System.Collections.Concurrent;
using System.Net;

namespace Lib.Remote.Udp;

/// <summary>
/// Control RC100
/// </summary>
internal class RC100 : RemoteBase
{
    /// <summary>
    /// LED command. don't change.
    /// </summary>
    private const byte LED_DONT_CHANGE = 0xFF;

    /// <summary>
    /// LED command. blinking
    /// </summary>
    private const byte LED_BLINK = 0x11;  // blink

    /// <summary>
    /// LED command. fast blinking
    /// </summary>
    private const byte LED_FAST_BLINK = 0x12;  // fast blink

    /// <summary>
    /// magic value for the beginning of the paquet
    /// </summary>
    private const uint MESSAGE_HEADER_ID = 0x23232323;

    /// <summary>
    /// Default unit Id
    /// </summary>
    private const ushort DEFAULT_UNIT_ID = 1;  // 主に0x01固定

    /// <summary>
    /// Default Pc Id
    /// </summary>
    private const ushort DEFAULT_PC_ID = 0x08;  // 送信元のUnitID　Type2のみ有効

    /// <summary>
    /// no id check
    /// </summary>
    private const ushort DONT_CHECK_ID = 0xFFFF;

    /// <summary>
    /// commandID. LEDコマンド
    /// </summary>
    private const ushort FMSG_ExPioOut = 0x0226;

    /// <summary>
    /// commandID. 空メッセージ
    /// </summary>
    private const ushort FMSG_OnlChkV3 = 0x0201;

    /// <summary>
    /// commandID. ステータスポーリングリクエスト
    /// </summary>
    private const ushort FMSG_RtsUnitV3 = 0x0082;

    /// <summary>
    /// commandID. イベントの設定
    /// </summary>
    private const ushort FMSG_OprEvtStsV3 = 0x0083;

    /// <summary>
    /// last event button value - low
    /// </summary>
    private ulong m_ButtonOldDataLo;

    /// <summary>
    /// last event button value - high 
    /// </summary>
    private ulong m_ButtonOldDataHi;

    /// <summary>
    /// initialize class.
    /// </summary>
    public RC100() : base(916)
    {
        // lo 
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F1, new(false, 0));
        // Each entry pairs a button with (high word, bit index). False selects the low 32-bit
        // field, which Decode reads first, and the index is the bit tested there: this SWITCH_F2
        // entry is tested with mask 0x2, and SWITCH_F1 above it with 0x1. Bits 0 to 31 of the low
        // word are all used, so the remaining buttons go in the high word.
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F2, new(false, 1));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F3, new(false, 2));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F4, new(false, 3));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F5, new(false, 4));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F6, new(false, 5));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F7, new(false, 6));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F8, new(false, 7));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F9, new(false, 8));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F0, new(false, 9));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_ESC, new(false, 10));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_SHIFT, new(false, 11));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_1, new(false, 12));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_2, new(false, 13));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_3, new(false, 14));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_4, new(false, 15));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_5, new(false, 16));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_6, new(false, 17));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_7, new(false, 18));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_8, new(false, 19));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_9, new(false, 20));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_0, new(false, 21));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_CLR, new(false, 22));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_ENT, new(false, 23));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_A_UP, new(false, 24));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_B_UP, new(false, 25));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_C_UP, new(false, 26));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_D_UP, new(false, 27));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_E_UP, new(false, 28));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F_UP, new(false, 29));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_A_DOWN, new(false, 30));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_B_DOWN, new(false, 31));

        // high
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_C_DOWN, new(true, 0));
        // High-word entries use bits 0 to 16 of the second field Decode reads. A change in bits 17
        // to 31 matches no entry and raises no event.
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_D_DOWN, new(true, 1));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_E_DOWN, new(true, 2));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_F_DOWN, new(true, 3));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PGM1, new(true, 4));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PGM2, new(true, 5));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PGM12, new(true, 6));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_REPLAY, new(true, 7));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_LIVE, new(true, 8));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PLAY, new(true, 9));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PRV_CTL, new(true, 10));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_PLST, new(true, 11));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_SAVE, new(true, 12));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_IN, new(true, 13));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_OUT, new(true, 14));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_TAKE, new(true, 15));
        m_ButtonLayouts.Add(RemoteButtonEnum.SWITCH_TALK, new(true, 16));

        // RemoveBounceConfig
        // down
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F1, TimeSpan.FromMilliseconds(50));
        // All the buttons listed here get a 50 ms press debounce time. SWITCH_TALK has a layout
        // entry but is not added to this map or to the release map.
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F2, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F3, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F4, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F5, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F6, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F7, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F8, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F9, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F0, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_ESC, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_SHIFT, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_1, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_2, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_3, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_4, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_5, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_6, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_7, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_8, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_9, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_0, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_CLR, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_ENT, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_A_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_B_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_C_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_D_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_E_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_A_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_B_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_C_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_D_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_E_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_F_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PGM1, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PGM2, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PGM12, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_REPLAY, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_LIVE, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PLAY, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PRV_CTL, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_PLST, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_SAVE, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_IN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_OUT, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigDown.Add(RemoteButtonEnum.SWITCH_TAKE, TimeSpan.FromMilliseconds(50));

        // Up
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F1, TimeSpan.FromMilliseconds(50));
        // The release list matches the press list entry for entry. A button added to the layout is
        // in neither map until it is added to both.
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F2, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F3, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F4, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F5, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F6, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F7, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F8, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F9, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F0, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_ESC, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_SHIFT, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_1, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_2, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_3, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_4, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_5, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_6, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_7, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_8, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_9, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_0, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_CLR, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_ENT, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_A_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_B_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_C_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_D_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_E_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F_UP, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_A_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_B_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_C_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_D_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_E_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_F_DOWN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PGM1, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PGM2, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PGM12, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_REPLAY, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_LIVE, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PLAY, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PRV_CTL, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_PLST, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_SAVE, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_IN, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_OUT, TimeSpan.FromMilliseconds(50));
        m_RemoveBounceConfigUp.Add(RemoteButtonEnum.SWITCH_TAKE, TimeSpan.FromMilliseconds(50));
    }

    /// <summary>
    /// Sets the speed range and zero zone that ExecuteMove and ExecuteLever work with, based on the
    /// speed mode.
    /// </summary>
    public override void UpdateParameters(int moveRate, int speed0Zone, int threshold, SpeedEnum speedEnum, IPAddress ipAddress, int port, int factor)
    {
        // The base call runs first so that the mode-specific assignments below replace the values
        // it set.
        base.UpdateParameters(moveRate, speed0Zone, threshold, speedEnum, ipAddress, port, factor);
        // Speed0_100 gives a one-sided range from 0 to 600 and turns off the zero zone.
        // Speed_100_100 gives a range from -600 to 600 and keeps the caller's zero zone. Any other
        // mode keeps whatever the base class set.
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
    /// decode data
    /// </summary>
    /// <param name="data"></param>
    protected override void Decode(byte[] data)
    {
        // Any exception in parsing, for example a field read past the end of the buffer, is logged
        // and swallowed, so Decode never throws to its caller.
        try
        {
            // Only datagrams of exactly 1420 or 240 bytes are parsed. Any other length is dropped
            // without a log entry.
            if (data.Length is 1420 or 240)
            {
                LanMsgHedV2 lanMsgHedV2 = new();
                MsgHeader msgHeader = new();

                var pos = 0;
                // The two headers are decoded in wire order. Each Decode returns the offset just
                // past what it read, so after the second call pos points at the start of the
                // command body.
                pos = lanMsgHedV2.Decode(data, pos);
                pos = msgHeader.Decode(data, pos);

                // A reply carries its request's command ID with bit 15 set: 0x0083 | 0x8000 =
                // 0x8083 for the event-status reply and 0x0082 | 0x8000 = 0x8082 for the
                // status-poll reply.
                if (msgHeader.commandID == (FMSG_OprEvtStsV3 | 0x8000))
                {
                    // The button bitmaps are read from the fixed offset 178, not from the
                    // header-derived pos. The two 32-bit fields are read back to back, low word
                    // first, and the ref argument moves pos forward.
                    pos = 178;
                    var dataLo = BitUtil.GetUInt32BitField(data, ref pos);
                    var dataHi = BitUtil.GetUInt32BitField(data, ref pos);
                    foreach (var btn in m_ButtonLayouts)
                    {
                        // Turns the layout's bit index into a mask. Bit 23 (SWITCH_ENT) gives
                        // 0x00800000, and bit 31 (SWITCH_B_DOWN) gives 0x80000000 after the cast
                        // to uint.
                        uint flag = (uint)(1 << btn.Value.Item2);
                        if (btn.Value.Item1 == false)
                        {
                            // Only a change fires an event: 0 to 1 is a press, 1 to 0 is a
                            // release, and an unchanged bit does nothing. A held button therefore
                            // gives one press however many replies repeat it. Example: old low
                            // word 0x1 and new low word 0x2 gives SWITCH_F1 up and SWITCH_F2 down.
                            if (((m_ButtonOldDataLo & flag) == 0) && (dataLo & flag) == flag)
                            {
                                ExecuteButtonDown(btn.Key);
                            }
                            else if (((m_ButtonOldDataLo & flag) == flag) && (dataLo & flag) == 0)
                            {
                                ExecuteButtonUp(btn.Key);
                            }                            
                        }
                        else
                        {
                            // Same edge test as above, applied to the high word. For example,
                            // SWITCH_TALK at bit 16 is tested with mask 0x10000.
                            if (((m_ButtonOldDataHi & flag) == 0) && (dataHi & flag) == flag)
                            {
                                ExecuteButtonDown(btn.Key);
                            }
                            else if (((m_ButtonOldDataHi & flag) == flag) && (dataHi & flag) == 0)
                            {
                                ExecuteButtonUp(btn.Key);
                            }
                        }
                    }
                    // The new words are saved only after the loop, so every comparison in the loop
                    // uses the previous reply. Both fields start at zero, so the first reply
                    // reports every set bit as a press.
                    m_ButtonOldDataLo = dataLo;
                    m_ButtonOldDataHi = dataHi;
                }
                else if (msgHeader.commandID == (FMSG_RtsUnitV3 | 0x8000))
                {
                    // The status body is decoded from pos, just past the two headers, unlike the
                    // event branch, which uses a fixed offset.
                    RMsgRtsUnitV3 rmsgRtsUnitV3 = new();
                    rmsgRtsUnitV3.Decode(data, pos);

                    // lever
                    ExecuteLever(rmsgRtsUnitV3.rsSysu.rsSys_Typ1.mcnFdrLogPosi);

                    // The lever value (fader log position) is passed on before the dial count.
                    // Both values come from the rsSys_Typ1 part of the same reply.
                    ExecuteMove(rmsgRtsUnitV3.rsSysu.rsSys_Typ1.mcnDialCnt);
                }
                else
                {
                    // Any other reply, including acknowledgements of LED messages, is only written
                    // to the console as a decimal command ID.
                    Console.WriteLine(msgHeader.commandID);
                }
            }

        }
        catch (Exception ex)
        {
            Lib.Log.Logger.Error(m_LogType, "Decode error", ex);
        }
    }

    /// <summary>
    /// 　Light all LEDs to boot.
    /// </summary>
    protected override void LightAllAtStartup()
    {

        try
        {
            // The table has one byte per LED slot, indexed by button value plus colour offset. It
            // starts as LED_OFF, so every slot not set below is switched off.
            byte[] BootCommand = new byte[256];
            for (int i = 0; i < BootCommand.Length; i++)
            {
                BootCommand[i] = LED_OFF;
            }

            // lightup Blue led
            for (int i = 16; i <= 64; i++)
            {
                // Sets the 49 slots from Blue offset + 16 to Blue offset + 64 inclusive to LED_ON.
                // If the offset puts any of these past index 255, the exception is caught below
                // and nothing is sent.
                BootCommand[i + (int)RalmetroPadOffsetEnum.Blue] = LED_ON;
            }

            // Send cmd to RC100
            SendMsgLed(BootCommand);
        }
        catch (Exception ex)
        {
            Lib.Log.Logger.Error(m_LogType, "LightAllAtStartup error", ex);
        }
    }

    /// <summary>
    /// Light all led
    /// </summary>
    /// <param name="cmd"></param>
    protected override void LightAllLed(byte cmd)
    {
        try
        {
            // Every slot gets the same command byte. DesInit passes LED_OFF to switch the whole
            // panel off in one message.
            byte[] BootCommand = new byte[256];
            for (int i = 0; i < BootCommand.Length; i++)
            {
                BootCommand[i] = cmd;
            }

            // Send cmd to RC100
            SendMsgLed(BootCommand);
        }
        catch (Exception ex)
        {
            Lib.Log.Logger.Error(m_LogType, "LightAllLed error", ex);
        }
    }

    /// <summary>
    /// lighlt led
    /// </summary>
    protected override void LightLed()
    {
        try
        {
            // The table is rebuilt from LED_OFF on every call, so the message states the full
            // desired panel. Any LED without an entry in m_LedStatus ends up off.
            byte[] LedCommand = new byte[256];
            for (int i = 0; i < LedCommand.Length; i++)
            {
                LedCommand[i] = LED_OFF;
            }

            foreach (var btn in m_LedStatus)
            {
                // LED_ON lights the LED steadily, and LED_BLINK makes it blink. A colour not
                // listed in the switch leaves the entry at 0.
                byte ledStatus = LED_ON;

                // Only RalmetroBlinkEnum.Yes selects LED_BLINK. Any other value keeps the steady
                // LED_ON.
                if (btn.Value.Item2 == RalmetroBlinkEnum.Yes)
                {
                    ledStatus = LED_BLINK;
                }

                // Each button has separate red, green and blue slots, and a mixed colour writes
                // the same status to more than one of them. For example, Purple sets both the
                // Red-offset and Blue-offset slots of the button, so both blink or stay lit
                // together.
                switch (btn.Value.Item1)
                {
                    case RalmetroColorEnum.Red:
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Red] = ledStatus;
                        break;
                    case RalmetroColorEnum.Green:
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Green] = ledStatus;
                        break;
                    case RalmetroColorEnum.Blue:
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Blue] = ledStatus;
                        break;
                    case RalmetroColorEnum.Purple:
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Red] = ledStatus;
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Blue] = ledStatus;
                        break;
                    case RalmetroColorEnum.LightBlue:
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Green] = ledStatus;
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Blue] = ledStatus;
                        break;
                    case RalmetroColorEnum.Orange:
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Red] = ledStatus;
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Green] = ledStatus;
                        break;
                    case RalmetroColorEnum.white:
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Red] = ledStatus;
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Green] = ledStatus;
                        LedCommand[(int)btn.Key + (int)RalmetroPadOffsetEnum.Blue] = ledStatus;
                        break;
                }
            }

            // A single message carries the whole table, so every LED is updated together.
            SendMsgLed(LedCommand);
        }
        catch (Exception ex)
        {
            Lib.Log.Logger.Error(m_LogType, "LightLed error", ex);
        }
    }

    /// <summary>
    /// Each call alternates the heartbeat buttons between lit blue and off through ActivateLed and
    /// DeActivateLed, then toggles m_FlipFlap. It then sends a table in which all 256 entries are
    /// LED_DONT_CHANGE.
    /// </summary>
    protected override void DoAlive()
    {
        try
        {
            byte[] LedCommand = new byte[256];
            for (int i = 0; i < LedCommand.Length; i++)
            {
                LedCommand[i] = LED_DONT_CHANGE;
            }

            // The branch depends on m_FlipFlap before the toggle below, so two calls in a row give
            // one on step and one off step.
            if (m_FlipFlap)
            {
                foreach (var btn in HeartBeatButtons)
                {
                    ActivateLed(btn.Key, RalmetroColorEnum.Blue, RalmetroBlinkEnum.No);
                }
            }
            else
            {
                foreach (var btn in HeartBeatButtons)
                {
                    DeActivateLed(btn.Key);
                }
            }

            // The toggle comes before the send, so an exception in SendMsgLed still leaves the
            // next call on the opposite step.
            m_FlipFlap = !m_FlipFlap;
            SendMsgLed(LedCommand);
        }
        catch (Exception ex)
        {
            Lib.Log.Logger.Error(m_LogType, "DoAlive error", ex);
        }
    }

    protected override void DesInit()
    {
        try
        {
            // Switches every LED slot off in one message. Any error is logged, not thrown.
            LightAllLed(LED_OFF);
        }
        catch (Exception ex)
        {
            Lib.Log.Logger.Error(m_LogType, "DesInit error", ex);
        }
    }

    protected override void ResetHeartBeat(List<RemoteButtonEnum> heartBeatButtons)
    {
        try
        {
            // A null list sends nothing and raises no error. An empty list sends a table in which
            // every slot is LED_DONT_CHANGE.
            if (heartBeatButtons != null)
            {
                byte[] LedCommand = new byte[256];
                for (int i = 0; i < LedCommand.Length; i++)
                {
                    // LED_DONT_CHANGE everywhere means only the slots written below change state
                    // on the panel.
                    LedCommand[i] = LED_DONT_CHANGE;
                }

                foreach (var btn in heartBeatButtons)
                {
                    // Only the blue slot of each listed button is turned off. Its red and green
                    // slots stay as they were.
                    LedCommand[(int)RalmetroPadOffsetEnum.Blue + (int)btn] = LED_OFF;
                }

                SendMsgLed(LedCommand);
            }
        }
        catch (Exception ex)
        {
            Lib.Log.Logger.Error(m_LogType, "ResetHeartBeat error", ex);
        }
    }

    /// <summary>
    /// send to rc100 to request update the event button.
    /// SendMsgOperationEventStatus と SendMsgStatusPooling を更新要求処理した後に、
    /// 更新結果をJKのメッセージで受信する
    /// 通信のシーケンス①
    /// 05.00 28/OCT/24　 新規作成
    /// </summary>
    protected override void SendMsgOperationEventStatus()
    {
        try
        {
            // The LAN header size is the total of both headers and the body, while the MsgHeader
            // built below carries only the body size.
            RemoteMsg rc100OutMsg = new()
            {
                lanMsgHeader = BuildMsgLanHeader((ushort)(LanMsgHedV2.Size + MsgHeader.Size + FMsgOprEvtStsV3.Size))
            };

            FMsgOprEvtStsV3 eventStatusMsg = new();
            // The transaction ID is incremented before use, so each request gets a different ID
            // from every other send in this class.
            eventStatusMsg.header = BuildMsgHeader(FMSG_OprEvtStsV3, ++m_TransactionID, FMsgOprEvtStsV3.Size);
            // The unit ID and both reserved arrays are filled with DONT_CHECK_ID (0xFFFF).
            eventStatusMsg.unitId_1 = DONT_CHECK_ID;

            for (int i = 0; i < eventStatusMsg.rsv1.Length; i++)
            {
                eventStatusMsg.rsv1[i] = DONT_CHECK_ID;
            }

            for (int i = 0; i < eventStatusMsg.rsv2.Length; i++)
            {
                eventStatusMsg.rsv2[i] = DONT_CHECK_ID;
            }

            // Uses the same response mode value, 11, as the status-poll request.
            eventStatusMsg.responseSendMode = 11; // pooling mode

            // Both input mask tables are set entirely to 0xFFFF.
            for (int i = 0; i < eventStatusMsg.gpiInpMskTbl.Length; i++)
            {
                eventStatusMsg.gpiInpMskTbl[i] = DONT_CHECK_ID;
            }

            for (int i = 0; i < eventStatusMsg.cnsInpMskTbl.Length; i++)
            {
                eventStatusMsg.cnsInpMskTbl[i] = DONT_CHECK_ID;
            }

            // The body is serialised first and placed in RemoteMsg.cmd, then the whole message
            // with its LAN header is serialised. The reply comes back as command 0x8083 and is
            // handled by the button branch of Decode.
            rc100OutMsg.cmd = eventStatusMsg.ToBytes();
            byte[] dataToSend = rc100OutMsg.ToBytes();

            WriteData(dataToSend, dataToSend.Length);
        }
        catch (Exception ex)
        {
            Lib.Log.Logger.Error(m_LogType, "SendMsgOperationEventStatus error", ex);
        }
    }

    /// <summary>
    /// Respond to status polling
    /// </summary>
    protected override void SendMsgStatusPooling()
    {
        try
        {
            RemoteMsg rc100OutMsg = new()
            {
                lanMsgHeader = BuildMsgLanHeader((ushort)(LanMsgHedV2.Size + MsgHeader.Size + FMsgRtsUnitV3.Size))
            };

            FMsgRtsUnitV3 statusPollingMsg = new();
            // Built the same way as the event-status request, but with command 0x0082 and the
            // FMsgRtsUnitV3 body size.
            statusPollingMsg.header = BuildMsgHeader(FMSG_RtsUnitV3, ++m_TransactionID, FMsgRtsUnitV3.Size);
            statusPollingMsg.unitId_1 = DONT_CHECK_ID;

            for (int i = 0; i < statusPollingMsg.rsv1.Length; i++)
            {
                statusPollingMsg.rsv1[i] = DONT_CHECK_ID;
            }

            // rtsReq is 2 and rspIntvlFrm is 1. The other interval fields, rtsTypSys and rtsDevBmp
            // are set to 0xFFFF.
            statusPollingMsg.rtsReq = 2;
            statusPollingMsg.responseSendMode = 11;
            statusPollingMsg.rspIntvlSec = DONT_CHECK_ID;
            statusPollingMsg.rspIntvlFrm = 1;
            statusPollingMsg.rspIntvlFrOpt = DONT_CHECK_ID;

            for (int i = 0; i < statusPollingMsg.rsv2.Length; i++)
            {
                statusPollingMsg.rsv2[i] = DONT_CHECK_ID;
            }

            statusPollingMsg.rtsTypSys = DONT_CHECK_ID;

            statusPollingMsg.rtsDevBmp = DONT_CHECK_ID;

            // Every entry in rtsTypDev and in the third reserved array is set to 0xFFFF.
            for (int i = 0; i < statusPollingMsg.rtsTypDev.Length; i++)
            {
                statusPollingMsg.rtsTypDev[i] = DONT_CHECK_ID;
            }

            for (int i = 0; i < statusPollingMsg.rsv3.Length; i++)
            {
                statusPollingMsg.rsv3[i] = DONT_CHECK_ID;
            }

            // The reply arrives as command 0x8082, and Decode passes its lever and dial values on.
            rc100OutMsg.cmd = statusPollingMsg.ToBytes();
            byte[] dataToSend = rc100OutMsg.ToBytes();

            WriteData(dataToSend, dataToSend.Length);
        }
        catch (Exception ex)
        {
            Lib.Log.Logger.Error(m_LogType, "SendMsgStatusPooling error", ex);
        }
    }

    /// <summary>
    /// build MsgHeader
    /// </summary>
    /// <param name="_commandID"></param>
    /// <param name="_transactionID"></param>
    /// <param name="_size"></param>
    /// <returns></returns>
    private static MsgHeader BuildMsgHeader(ushort _commandID, ushort _transactionID, ushort _size)
    {
        // The response status and all reserved fields are zero. size is the body size the caller
        // passes, not the full message length.
        return new()
        {
            commandID = _commandID,
            transactionID = _transactionID,
            responseStatus = 0,
            rsv1 = 0,
            rsv2 = 0,
            rsv3 = 0,
            rsv4 = 0,
            rsv5 = 0,
            rsv6 = 0,
            size = _size
        };
    }

    /// <summary>
    /// Build send  header to 
    /// </summary>
    /// <param name="size"></param>
    /// <returns></returns>
    private static LanMsgHedV2 BuildMsgLanHeader(ushort size)
    {
        // Every outgoing message uses this header, so the magic value 0x23232323 and the unit ID
        // pair DEFAULT_UNIT_ID and DEFAULT_PC_ID are the same on all sends. msgSize is the total
        // length the caller computes.
        return new()
        {
            msghIdt = MESSAGE_HEADER_ID,
            msgSize = size,
            msgFrmt = 0,
            rsv1 = 0,
            rsv2 = 0,
            rsv3 = 0,
            unitId_Hi = DEFAULT_UNIT_ID,
            unitId_Lo = DEFAULT_PC_ID,
            rsv4 = 0
        };
    }

    /// <summary>
    /// send message led
    /// </summary>
    /// <param name="cmd"></param>
    private void SendMsgLed(byte[] cmd)
    {
        try
        {
            // The LAN header size is computed from the fixed FMsgExPioOut size, whatever is in
            // cmd.
            RemoteMsg rc100OutMsg = new()
            {
                lanMsgHeader = BuildMsgLanHeader((ushort)(LanMsgHedV2.Size + MsgHeader.Size + FMsgExPioOut.Size))
            };

            FMsgExPioOut ledMsg = new();
            // LED messages use the same transaction counter as the two request methods.
            ledMsg.header = BuildMsgHeader(FMSG_ExPioOut, ++m_TransactionID, FMsgExPioOut.Size);
            ledMsg.unitId_1 = DONT_CHECK_ID;

            // All three reserved arrays are filled with 0xFFFF, like the unit ID.
            for (int i = 0; i < ledMsg.rsv10.Length; i++)
            {
                ledMsg.rsv10[i] = DONT_CHECK_ID;
            }

            for (int i = 0; i < ledMsg.rsv20.Length; i++)
            {
                ledMsg.rsv20[i] = DONT_CHECK_ID;
            }

            for (int i = 0; i < ledMsg.rsv30.Length; i++)
            {
                ledMsg.rsv30[i] = DONT_CHECK_ID;
            }

            // The count is always 256 and does not depend on the length of cmd.
            ledMsg.outCmdTblCnt = 256;

            // Copies outCmdTbl.Length bytes from cmd. A shorter cmd throws
            // IndexOutOfRangeException, which is logged below, and nothing is sent. Any extra
            // bytes in cmd are ignored. Every caller here passes a 256-byte table.
            for (int i = 0; i < ledMsg.outCmdTbl.Length; i++)
            {
                ledMsg.outCmdTbl[i] = cmd[i];
            }

            rc100OutMsg.cmd = ledMsg.ToBytes();
            byte[] dataToSend = rc100OutMsg.ToBytes();

            // Sends the whole serialised message in one write. Its length comes from the
            // serialised bytes, not from msgSize.
            WriteData(dataToSend, dataToSend.Length);
        }
        catch (Exception ex)
        {
            // The errors of all the LED methods end here or in their own catch blocks, so a failed
            // LED update never reaches the caller.
            Lib.Log.Logger.Error(m_LogType, "SendMsgLed error", ex);
        }
    }
}
