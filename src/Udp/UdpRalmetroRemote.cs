/*
 * Turns UDP packets from a remote control panel into button, lever and dial events and passes them
 * to the base class's Execute methods. The constructor builds a table that ties each button to one
 * bit in one of two 32-bit words. It also fills the inherited down and up interval tables, keyed
 * by button. Decode, the base's decode override, checks the packet length and the header command
 * ID. For button packets it compares the two button words against the words kept from the previous
 * button packet to find presses and releases; for jog packets it forwards the lever and dial
 * values. Those two stored words are the only state carried from one call to the next, and only
 * button packets change them.
 */
using Lib.Log;
using System;
using System.Collections.Generic;

namespace Lib.Remote.Udp
{
    /// <summary>
    /// Edges are found against the words of the last button packet this instance decoded, so the
    /// events it raises depend on it receiving one panel's packets in arrival order.
    /// </summary>
    public class UdpRalmetroRemote : UdpRalmetroRemoteBase
    {

        /// <summary>
        /// Maps each button to a pair. Item1 picks the word: false means the low word, read first,
        /// and true means the high word, read second. Item2 is the bit index, 0 to 31, within that
        /// word. For example SWITCH_ENT is (false, 23), so its mask is 1 &lt;&lt; 23 = 0x800000 in
        /// the low word. The table is filled once in the constructor and only read after that.
        /// </summary>
        private readonly Dictionary<UdpRalmetroRemoteButtonEnum, Tuple<bool, int>> m_ButtonLayouts = null;

        // ボタンの押下チェック用
        private ulong m_ButtonOldDataLo = 0x0;
        /// <summary>
        /// Low and high button words from the previous BUTTON packet. Both start at zero, so any
        /// button already held in the first button packet counts as a fresh press. Each word is
        /// loaded from a 32-bit field, so only its lower 32 bits are ever set.
        /// </summary>
        private ulong m_ButtonOldDataHi = 0x0;
        #region public methods 

        /// <summary>
        /// Both tables are filled with Dictionary.Add, so a repeated button key throws
        /// ArgumentException and the object is never created.
        /// </summary>
        public UdpRalmetroRemote() : base()
        {

            // The low word uses bits 0 to 31 for 32 buttons and the high word uses bits 0 to 16
            // for 17 buttons. Each bit index appears once per word, so no two buttons in the same
            // word share a mask.
            m_ButtonLayouts = new Dictionary<UdpRalmetroRemoteButtonEnum, Tuple<bool, int>>();

            // 0~31
            /// <summary>
            /// 【F1】  -  0x0001
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F1, new Tuple<bool, int>(false, 0));

            /// <summary>
            /// 【F2】  -  0x0002
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F2, new Tuple<bool, int>(false, 1));

            /// <summary>
            /// 【F3】  -  0x0004
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F3, new Tuple<bool, int>(false, 2));

            /// <summary>
            /// 【F4】  -  0x0008
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F4, new Tuple<bool, int>(false, 3));

            /// <summary>
            /// 【F5】  -  0x0010
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F5, new Tuple<bool, int>(false, 4));

            /// <summary>
            /// 【F6】  -  0x0020
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F6, new Tuple<bool, int>(false, 5));

            /// <summary>
            /// 【F7】  -  0x0040
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F7, new Tuple<bool, int>(false, 6));

            /// <summary>
            /// 【F8】  -  0x0080
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F8, new Tuple<bool, int>(false, 7));

            /// <summary>
            /// 【F9】  -  0x0100
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F9, new Tuple<bool, int>(false, 8));

            /// <summary>
            /// 【F0】  -  0x0200
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F0, new Tuple<bool, int>(false, 9));

            /// <summary>
            /// 【ESC】    -   0x0400
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_ESC, new Tuple<bool, int>(false, 10));

            /// <summary>
            /// 【SHIFT】  -  0x0800
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_SHIFT, new Tuple<bool, int>(false, 11));

            /// <summary>
            /// 【1】  -  0x1000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_1, new Tuple<bool, int>(false, 12));

            /// <summary>
            /// 【2】  -  0x2000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_2, new Tuple<bool, int>(false, 13));

            /// <summary>
            /// 【3】  -  0x4000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_3, new Tuple<bool, int>(false, 14));

            /// <summary>
            /// 【4】  -  0x8000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_4, new Tuple<bool, int>(false, 15));

            /// <summary>
            /// 【5】  -  0x10000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_5, new Tuple<bool, int>(false, 16));

            /// <summary>
            /// 【6】  -  0x20000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_6, new Tuple<bool, int>(false, 17));

            /// <summary>
            /// 【7】  -  0x40000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_7, new Tuple<bool, int>(false, 18));

            /// <summary>
            /// 【8】  -  0x80000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_8, new Tuple<bool, int>(false, 19));

            /// <summary>
            /// 【9】  -  0x100000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_9, new Tuple<bool, int>(false, 20));

            /// <summary>
            /// 【0】  -  0x200000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_0, new Tuple<bool, int>(false, 21));

            /// <summary>
            /// 【CLR】    -  0x400000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_CLR, new Tuple<bool, int>(false, 22));

            /// <summary>
            /// 【ENT】    -  0x800000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_ENT, new Tuple<bool, int>(false, 23));

            /// <summary>
            /// 【A_UP】   -  0x1000000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_A_UP, new Tuple<bool, int>(false, 24));

            /// <summary>
            /// 【B_UP】   -  0x2000000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_B_UP, new Tuple<bool, int>(false, 25));

            /// <summary>
            /// 【C_UP】   -  0x4000000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_C_UP, new Tuple<bool, int>(false, 26));

            /// <summary>
            /// 【D_UP】   -  0x8000000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_D_UP, new Tuple<bool, int>(false, 27));

            /// <summary>
            /// 【E_UP】   -  0x10000000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_E_UP, new Tuple<bool, int>(false, 28));

            /// <summary>
            /// 【F_UP】   -  0x20000000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F_UP, new Tuple<bool, int>(false, 29));

            /// <summary>
            /// 【A_DOWN】 -  0x40000000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_A_DOWN, new Tuple<bool, int>(false, 30));

            /// <summary>
            /// 【B_DOWN】 -  0x80000000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_B_DOWN, new Tuple<bool, int>(false, 31));

            // 32~48
            /// <summary>
            /// 【C_DOWN】 -  0x1
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_C_DOWN, new Tuple<bool, int>(true, 0));

            /// <summary>
            /// 【D_DOWN】 -  0x2
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_D_DOWN, new Tuple<bool, int>(true, 1));

            /// <summary>
            /// 【E_DOWN】 -  0x4
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_E_DOWN, new Tuple<bool, int>(true, 2));

            /// <summary>
            /// 【F_DOWN】 -  0x8
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F_DOWN, new Tuple<bool, int>(true, 3));

            /// <summary>
            /// 【PGM1】   -  0x10
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PGM1, new Tuple<bool, int>(true, 4));

            /// <summary>
            /// 【PGM2】   -  0x20
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PGM2, new Tuple<bool, int>(true, 5));

            /// <summary>
            /// 【PGM12】  -  0x40
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PGM12, new Tuple<bool, int>(true, 6));

            /// <summary>
            /// 【REPLAY】  -  0x80
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_REPLAY, new Tuple<bool, int>(true, 7));

            /// <summary>
            /// 【LIVE】   -  0x100
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_LIVE, new Tuple<bool, int>(true, 8));

            /// <summary>
            /// 【PLAY】   -  0x200
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PLAY, new Tuple<bool, int>(true, 9));

            /// <summary>
            /// 【PRV_CTL】    -  0x400
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PRV_CTL, new Tuple<bool, int>(true, 10));

            /// <summary>
            /// 【PLST】   -  0x800
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PLST, new Tuple<bool, int>(true, 11));

            /// <summary>
            /// 【SAVE】   -  0x1000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_SAVE, new Tuple<bool, int>(true, 12));

            /// <summary>
            /// 【IN】 -  0x2000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_IN, new Tuple<bool, int>(true, 13));

            /// <summary>
            /// 【OUT】    -  0x4000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_OUT, new Tuple<bool, int>(true, 14));

            /// <summary>
            /// 【TAKE】   -  0x8000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_TAKE, new Tuple<bool, int>(true, 15));

            /// <summary>
            /// 【TALK】   -  0x10000
            /// </summary>
            m_ButtonLayouts.Add(UdpRalmetroRemoteButtonEnum.SWITCH_TALK, new Tuple<bool, int>(true, 16));



            // Per-button intervals for the down direction, stored in an inherited field.
            // TimeSpan(0,0,0,0,n) is n milliseconds. F1 to F9 get 500 ms, F0 gets 100 ms, ESC
            // through ENT get 50 ms, and the rest get 500 ms, except LIVE at 100 ms.
            m_RemoveBounceConfigDown = new Dictionary<UdpRalmetroRemoteButtonEnum, TimeSpan>();
            // With five arguments this is the days, hours, minutes, seconds, milliseconds
            // constructor, so the value is 500 milliseconds, not 500 seconds.
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F1, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F2, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F3, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F4, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F5, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F6, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F7, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F8, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F9, new TimeSpan(0, 0, 0, 0, 500));
            // F0 is the only function key set to 100 ms instead of 500 ms.
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F0, new TimeSpan(0, 0, 0, 0, 100));
            // ESC through ENT, which covers the numeric keys, CLR and ENT, all use the shortest
            // interval here, 50 ms.
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_ESC, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_SHIFT, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_1, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_2, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_3, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_4, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_5, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_6, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_7, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_8, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_9, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_0, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_CLR, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_ENT, new TimeSpan(0, 0, 0, 0, 50));
            // From A_UP onward every listed button returns to 500 ms, and LIVE is the only
            // exception.
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_A_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_B_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_C_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_D_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_E_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_A_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_B_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_C_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_D_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_E_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PGM1, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PGM2, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PGM12, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_REPLAY, new TimeSpan(0, 0, 0, 0, 500));
            // LIVE uses 100 ms, the same as F0.
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_LIVE, new TimeSpan(0, 0, 0, 0, 100));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PLAY, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PRV_CTL, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PLST, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_SAVE, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_IN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_OUT, new TimeSpan(0, 0, 0, 0, 500));
            // TAKE is the last entry, so this table holds 48 keys: all 32 low-word buttons and the
            // first 16 high-word buttons.
            m_RemoveBounceConfigDown.Add(UdpRalmetroRemoteButtonEnum.SWITCH_TAKE, new TimeSpan(0, 0, 0, 0, 500));

            // The up-direction table has exactly the same keys and values as the down table, so
            // both edges of any button use the same interval.
            m_RemoveBounceConfigUp = new Dictionary<UdpRalmetroRemoteButtonEnum, TimeSpan>();
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F1, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F2, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F3, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F4, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F5, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F6, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F7, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F8, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F9, new TimeSpan(0, 0, 0, 0, 500));
            // As in the down table, F0 uses 100 ms.
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F0, new TimeSpan(0, 0, 0, 0, 100));
            // ESC through ENT again use 50 ms.
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_ESC, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_SHIFT, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_1, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_2, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_3, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_4, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_5, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_6, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_7, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_8, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_9, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_0, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_CLR, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_ENT, new TimeSpan(0, 0, 0, 0, 50));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_A_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_B_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_C_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_D_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_E_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F_UP, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_A_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_B_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_C_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_D_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_E_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_F_DOWN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PGM1, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PGM2, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PGM12, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_REPLAY, new TimeSpan(0, 0, 0, 0, 500));
            // LIVE again uses 100 ms.
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_LIVE, new TimeSpan(0, 0, 0, 0, 100));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PLAY, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PRV_CTL, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_PLST, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_SAVE, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_IN, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_OUT, new TimeSpan(0, 0, 0, 0, 500));
            m_RemoveBounceConfigUp.Add(UdpRalmetroRemoteButtonEnum.SWITCH_TAKE, new TimeSpan(0, 0, 0, 0, 500));
        }

        /// <summary>
        /// Only _NewData is parsed. The previous button state comes from m_ButtonOldDataLo and
        /// m_ButtonOldDataHi, which persist across calls. Jog packets and packets of other lengths
        /// leave that state alone.
        /// </summary>
        protected override void Decode(byte[] _OldData, byte[] _NewData)
        {
            // Any exception is logged and swallowed, including a null _NewData or a read past the
            // buffer end. If the failure happens inside the loop, the stored words are not
            // updated, so edges already raised for this packet are raised again on the next button
            // packet.
            try
            {

                // Holds the read position. Each header's Decode returns the position after what it
                // consumed, which chains the two headers together.
                int pos = 0;
                // Only these two lengths are decoded. Any other packet, including an empty one, is
                // dropped with no event and no log.
                if (_NewData.Length == 1420 || _NewData.Length == 240)
                {
                    // Fresh header objects are made for each packet, so nothing from an earlier
                    // packet's header can leak into this one.
                    LanMsgHedV2 lanMsgHed = new LanMsgHedV2();
                    MsgHeader msgHeader = new MsgHeader();
                    // The LAN header is read first, then the message header starting where it
                    // ended. The order matters because each call starts from the position the
                    // previous one returned.
                    pos = lanMsgHed.Decode(_NewData, pos);
                    pos = msgHeader.Decode(_NewData, pos);

                    // commandID chooses the branch: BUTTON, JOG, or anything else. Any other
                    // command ID only has its number written to the console.
                    if (msgHeader.commandID == (ushort)RC100FuncID.BUTTON)
                    {
                        // Jumps to a fixed position instead of continuing from the end of the
                        // header. The button words are therefore read at 178 whatever position the
                        // header decoders returned.
                        pos = 178;// 2 * 89;
                        // The low word is read first, then the high word. ref pos moves forward
                        // between the two reads, so swapping these lines would swap the words and
                        // break the bit mapping in m_ButtonLayouts.
                        ulong dataLo = BitUtil.GetUInt32BitField(_NewData, ref pos);// 1 * 32
                        ulong dataHi = BitUtil.GetUInt32BitField(_NewData, ref pos);// 1 * 32


                        // Each button is checked on its own, so several presses and releases in
                        // one packet each raise their own event.
                        foreach (KeyValuePair<UdpRalmetroRemoteButtonEnum, Tuple<bool, int>> keyValue in this.m_ButtonLayouts)
                        {
                            // The mask is 1u shifted left by the bit index, and every index in the
                            // table is in the range 0 to 31. For example, bit 31 gives 0x80000000
                            // and bit 16 gives 0x10000.
                            uint checkCode = ((uint)0x1) << keyValue.Value.Item2;
                            // Item1 false selects the low word. Otherwise the same test is applied
                            // to the high word in the else branch.
                            if (!keyValue.Value.Item1)
                            {
                                // Lo                               
                                // 元のデータ無し、今のデータ有り
                                if ((this.m_ButtonOldDataLo & checkCode) == 0x0 && (dataLo & checkCode) == checkCode)
                                {
                                    // Rising edge: the bit was 0 in the previous packet and is 1
                                    // now. For F3 (bit 2, mask 0x4), an old low word of 0x0 and a
                                    // new low word of 0x4 raises a down for F3 only.
                                    this.ExecuteButtonDown(keyValue.Key);

                                    
                                        // Logged after the event, once for each changed button. A
                                        // packet with two changes therefore writes two identical
                                        // lines.
                                        DumpCurrentFrame(this.m_ButtonOldDataLo, this.m_ButtonOldDataHi, dataLo, dataHi);
                                    
                                }
                                // 元のデータ有り、今のデータ無し
                                else if ((this.m_ButtonOldDataLo & checkCode) == checkCode && (dataLo & checkCode) == 0x0)
                                {
                                    // Falling edge: the bit was 1 before and is 0 now. A bit that
                                    // stays set or stays clear raises nothing, so holding a button
                                    // across many packets gives one down followed by one up.
                                    this.ExecuteButtonUp(keyValue.Key);
                                    
                                        DumpCurrentFrame(this.m_ButtonOldDataLo, this.m_ButtonOldDataHi, dataLo, dataHi);
                                    
                                }
                            }
                            else
                            {
                                // Hi
                                // 元のデータ無し、今のデータ有り
                                if ((this.m_ButtonOldDataHi & checkCode) == 0x0 && (dataHi & checkCode) == checkCode)
                                {
                                    // High-word rising edge. C_DOWN is bit 0, so a new high word
                                    // of 0x1 over an old high word of 0x0 raises its down.
                                    this.ExecuteButtonDown(keyValue.Key);

                                    
                                        // Same logging as the low-word branch; the log line shows
                                        // both full words, not just the bit that changed.
                                        DumpCurrentFrame(this.m_ButtonOldDataLo, this.m_ButtonOldDataHi, dataLo, dataHi);
                                    
                                }
                                // 元のデータ有り、今のデータ無し
                                else if ((this.m_ButtonOldDataHi & checkCode) == checkCode && (dataHi & checkCode) == 0x0)
                                {
                                    // High-word release, using the same test as the low branch but
                                    // on dataHi and m_ButtonOldDataHi.
                                    this.ExecuteButtonUp(keyValue.Key);

                                    
                                        DumpCurrentFrame(this.m_ButtonOldDataLo, this.m_ButtonOldDataHi, dataLo, dataHi);
                                    
                                }
                            }
                        }

                        // 生成旧数据并递交
                        this.m_ButtonOldDataLo = dataLo;
                        // Both words are stored only after every button has been checked, because
                        // the loop compares against the old values. Storing them earlier would
                        // hide every edge in this packet.
                        this.m_ButtonOldDataHi = dataHi;

                    }
                    else if (msgHeader.commandID == (ushort)RC100FuncID.JOG)
                    {
                        // The jog payload is decoded from the position right after the message
                        // header, unlike the button words, which are read at a fixed position.
                        RMsgRtsUnitV3 rMsgRtsUnitV3 = new RMsgRtsUnitV3();
                        pos = rMsgRtsUnitV3.Decode(_NewData, pos);

                        // The lever handler gets mcnFdrLogPosi and the move handler gets
                        // mcnDialCnt, both exactly as decoded. The stored button words are not
                        // touched here.
                        this.ExecuteLever(rMsgRtsUnitV3.rsSysu.rsSys_Typ1.mcnFdrLogPosi);
                        this.ExecuteMove(rMsgRtsUnitV3.rsSysu.rsSys_Typ1.mcnDialCnt );
                    }
                    else
                    {
                        // 未対応のコード
                        Console.WriteLine((int)msgHeader.commandID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under the inherited m_LogType with an empty message, so the exception
                // carries all the detail.
                Logger.Error(m_LogType, "", ex);
            }
        }

        /// <summary>
        /// Writes the previous and new button words in hex, high word before low word, under a
        /// fixed category name.
        /// </summary>
        private void DumpCurrentFrame(ulong _OldDataLo, ulong _OldDataHi, ulong _DataLo, ulong _DataHi)
        {
            try
            {

                // The X2 format pads to at least two hex digits and grows as needed: 0x4 prints as
                // 04 and 0x800000 prints as 800000.
                Logger.Info("UdpRalmetroRemote_Button",
                     "Old Hi = 0x" + _OldDataHi.ToString("X2")
                    + " Old Lo = 0x" + _OldDataLo.ToString("X2")
                    + " New Hi = 0x" + _DataHi.ToString("X2")
                    + " New Lo = 0x" + _DataLo.ToString("X2"), null);




            }
            catch (Exception ex)
            {
                // A logging failure is caught here, so it cannot escape into Decode's loop and
                // stop the remaining buttons from being checked.
                Logger.Error(m_LogType, "", ex);
            }
        }
        #endregion

        #region private methods 




        /// <summary>
        /// Commandを設定
        /// </summary>
        ///  [commandID][dataFieldLength][contents]
        ///  2byte         2byte          510byte
        protected override void SetCommandForButton(byte[] commandData, UdpRalmetroRemoteButtonEnum _RemoteButton)
        {
        }

        #endregion
    }
}
