namespace Lib.Remote.Udp;

/// <summary>
/// ボタンの列挙型
/// </summary>
public enum UdpRalmetroRemoteButtonEnum
{
    /// <summary> リモートファンクションキー(1) </summary>
    SWITCH_F1 = 0x10,

    /// <summary>リモートファンクションキー(2)</summary>
    SWITCH_F2 = 0x11,

    /// <summary>リモートファンクションキー(3)</summary>
    SWITCH_F3 = 0x12,

    /// <summary>リモートファンクションキー(4)</summary>
    SWITCH_F4 = 0x13,

    /// <summary>リモートファンクションキー(5)</summary>
    SWITCH_F5 = 0x14,

    /// <summary>リモートファンクションキー(6)</summary>
    SWITCH_F6 = 0x15,

    /// <summary>リモートファンクションキー(7)</summary>
    SWITCH_F7 = 0x16,

    /// <summary>リモートファンクションキー(8)</summary>
    SWITCH_F8 = 0x17,

    /// <summary>リモートファンクションキー(9)</summary>
    SWITCH_F9 = 0x18,

    /// <summary>リモートファンクションキー(0)</summary>
    SWITCH_F0 = 0x19,

    /// <summary>リモートESCキー</summary>
    SWITCH_ESC = 0x1A,

    /// <summary>リモートSHIFTキー</summary>
    SWITCH_SHIFT = 0x1B,

    /// <summary>リモートキー(1)</summary>
    SWITCH_1 = 0x1C,

    /// <summary>リモートキー(2)</summary>
    SWITCH_2 = 0x1D,

    /// <summary>リモートキー(3)</summary>
    SWITCH_3 = 0x1E,

    /// <summary>リモートキー(4)</summary>
    SWITCH_4 = 0x1F,

    /// <summary>リモートキー(5)</summary>
    SWITCH_5 = 0x20,

    /// <summary>リモートキー(6)</summary>
    SWITCH_6 = 0x21,

    /// <summary>リモートキー(7)</summary>
    SWITCH_7 = 0x22,

    /// <summary>リモートキー(8)</summary>
    SWITCH_8 = 0x23,

    /// <summary>リモートキー(9)</summary>
    SWITCH_9 = 0x24,

    /// <summary>リモートキー(0)</summary>
    SWITCH_0 = 0x25,

    /// <summary>リモートCLRキー</summary>
    SWITCH_CLR = 0x26,

    /// <summary>リモートENTキー</summary>
    SWITCH_ENT = 0x27,

    /// <summary>リモートA↑キー</summary>
    SWITCH_A_UP = 0x28,

    /// <summary>リモートB↑キー</summary>
    SWITCH_B_UP = 0x29,

    /// <summary>リモートC↑キー</summary>
    SWITCH_C_UP = 0x2A,

    /// <summary>リモートD↑キー</summary>
    SWITCH_D_UP = 0x2B,

    /// <summary>リモートE↑キー</summary>
    SWITCH_E_UP = 0x2C,

    /// <summary>リモートF↑キー</summary>
    SWITCH_F_UP = 0x2D,

    /// <summary>リモートA↓キー</summary>
    SWITCH_A_DOWN = 0x2E,

    /// <summary>リモートB↓キー</summary>
    SWITCH_B_DOWN = 0x2F,

    /// <summary>リモートC↓キー </summary>
    SWITCH_C_DOWN = 0x30,

    /// <summary>リモートD↓キー</summary>
    SWITCH_D_DOWN = 0x31,

    /// <summary>リモートE↓キー</summary>
    SWITCH_E_DOWN = 0x32,

    /// <summary>リモートF↓キー</summary>
    SWITCH_F_DOWN = 0x33,

    /// <summary> リモートPGM1 </summary>
    SWITCH_PGM1 = 0x34,

    /// <summary>リモートPGM2</summary>
    SWITCH_PGM2 = 0x35,

    /// <summary>リモートPGM1/2</summary>
    SWITCH_PGM12 = 0x36,

    /// <summary>リモートREPLAY</summary>
    SWITCH_REPLAY = 0x37,

    /// <summary>リモートLIVE</summary>
    SWITCH_LIVE = 0x38,

    /// <summary>リモートPLAY</summary>
    SWITCH_PLAY = 0x39,

    /// <summary>リモートPRV CTL</summary>
    SWITCH_PRV_CTL = 0x3A,

    /// <summary>リモートPLST</summary>
    SWITCH_PLST = 0x3B,

    /// <summary>リモートSAVE</summary>
    SWITCH_SAVE = 0x3C,

    /// <summary>リモートIN</summary>
    SWITCH_IN = 0x3D,

    /// <summary>リモートOUT</summary>
    SWITCH_OUT = 0x3E,

    /// <summary>リモートTAKE</summary>
    SWITCH_TAKE = 0x3F,

    /// <summary>リモートTALK</summary>
    SWITCH_TALK = 0x40,
}
