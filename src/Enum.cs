/*
 * Enumerations for remote models, speed ranges, the serial port kind and the serial remote's
 * buttons, LED colours and blink modes. The Description attributes on the model and speed members
 * hold display text: a model label, or the speed range written as an interval.
 */
using System.ComponentModel;

namespace Lib.Remote
{
    public enum RemoteType
    {
        [Description("SL-RC10")]
        RC10,
        [Description("SL-RC100")]
        RC100
    }

    /// <summary>
    /// Members are 0 and 1, and the Description gives the range as text, either 0 to 100 or -100 to
    /// 100.
    /// </summary>
    public enum SpeedEnum
    {
        [Description("[0,100]")]
        Speed0_100 = 0,
        [Description("[-100,100]")]
        Speed_100_100 = 1
    }


    namespace Serial
    {
        public enum SerialType
        {
            COM = 0
        }

        /// <summary>
        /// The values are used as bit indexes in the LED masks, 0 to 56, so inserting or reordering
        /// members changes which LED lights. Button order also matches the frame bit layout in
        /// WelvoNorRemote.
        /// </summary>
        public enum WelvoNorRemoteButtonEnum
        {
            Button0101 = 0,
            Button0102,
            Button0103,
            Button0104,
            Button0105,
            Button0106,
            Button0107,
            Button0108,
            Button0109,
            Button0110,
            Button0201,
            Button0202,
            Button0203,
            Button0204,
            Button0205,
            Button0206,
            Button0207,
            Button0208,
            Button0209,
            Button0210,
            Button0211,
            Button0212,
            Button0213,
            Button0214,
            Button0301,
            Button0302,
            Button0303,
            Button0304,
            Button0305,
            Button0306,
            Button0401,
            Button0402,
            Button0403,
            Button0404,
            Button0405,
            Button0406,
            Button0501,
            Button0502,
            Button0503,
            Button0504,
            Button0601,
            Button0602,
            Button0603,
            Button0604,
            Button0701,
            Button0702,
            Button0703,
            Button0801,
            Button0802,
            Button0803,
            Button0804,
            Button0805,
            Button0901,
            Button0902,
            Button0903,
            Button0904,
            /// <summary>
            /// Button0905 has value 56, so ActivateLed and DeActivateLed place its bit, 1 &lt;&lt;
            /// 56, in the top byte of the mask, which is the first mask byte they send.
            /// </summary>
            Button0905
        }

        /// <summary>
        /// ActivateLed tests only for Red, so any other value, Green included, selects the green
        /// command codes.
        /// </summary>
        public enum ColorEnum
        {
            Red = 0,
            Green = 1
        }

        /// <summary>
        /// ActivateLed tests only for No, so Yes or any other value selects the blinking command
        /// code.
        /// </summary>
        public enum BlinkEnum
        {
            Yes = 0,
            No = 1
        }
    }
}
