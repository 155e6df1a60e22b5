/*
 * Holds a requested LED state for one button: its colour, its blink mode and whether it is on.
 */
namespace Lib.Remote
{
    public struct RemoteButtonLedStatus
    {
        public RemoteButtonEnum Button;
        public Udp.RalmetroColorEnum Color;
        public Udp.RalmetroBlinkEnum Blink;
        public bool IsActivate;
        /// <summary>
        /// isActivate defaults to true.
        /// </summary>
        public RemoteButtonLedStatus(RemoteButtonEnum button, Udp.RalmetroColorEnum color, Udp.RalmetroBlinkEnum blink, bool isActivate = true)
        {
            Button = button;
            Color = color;
            Blink = blink;
            IsActivate = isActivate;
        }
    }
}
