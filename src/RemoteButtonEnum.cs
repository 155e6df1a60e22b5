/*
 * Button codes for a remote. None, Lever and Jog take 0 to 2, and the key codes run without gaps
 * from F1 at 0x10 up to TALK at 0x40, which leaves 3 to 0x0F unassigned.
 */
namespace Lib.Remote
{
    public enum RemoteButtonEnum
    {
        SWITCH_None = 0,
        SWITCH_Lever = 1,
        SWITCH_Jog =2,

        SWITCH_F1 = 0x10,
        SWITCH_F2 = 0x11,
        SWITCH_F3 = 0x12,
        SWITCH_F4 = 0x13,
        SWITCH_F5 = 0x14,
        SWITCH_F6 = 0x15,
        SWITCH_F7 = 0x16,
        SWITCH_F8 = 0x17,
        SWITCH_F9 = 0x18,
        SWITCH_F0 = 0x19,
        SWITCH_ESC = 0x1A,
        SWITCH_SHIFT = 0x1B,

        SWITCH_1 = 0x1C,
        SWITCH_2 = 0x1D,
        SWITCH_3 = 0x1E,
        SWITCH_4 = 0x1F,
        SWITCH_5 = 0x20,
        SWITCH_6 = 0x21,
        SWITCH_7 = 0x22,
        SWITCH_8 = 0x23,
        SWITCH_9 = 0x24,
        SWITCH_0 = 0x25,
        SWITCH_CLR = 0x26,
        SWITCH_ENT = 0x27,

        SWITCH_A_UP = 0x28,
        SWITCH_B_UP = 0x29,
        SWITCH_C_UP = 0x2A,
        SWITCH_D_UP = 0x2B,
        SWITCH_E_UP = 0x2C,
        SWITCH_F_UP = 0x2D,

        /// <summary>
        /// Each DOWN code is its UP code plus 6, for example A_UP 0x28 and A_DOWN 0x2E.
        /// </summary>
        SWITCH_A_DOWN = 0x2E,
        SWITCH_B_DOWN = 0x2F,
        SWITCH_C_DOWN = 0x30,
        SWITCH_D_DOWN = 0x31,
        SWITCH_E_DOWN = 0x32,
        SWITCH_F_DOWN = 0x33,

        /// <summary>
        /// This group runs from PGM1 at 0x34 to TAKE at 0x3F, twelve codes in a row, and TALK
        /// follows at 0x40.
        /// </summary>
        SWITCH_PGM1 =	0x34,
        SWITCH_PGM2	=	0x35,
        SWITCH_PGM12 =	0x36,
        SWITCH_REPLAY =	0x37,
        SWITCH_LIVE	=	0x38,
        SWITCH_PLAY	=	0x39,
        SWITCH_PRV_CTL =0x3a,
        SWITCH_PLST =	0x3b,
        SWITCH_SAVE	=	0x3c,
        SWITCH_IN =		0x3d,
        SWITCH_OUT =	0x3e,
        SWITCH_TAKE	=	0x3f,

        SWITCH_TALK	=	0x40
    }
}
