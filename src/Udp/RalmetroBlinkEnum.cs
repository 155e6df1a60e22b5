/*
 * Blink options take values 0 to 3 by order, so reordering members changes their numbers.
 */
namespace Lib.Remote.Udp;

public enum RalmetroBlinkEnum
{
    Yes,
    No,
    Slow,
    Fast
}
