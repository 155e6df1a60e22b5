using System;

namespace Lib.Remote.Udp
{
    /// <summary>
    /// The values overlap in spirit (TEST = 1 next to BTNSTATE = 2), but each member is a distinct
    /// wire ID.
    /// </summary>
    enum EFuncID : UInt16
    {
        BTNSTATE = 2,
        JOG = 3,
        TBAR = 6,



        TEST = 0x0001,
        LEDALL = 0x0090,
        LEDSWITCH = 0x0091,
        LEDALLBLINK = 0x0092,
        LEDBLINKGROUP = 0x0093,
        LEDBLINKLIGHTED = 0x0094,
        LEDBLINK = 0x0095

    };
    enum LedValue : Byte
    {
        OFF = 0x00,
        RED = 0x01,
        GREEN = 0x02,
        /// <summary>
        /// Bit 0 is red and bit 1 is green, so 3 means both.
        /// </summary>
        REDANDGREEN = 0x03
    };

    /// <summary>
    /// Start of each colour bank in the 256-byte LED table: the entry is the button value plus
    /// the bank offset.
    /// </summary>
    enum RalmetroPadOffsetEnum
    {
        Red = 0,
        Green = 52,
        Blue = 104
    }

    enum RC100FuncID:UInt16
    { 
        BUTTON = 0x8083,
        JOG = 0x8082
    }
}
