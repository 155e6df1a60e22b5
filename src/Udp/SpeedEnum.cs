/*
 * Names two speed ranges, 0 to 100 and -100 to 100, each carrying its range as Description text.
 */
using System.ComponentModel;

namespace Lib.Remote.Udp
{
    public enum SpeedEnum
    {
        /// <summary>
        /// 0から100の範囲
        /// </summary>
        [Description("[0,100]")]
        Speed0_100,

        /// <summary>
        /// -100から100の範囲
        /// </summary>
        [Description("[-100,100]")]
        Speed_100_100,
    }
}
