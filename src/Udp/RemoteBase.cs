/*
 * Turns decoded input from a UDP remote into callbacks and keeps the remote's LED state. The
 * protected Execute methods take decoded input: buttons pass a per-button debounce, a lever
 * position is mapped to a clamped speed, and dial positions become both step events and an
 * accumulated jog value. StartWork adds three long-running loops to the network loop. DoGetMove
 * moves the jog accumulator into a queue each tick, DoMove averages that queue into DialMove, and
 * DoSendLed calls LightLed after any LED change or once a second. LED requests are stored in
 * m_LedStatus for LightLed to read, and a reconnect resets the dial, lever and LED state.
 */
using Lib.Log;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Remote.Udp
{
    /// <summary>
    /// Adds input interpretation and LED bookkeeping to RemoteNetwork's socket loop, and still
    /// leaves Decode, DoAlive, DesInit and LightAllAtStartup abstract.
    /// </summary>
    public abstract class RemoteBase : RemoteNetwork
    {
        /// <summary>
        /// The handlers default to console writers, so events show up with no handler attached.
        /// Assigning null turns one off, because every call site guards with a null check or a
        /// null-conditional invoke.
        /// </summary>
        public Action<RemoteButtonEnum> ButtonDown { get; set; } = ExecuteDefaultButtonDown;
        public Action<RemoteButtonEnum> ButtonUp { get; set; } = ExecuteDefaultButtonUp;

        /// <summary>
        /// The bounce handlers fire instead of ButtonDown and ButtonUp when a press or release
        /// falls inside that button's debounce window.
        /// </summary>
        public Action<RemoteButtonEnum> ButtonBounceDown { get; set; } = ExecuteDefaultButtonBounceDown;
        public Action<RemoteButtonEnum> ButtonBounceUp { get; set; } = ExecuteDefaultButtonBounceUp;

        /// <summary>
        /// DialMove runs on the DoMove thread with an averaged jog value, or with 0 once the dial
        /// has gone idle. DialStep gets true or false for a single dial move larger than 50 in
        /// either direction.
        /// </summary>
        public Action<int> DialMove { get; set; } = ExecuteDefaultDialMove;
        public Action<bool> DialStep { get; set; } = ExecuteDefaultDialStep;


        /// <summary>
        /// Receives the speed clamped to the m_MinSpeed..m_MaxSpeed range, plus flags telling
        /// whether the lever is inside the low or the high capture zone.
        /// </summary>
        public Action<int, bool, bool> LeverMove { get; set; } = ExecuteDefaultLeverMove;


        protected const byte LED_OFF = 0x00;
        protected const byte LED_ON = 0x01;

        /// <summary>
        /// The receive path adds to m_JogValue with Interlocked.Add, and DoGetMove takes it with
        /// Interlocked.Exchange. The flag tells DoGetMove that there is something to collect.
        /// </summary>
        private int m_JogValue = 0;
        private bool m_JogValueIsIncremented = false;

        /// <summary>
        /// These events only cut short the timed waits of DoMove and DoGetMove. Dispose sets them
        /// so that both loops notice the exit condition at once.
        /// </summary>
        private readonly AutoResetEvent m_MoveARE = new AutoResetEvent(false);
        private readonly AutoResetEvent m_GetMoveARE = new AutoResetEvent(false);

        protected int m_moveRate;

        /// <summary>
        /// Null until the first lever sample after a connect; later it holds the last position that
        /// was reported through LeverMove.
        /// </summary>
        private int? m_PreviousLeverPosition;

        /// <summary>
        /// The observed lever range. It starts at the constructor's bounds and only ever widens, in
        /// ExecuteLever.
        /// </summary>
        private int m_MinLever;
        private int m_MaxLever;
        /// <summary>
        /// The capture-zone size per unit of usable travel (m_tbarValue minus m_speed0Zone), as
        /// used in ExecuteLever.
        /// </summary>
        private int m_LeverThresholdOn1000;

        /// <summary>
        /// The signs of m_MinSpeed and m_MaxSpeed select which mapping ExecuteLever uses, and the
        /// same two values clamp the speed it reports.
        /// </summary>
        protected double m_MaxSpeed;

        protected double m_MinSpeed;

        /// <summary>
        /// The width of the zero-speed zone, in lever units, taken out of m_tbarValue's travel.
        /// </summary>
        protected int m_speed0Zone;

        /// <summary>
        /// The full lever travel, used as the denominator when positions are scaled to speeds.
        /// </summary>
        protected int m_tbarValue;

        /// <summary>
        /// Multiplies m_moveRate to give the idle time after which DoGetMove queues a single 0.
        /// </summary>
        protected int m_factor;

        protected readonly Dictionary<RemoteButtonEnum, Tuple<bool, int>> m_ButtonLayouts =
            new Dictionary<RemoteButtonEnum, Tuple<bool, int>>();


        protected ConcurrentDictionary<RemoteButtonEnum, Tuple<RalmetroColorEnum, RalmetroBlinkEnum>> m_LedStatus =
            new ConcurrentDictionary<RemoteButtonEnum, Tuple<RalmetroColorEnum, RalmetroBlinkEnum>>();

        /// <summary>
        /// Holds the time of the last executed press per button. DateTime.MinValue means that
        /// button has no open debounce window.
        /// </summary>
        private readonly ConcurrentDictionary<RemoteButtonEnum, DateTime> m_RemoveBounceDown =
            new ConcurrentDictionary<RemoteButtonEnum, DateTime>();

        private readonly ConcurrentDictionary<RemoteButtonEnum, DateTime> m_RemoveBounceUp =
            new ConcurrentDictionary<RemoteButtonEnum, DateTime>();

        /// <summary>
        /// Debounce windows per button. A button with no entry here never bounces.
        /// </summary>
        protected Dictionary<RemoteButtonEnum, TimeSpan> m_RemoveBounceConfigDown =
            new Dictionary<RemoteButtonEnum, TimeSpan>();

        protected Dictionary<RemoteButtonEnum, TimeSpan> m_RemoveBounceConfigUp =
            new Dictionary<RemoteButtonEnum, TimeSpan>();

        /// <summary>
        /// Filled by SetHeartBeat, with each listed button starting at 0.
        /// </summary>
        protected ConcurrentDictionary<RemoteButtonEnum, int>
            HeartBeatButtons = new ConcurrentDictionary<RemoteButtonEnum, int>();

        /// <summary>
        /// While set, these flags make IncrementJogValue and IncrementStep discard their first
        /// delta. Both are reset on each reconnect.
        /// </summary>
        private bool m_FirstIncrementJogValue = true;
        private bool m_FirstIncrementStep = true;

        /// <summary>
        /// Set by every method that changes LEDs, to wake DoSendLed before its one-second timeout.
        /// </summary>
        private readonly AutoResetEvent m_SendLedARE = new AutoResetEvent(false);

        /// <summary>
        /// A queue between the DoGetMove producer and the DoMove consumer. Both sides touch it only
        /// while holding m_JogValuesLock.
        /// </summary>
        private readonly List<int> m_JogValues = new List<int>();
        private readonly object m_JogValuesLock = new object();

        /// <summary>
        /// The jog and step paths each keep a separate previous position, and both are cleared on
        /// reconnect.
        /// </summary>
        private short? m_PreviousDialPosition;
        private short? m_PreviousStepPosition;
        protected bool m_FlipFlap;

        /// <summary>
        /// tbarvalue sets the lever travel. The lever range starts at 350..650 and widens as
        /// ExecuteLever sees positions outside it.
        /// </summary>
        protected RemoteBase(int tbarvalue)
        {
            m_tbarValue = tbarvalue;

            m_MinLever = 350;
            m_MaxLever = 650;
        }

        /// <summary>
        /// Must run before StartWork's loops need these values. m_IPEndPointSend is where WriteData
        /// sends, and m_IPAddress with m_Port is the only source that ReadInfoCallback accepts.
        /// </summary>
        public virtual void UpdateParameters(int moveRate, int speed0Zone, int threshold,
                        SpeedEnum speedEnum, IPAddress ipAddress, int port,
                                              int factor)
        {
            m_moveRate = moveRate;

            m_factor = factor;

            m_LeverThresholdOn1000 = threshold;

            m_speed0Zone = speed0Zone;

            m_IPAddress = ipAddress;
            m_Port = port;
            m_IPEndPointSend = new IPEndPoint(ipAddress, port);

        }

        /// <summary>
        /// The three local loops and the base DoWork loop all run until disposedValue becomes true.
        /// </summary>
        public override void StartWork()
        {
            Task.Factory.StartNew(DoMove, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(DoGetMove, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(DoSendLed, TaskCreationOptions.LongRunning);
            base.StartWork();
        }

        /// <summary>
        /// The base Dispose runs first: it sets disposedValue, runs DesInit while the button layouts
        /// are still there and closes the socket. Then the events are signalled, so that every
        /// worker loop wakes at once and sees the exit condition instead of waiting out its timeout.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    base.Dispose(disposing);
                    m_MoveARE.Set();
                    m_GetMoveARE.Set();
                    m_SendLedARE.Set();


                    // The tables are cleared only after base.Dispose has returned, because DesInit
                    // runs inside it.
                    m_ButtonLayouts.Clear();
                    m_LedStatus.Clear();


                    m_RemoveBounceDown.Clear();
                    m_RemoveBounceUp.Clear();
                    m_RemoveBounceConfigDown.Clear();
                    m_RemoveBounceConfigUp.Clear();


                    // Nulling the handlers means any event still decoded while a loop winds down
                    // invokes nothing, since every call site guards against null.
                    DialMove = null;
                    DialStep = null;
                    LeverMove = null;
                    ButtonDown = null;
                    ButtonUp = null;
                    ButtonBounceDown = null;
                    ButtonBounceUp = null;
                }
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// DoWork calls this when a socket is created and again every 20 alive ticks. Exceptions
        /// are logged here, so a failed send does not make DoWork tear down the socket.
        /// </summary>
        protected override void Init()
        {
            try
            {

                SendMsgOperationEventStatus();
                SendMsgStatusPooling();
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "Init error", ex);
            }
        }

        protected override void SetIsConnected(bool isConnected)
        {
            try
            {

                // After a reconnect, stale previous positions would produce a spurious jump. They
                // are cleared, and the first-delta flags are set again, so the first samples only
                // re-establish a baseline.
                if (isConnected == true)
                {
                    m_FirstIncrementJogValue = true;
                    m_FirstIncrementStep = true;
                    m_PreviousLeverPosition = null;
                    m_PreviousDialPosition = null;
                    m_PreviousStepPosition = null;

                    // Requested LED states are dropped on reconnect. DoWork calls
                    // LightAllAtStartup right after this returns.
                    m_LedStatus.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
            base.SetIsConnected(isConnected);
        }

        /// <summary>
        /// A press runs ButtonDown if this is the first press of the button, if the button has no
        /// configured window, or if more than its window has passed since the last executed press.
        /// Bounced presses do not move the timestamp, so the window is measured from the last
        /// executed press.
        /// </summary>
        protected void ExecuteButtonDown(RemoteButtonEnum remoteButton)
        {
            bool excute = false;
            DateTime currentTime = DateTime.Now;

            if (m_RemoveBounceDown.TryGetValue(remoteButton, out DateTime lastUsed))
            {
                if (m_RemoveBounceConfigDown.TryGetValue(remoteButton, out TimeSpan span))
                {
                    if (currentTime - lastUsed > span)
                    {
                        excute = true;
                    }
                }
                else
                {
                    excute = true;
                }
            }
            else
            {
                // First sighting of the button: its entry is created and the press is executed
                // unconditionally.
                m_RemoveBounceDown.TryAdd(remoteButton, DateTime.MinValue);
                excute = true;
            }

            if (excute == true)
            {
                // Executed presses also reset every other button's time; see SetLastUsedTime.
                SetLastUsedTime(m_RemoveBounceDown, remoteButton, currentTime);

                ButtonDown?.Invoke(remoteButton);

                Logger.Info(m_LogType, "UdpRalmetroRemote_Button Down on " + remoteButton.ToString());
            }
            else
            {
                ButtonBounceDown?.Invoke(remoteButton);
                Logger.Info(m_LogType, "UdpRalmetroRemote_Button bounce Down on " + remoteButton.ToString());
            }
        }

        /// <summary>
        /// Works like ExecuteButtonDown, but with its own timestamps and windows for releases.
        /// </summary>
        protected void ExecuteButtonUp(RemoteButtonEnum remoteButton)
        {
            bool excute = false;
            DateTime currentTime = DateTime.Now;

            if (m_RemoveBounceUp.TryGetValue(remoteButton, out DateTime lastUsedUp))
            {
                if (m_RemoveBounceConfigUp.TryGetValue(remoteButton, out TimeSpan span))
                {
                    if (currentTime - lastUsedUp > span)
                    {
                        excute = true;
                    }
                }
                else
                {
                    excute = true;
                }
            }
            else
            {
                m_RemoveBounceUp.TryAdd(remoteButton, DateTime.MinValue);
                excute = true;
            }

            if (excute == true)
            {
                SetLastUsedTime(m_RemoveBounceUp, remoteButton, currentTime);

                ButtonUp?.Invoke(remoteButton);

                Logger.Info(m_LogType, "UdpRalmetroRemote_Button Up on " + remoteButton.ToString());
            }
            else
            {
                ButtonBounceUp?.Invoke(remoteButton);
                Logger.Info(m_LogType, "UdpRalmetroRemote_Button Bounce Up on " + remoteButton.ToString());
            }
        }

        /// <summary>
        /// Resets every tracked button to DateTime.MinValue before stamping the current one, so
        /// pressing a different button closes the window of the previous one. For example, with a
        /// 300 ms window: A at 0 ms executes, A at 100 ms bounces, B at 150 ms resets A, and A at
        /// 200 ms executes. Errors are logged and swallowed.
        /// </summary>
        private void SetLastUsedTime(ConcurrentDictionary<RemoteButtonEnum, DateTime> removeBounce, RemoteButtonEnum remoteButton, DateTime currenTime)
        {
            try
            {
                List<RemoteButtonEnum> keys = new List<RemoteButtonEnum>();
                keys.AddRange(removeBounce.Keys);
                //update all remove bounce
                foreach (var key in keys)
                {
                    removeBounce[key] = DateTime.MinValue;
                }

                //then update current button key
                removeBounce[remoteButton] = currenTime;
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }
        private static void ExecuteDefaultButtonDown(RemoteButtonEnum remoteButton)
        {
            Console.WriteLine("Down on " + remoteButton.ToString());
        }

        private static void ExecuteDefaultButtonUp(RemoteButtonEnum remoteButton)
        {
            Console.WriteLine("Up on " + remoteButton.ToString());
        }

        /// <summary>
        /// The bounce defaults print the same text as the plain handlers.
        /// </summary>
        private static void ExecuteDefaultButtonBounceDown(RemoteButtonEnum remoteButton)
        {
            Console.WriteLine("Down on " + remoteButton.ToString());
        }

        private static void ExecuteDefaultButtonBounceUp(RemoteButtonEnum remoteButton)
        {
            Console.WriteLine("Up on " + remoteButton.ToString());
        }

        /// <summary>
        /// Maps an absolute lever position to a speed, widens the observed lever range, and reports
        /// through LeverMove when the position has moved more than 4 since the last report.
        /// </summary>
        protected void ExecuteLever(int absolutePosition)
        {
            int speed = 0;

            double tPos = absolutePosition;

            // With a negative minimum and a positive maximum, the usable travel is split in
            // proportion to the two speeds, with the zero zone between. For example, with
            // m_tbarValue 1000, m_speed0Zone 100, min -100 and max 200: tSpeedCalMin is 300,
            // tSpeedCalMax is 600, and both factors are 1/3. Positions 300..400 give 0, position 0
            // gives -100, and position 1000 gives (1000-100-300)/3 = 200.
            if (m_MinSpeed < 0 && m_MaxSpeed > 0)
            {
                double tSpeedCalMin = (m_tbarValue - m_speed0Zone) * (Math.Abs(m_MinSpeed) / (Math.Abs(m_MaxSpeed) + Math.Abs(m_MinSpeed)));
                double tMinFactor = Math.Abs(m_MinSpeed) / tSpeedCalMin;

                double tSpeedCalMax = (m_tbarValue - m_speed0Zone) * (Math.Abs(m_MaxSpeed) / (Math.Abs(m_MaxSpeed) + Math.Abs(m_MinSpeed)));
                double tMaxFactor = Math.Abs(m_MaxSpeed) / tSpeedCalMax;

                if (tPos >= tSpeedCalMin && tPos <= (m_tbarValue - tSpeedCalMax))
                {
                    speed = 0;
                }
                else if (tPos < tSpeedCalMin)
                {
                    tPos -= tSpeedCalMin;
                    speed = (int)(tPos * tMinFactor);
                }
                else if (tPos > (m_tbarValue - tSpeedCalMax))
                {
                    tPos = tPos - m_speed0Zone - tSpeedCalMin;
                    speed = (int)(tPos * tMaxFactor);
                }

            }
            else if (m_MinSpeed < 0 && m_MaxSpeed <= 0)
            {
                tPos *= (-1);
                speed = (int)(tPos * (Math.Abs(m_MaxSpeed) + Math.Abs(m_MinSpeed)) / m_tbarValue);
            }
            else if (m_MinSpeed >= 0 && m_MaxSpeed > 0)
            {
                speed = (int)(tPos * (Math.Abs(m_MaxSpeed) + Math.Abs(m_MinSpeed)) / m_tbarValue);
            }


            if (absolutePosition < m_MinLever)
            {
                m_MinLever = absolutePosition;
            }

            if (absolutePosition > m_MaxLever)
            {
                m_MaxLever = absolutePosition;
            }

            bool lever_VeryLow = false;
            bool lever_VeryHigh = false;

            // The capture zones are sized from the observed range. For example, with the initial
            // 350..650, a threshold of 50, m_tbarValue 1000 and zone 100, the size is 300*50/900 =
            // 16. That gives lowLeverThreshold 358 and highLeverThreshold 642.
            int smallCaptureZoneSize = (m_MaxLever - m_MinLever) * m_LeverThresholdOn1000 / (m_tbarValue - m_speed0Zone);

            int lowLeverThreshold = m_MinLever + smallCaptureZoneSize / 2;
            int highLeverThreshold = m_MaxLever - (smallCaptureZoneSize / 2);

            if (LeverMove != null)
            {
                // The first sample after a connect is only stored, to serve as the baseline.
                if (m_PreviousLeverPosition.HasValue == false)
                {
                    m_PreviousLeverPosition = absolutePosition;
                }
                else if (Math.Abs(m_PreviousLeverPosition.Value - absolutePosition) > 4)
                {
                    if (absolutePosition < lowLeverThreshold)
                    {
                        lever_VeryLow = true;
                    }
                    if (absolutePosition > highLeverThreshold)
                    {
                        lever_VeryHigh = true;
                    }

                    // Clamping applies only on the reporting path. The mappings above can exceed
                    // the limits, for example with positions beyond m_tbarValue.
                    if (speed < m_MinSpeed)
                    {
                        speed = (int)m_MinSpeed;
                    }

                    if (speed > m_MaxSpeed)
                    {
                        speed = (int)m_MaxSpeed;
                    }

                    LeverMove?.Invoke(speed, lever_VeryLow, lever_VeryHigh);

                    m_PreviousLeverPosition = absolutePosition;
                }
            }
        }

        private static void ExecuteDefaultLeverMove(int speed, bool _VeryLow, bool _VeryHigh)
        {
            DateTime now = DateTime.Now;

            Console.WriteLine("Execute Lever Move at " + now.Second.ToString("D2") + ":" + now.Millisecond.ToString("D3") + " : " + speed.ToString());
        }
        /// <summary>
        /// The first sample after a connect sets both baselines. Later samples feed
        /// IncrementJogValue and IncrementStep only when the position has actually changed.
        /// </summary>
        protected void ExecuteMove(short absolutePosition)
        {
            if (DialMove != null)
            {

                if (!m_PreviousDialPosition.HasValue || !m_PreviousStepPosition.HasValue)
                {
                    m_PreviousDialPosition = absolutePosition;
                    m_PreviousStepPosition = absolutePosition;
                }
                else if (m_PreviousDialPosition.Value != absolutePosition)
                {
                    IncrementJogValue(m_PreviousDialPosition.Value, absolutePosition);
                    m_PreviousDialPosition = absolutePosition;

                    IncrementStep(m_PreviousStepPosition.Value, absolutePosition);
                    m_PreviousStepPosition = absolutePosition;
                }
            }
        }

        /// <summary>
        /// Each delta is judged on its own and is not summed. Moves of 50 or less in either
        /// direction produce no step.
        /// </summary>
        private void IncrementStep(short previousAbsolutePosition, short newAbsolutePosition)
        {
            if (!m_FirstIncrementStep)
            {
                int increment = GetIncrement(previousAbsolutePosition, newAbsolutePosition);
                if (increment > 50)
                {
                    DialStep?.Invoke(true);
                }
                else if (increment < -50)
                {
                    DialStep?.Invoke(false);
                }
            }
            else
            {
                m_FirstIncrementStep = false;
            }
        }

        /// <summary>
        /// Accumulates the delta for DoGetMove to collect. The flag is also raised when the delta
        /// is 0 but a total is still pending.
        /// </summary>
        private void IncrementJogValue(short previousAbsolutePosition, short newAbsolutePosition)
        {
            if (!m_FirstIncrementJogValue)
            {
                int increment = GetIncrement(previousAbsolutePosition, newAbsolutePosition);
                Interlocked.Add(ref m_JogValue, increment);
                if (increment != 0 || m_JogValue != 0)
                {
                    m_JogValueIsIncremented = true;
                }
            }
            else
            {
                m_FirstIncrementJogValue = false;
            }
        }

        /// <summary>
        /// Returns the wrap-corrected signed delta between two dial readings, or 0 on error.
        /// </summary>
        private int GetIncrement(short previousAbsolutePosition, short newAbsolutePosition)
        {
            int increment;
            try
            {
                // The dial position wraps inside a signed 16-bit range. A jump from negative to a
                // large positive value, or the reverse, is taken as a wrap and corrected by
                // 0x10000. For example, previous -32760 and new 32760 gives 32760 + 32760 - 65536 =
                // -16, a small backward move.
                if (newAbsolutePosition > 0 && previousAbsolutePosition < 0 && Math.Abs(newAbsolutePosition) > 0x3FFF)
                {
                    increment = newAbsolutePosition - previousAbsolutePosition - 0x10000;
                }
                else if (newAbsolutePosition < 0 && previousAbsolutePosition > 0 && Math.Abs(newAbsolutePosition) > 0x3FFF)
                {
                    increment = newAbsolutePosition - previousAbsolutePosition + 0x10000;
                }
                else
                {
                    increment = newAbsolutePosition - previousAbsolutePosition;
                }

                // Any delta larger than 1000 in size is logged and dropped as 0, so it adds
                // nothing to the jog total and fires no step.
                if (Math.Abs(increment) > 1000)
                {
                    Console.WriteLine("Weird increment on " + increment.ToString() + " - " + newAbsolutePosition.ToString() + " - " + previousAbsolutePosition.ToString());
                    increment = 0;
                }
            }
            catch(Exception ex)
            {
                increment = 0;
                Logger.Error(m_LogType, "GetIncrement error", ex);
            }

            return increment;
        }

        /// <summary>
        /// Consumer loop, running once per m_moveRate. It takes everything DoGetMove has queued and
        /// reports one value per tick.
        /// </summary>
        private void DoMove()
        {
            Logger.Info(m_LogType, "Starting DoMove Process");
            var values = new List<int>();

            while (disposedValue == false)
            {
                try
                {
                    DateTime start = DateTime.Now;
                    values.Clear();
                    lock (m_JogValuesLock)
                    {
                        values.AddRange(m_JogValues);
                        m_JogValues.Clear();
                    }

                    if (values.Count > 0)
                    {
                        // A trailing 0 is DoGetMove's idle marker, so the dial is reported as
                        // stopped even if non-zero values came before it in the same batch.
                        if (values[values.Count - 1] == 0)
                        {
                            DialMove?.Invoke(0);
                        }
                        else
                        {
                            // Integer average of the batch. For example, [10, 20, 31] gives 61 / 3
                            // = 20.
                            int total = values.Sum();
                            int average = total / values.Count;
                            DialMove?.Invoke(average);
                        }
                    }

                    // The wait is shortened by the time the callback took, to keep the tick near
                    // m_moveRate. No wait happens when the work took longer.
                    long ms = (long)(DateTime.Now - start).TotalMilliseconds;

                    if (ms < m_moveRate)
                    {
                        m_MoveARE.WaitOne((int)(m_moveRate - ms));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(m_LogType, "DoMove error", ex);
                }
            }
            Logger.Info(m_LogType, "Stopping DoMove Process");
        }

        /// <summary>
        /// Producer loop, running once per m_moveRate. It moves the accumulated jog total into the
        /// queue, and queues a single 0 after the dial has been idle for m_moveRate * m_factor ms.
        /// </summary>
        private void DoGetMove()
        {
            Logger.Info(m_LogType, "Starting DoGetMove Process");
            bool isDirty = true;
            DateTime timeLastChange = DateTime.Now;
            while (disposedValue == false)
            {
                try
                {
                    if (m_JogValueIsIncremented == true)
                    {
                        // The flag is cleared before the swap. An increment landing between the
                        // two lines sets it again and is collected on the next tick.
                        m_JogValueIsIncremented = false;
                        int value = Interlocked.Exchange(ref m_JogValue, 0);

                        if (value != 0)
                        {
                            lock (m_JogValuesLock)
                            {
                                m_JogValues.Add(value);
                            }
                        }

                        isDirty = true;
                        timeLastChange = DateTime.Now;
                    }
                    else if (isDirty == true && (DateTime.Now - timeLastChange > TimeSpan.FromMilliseconds(m_moveRate * m_factor)))
                    {
                        m_JogValue = 0;
                        lock (m_JogValuesLock)
                        {
                            m_JogValues.Add(0);
                        }
                        isDirty = false;
                    }

                    m_GetMoveARE.WaitOne(m_moveRate);
                }
                catch (Exception ex)
                {
                    Logger.Error(m_LogType, "DoGetMove error", ex);
                }
            }
            // The queue is emptied on exit so no values remain for DoMove.
            lock (m_JogValuesLock)
            {
                m_JogValues.Clear();
            }
            Logger.Info(m_LogType, "Stopping DoGetMove Process");
        }

        /// <summary>
        /// Calls LightLed at least once a second, and sooner whenever an LED method sets
        /// m_SendLedARE. Exceptions are logged and the loop continues.
        /// </summary>
        private void DoSendLed()
        {
            Logger.Info(m_LogType, "Starting Process");
            while (disposedValue == false)
            {
                try
                {
                    m_SendLedARE.WaitOne(1000);
                    LightLed();
                }
                catch (Exception ex)
                {
                    Logger.Error(m_LogType, "DoSendLed error", ex);
                }
            }
            Logger.Info(m_LogType, "Stopping Process");
        }


        private static void ExecuteDefaultDialMove(int jogValue)
        {
            DateTime now = DateTime.Now;
            Console.WriteLine("ExecuteMove at " + now.Second.ToString("D2") + ":" + now.Millisecond.ToString("D3") + " : " + jogValue.ToString());
        }

        private static void ExecuteDefaultDialStep(bool increment)
        {

            DateTime now = DateTime.Now;

            Console.WriteLine("ExecuteStep at " + now.Second.ToString("D2") + ":" + now.Millisecond.ToString("D3") + " : " + increment.ToString());
        }

        /// <summary>
        /// These hooks are empty here. The LED timer, Init and SetHeartBeat call into them
        /// regardless.
        /// </summary>
        protected virtual void LightAllLed(byte cmd)
        {

        }

        protected virtual void LightLed()
        {

        }

        protected virtual void SendMsgOperationEventStatus()
        {

        }
        protected virtual void SendMsgStatusPooling()
        {

        }

        protected virtual void ResetHeartBeat(List<RemoteButtonEnum> heartBeatButtons)
        {

        }

        /// <summary>
        /// Logs the previous and new halves of a frame in hex. Format "X2" pads only to a minimum
        /// of two digits.
        /// </summary>
        protected void DumpCurrentFrame(ulong oldDataLo, ulong oldDataHi, ulong dataLo, ulong dataHi)
        {
            try
            {
                Logger.Info(m_LogType, "Old Hi = 0x" + oldDataHi.ToString("X2") + " Old Lo = 0x" + oldDataLo.ToString("X2") + " New Hi = 0x" + dataHi.ToString("X2") + " New Lo = 0x" + dataLo.ToString("X2"));
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }

        /// <summary>
        /// ResetHeartBeat sees the new list before HeartBeatButtons is replaced. Each button is
        /// then re-added with value 0, and duplicates collapse to one entry.
        /// </summary>
        public void SetHeartBeat(List<RemoteButtonEnum> heartBeatButtons)
        {
            try
            {
                ResetHeartBeat(heartBeatButtons);
                HeartBeatButtons.Clear();
                foreach (var item in heartBeatButtons)
                {
                    HeartBeatButtons.TryAdd(item, 0);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "SetHeartBeat error", ex);
            }
        }

        //clear before activate
        public void ActivateLed(List<RemoteButtonLedStatus> ledStatus)
        {
            try
            {
                //save current led status
                if (ledStatus != null)
                {
                    if (ledStatus.Count > 0)
                    {
                        m_LedStatus.Clear();
                    }

                    foreach (var led in ledStatus)
                    {
                        if (led.IsActivate == true)
                        {
                            if (!m_LedStatus.ContainsKey(led.Button))
                            {
                                m_LedStatus.TryAdd(led.Button,
                                    new Tuple<RalmetroColorEnum, RalmetroBlinkEnum>(led.Color, led.Blink));
                            }
                            else
                            {
                                m_LedStatus[led.Button] =
                                    new Tuple<RalmetroColorEnum, RalmetroBlinkEnum>(led.Color, led.Blink);
                            }
                        }
                        else
                        {
                            if (m_LedStatus.ContainsKey(led.Button))
                            {
                                m_LedStatus.TryRemove(led.Button, out _);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "ActivateLed array error", ex);
            }
            finally
            {
                m_SendLedARE.Set();
            }
        }

        //without clear before activate
        public void ActivateLedWithOutClear(List<RemoteButtonLedStatus> ledStatus)
        {
            try
            {
                if (ledStatus != null)
                {
                    foreach (var led in ledStatus)
                    {
                        if (led.IsActivate == true)
                        {
                            if (!m_LedStatus.ContainsKey(led.Button))
                            {
                                m_LedStatus.TryAdd(led.Button,
                                   new Tuple<RalmetroColorEnum, RalmetroBlinkEnum>(led.Color, led.Blink));
                            }
                            else
                            {
                                m_LedStatus[led.Button] =
                                    new Tuple<RalmetroColorEnum, RalmetroBlinkEnum>(led.Color, led.Blink);
                            }
                        }
                        else
                        {
                            if (m_LedStatus.ContainsKey(led.Button))
                            {
                                m_LedStatus.TryRemove(led.Button, out _);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "ActivateLedWithOutClear array error", ex);
            }
            finally
            {
                m_SendLedARE.Set();
            }
        }

        /// <summary>
        /// Adds or overwrites one button's color and blink, then wakes DoSendLed.
        /// </summary>
        public void ActivateLed(RemoteButtonEnum remoteButton, RalmetroColorEnum color, RalmetroBlinkEnum blink)
        {
            try
            {
                if (!m_LedStatus.ContainsKey(remoteButton))
                {
                    m_LedStatus.TryAdd(remoteButton, new Tuple<RalmetroColorEnum, RalmetroBlinkEnum>(color, blink));
                }
                else
                {
                    m_LedStatus[remoteButton] = new Tuple<RalmetroColorEnum, RalmetroBlinkEnum>(color, blink);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "ActivateLed error", ex);
            }
            finally
            {
                m_SendLedARE.Set();
            }
        }

        /// <summary>
        /// Removing a button that is absent is a no-op, but DoSendLed is woken either way.
        /// </summary>
        public void DeActivateLed(RemoteButtonEnum remoteButton)
        {
            try
            {
                if (m_LedStatus.ContainsKey(remoteButton))
                {
                    m_LedStatus.TryRemove(remoteButton, out _);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "DeActivateLed error", ex);
            }
            finally
            {
                m_SendLedARE.Set();
            }
        }

        /// <summary>
        /// Drops every stored LED state and wakes DoSendLed so the change is sent.
        /// </summary>
        public void ActivateStop()
        {
            m_LedStatus.Clear();

            m_SendLedARE.Set();
        }

    }
}
