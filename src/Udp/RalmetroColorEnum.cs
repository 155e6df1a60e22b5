/*
 * Seven colour choices, numbered 0 to 6 in declaration order.
 */
namespace Lib.Remote.Udp
{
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
