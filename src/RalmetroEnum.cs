/*
 * Blink flags, with Yes as 0 and No as 1, and seven LED colours numbered from 0.
 */
namespace Lib.Remote
{
    public enum RalmetroBlinkEnum
    {
        Yes = 0,
        No = 1
    }
    public enum RalmetroColorEnum
    {
        Red,
        Green,
        Blue,
        Purple,
        LightBlue,
        Orange,
        white
    }
}
