/*
 * Adds remote-specific behaviour to the serial controller: handler delegates for button, lever and
 * dial events, a second background loop that sends accumulated dial movement, and 9-byte commands
 * that light or clear button LEDs. On the receive thread, IncrementJogValue turns each absolute
 * dial position into a signed step and adds it to m_JogValue. DoMove is started by Init before the
 * port loop. It waits 40 ms when the PAL flag is set and 33 ms otherwise, drains the sum on every
 * second pass while steps keep arriving, and sends a single 0 once a pass finds no new step.
 * Connecting resets this dial state, and every command goes out through WriteData.
 */
using Lib.Log;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Remote.Serial
{
    public abstract class WelvoNorRemoteBase : SerialControllerBase
    {
        /// <summary>
        /// The defaults print to the console. Each Execute method checks for null, so a handler can
        /// be cleared.
        /// </summary>
        public Action<WelvoNorRemoteButtonEnum> ButtonDown { get; set; } = ExecuteDefaultButtonDown;
        public Action<int, int> DialMove { get; set; } = ExecuteDefaultDialMove;
        public Action<int, int> LeverMove { get; set; } = ExecuteDefaultLeverMove;

        /// <summary>
        /// Lets Dispose wake DoMove from its waits.
        /// </summary>
        private readonly AutoResetEvent m_MoveARE = new AutoResetEvent(false);
        /// <summary>
        /// Sum of dial steps not yet sent. The receive thread adds to it with Interlocked.Add, and
        /// DoMove takes it and resets it with Interlocked.Exchange.
        /// </summary>
        private int m_JogValue;
        private bool m_JogValueIsIncremented;
        /// <summary>
        /// Stays true after steps until a 0 has been sent, so the handler learns that movement
        /// stopped.
        /// </summary>
        private bool m_JogZeroIsNotSended;
        /// <summary>
        /// Last absolute dial byte, used as the base for the next step.
        /// </summary>
        private byte m_PreviousAbsolutePosition;
        /// <summary>
        /// While true, the next position only sets the baseline and adds no step.
        /// </summary>
        private bool m_FirstValue = true;
        /// <summary>
        /// Flips on each pass that finds pending steps. The sum is sent only when it is true, which
        /// is every second such pass.
        /// </summary>
        private bool m_flipFlap;
        private List<WelvoNorRemoteButtonEnum> m_ActivatedLedRedStatic = new List<WelvoNorRemoteButtonEnum>();
        private List<WelvoNorRemoteButtonEnum> m_ActivatedLedRedBlink = new List<WelvoNorRemoteButtonEnum>();
        private List<WelvoNorRemoteButtonEnum> m_ActivatedLedGreenStatic = new List<WelvoNorRemoteButtonEnum>();
        private List<WelvoNorRemoteButtonEnum> m_ActivatedLedGreenBlink = new List<WelvoNorRemoteButtonEnum>();
        private bool m_IsPal;

        protected abstract void SetCommandForButton(byte[] commandData, WelvoNorRemoteButtonEnum _RemoteButton);

        public WelvoNorRemoteBase(bool _IsPal)
        {
            m_IsPal = _IsPal;
            // The first frame, or the first frame after a length change, becomes its own previous
            // frame, so Decode finds no bit that newly went up and reports no press.
            ReceiveFirstData = ExecuteReceiveFirstData;
        }

        private byte[] ExecuteReceiveFirstData(byte[] arg)
        {
            return arg;
        }

        public override void Init(SerialSettings _SerialSettings)
        {
            // The dial loop starts before the port loop, so it is already running when the first
            // connect resets its state.
            Task.Factory.StartNew(DoMove, TaskCreationOptions.LongRunning);
            base.Init(_SerialSettings);
        }

        /// <summary>
        /// The first base call sets the flag and wakes the port loop, and the Set then wakes
        /// DoMove, which sees the flag. The base call at the end returns at once because the flag
        /// is already set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    base.Dispose(disposing);
                    m_MoveARE.Set();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// On each connect, jog state and any unsent jog sum are reset, so the next absolute dial
        /// position only sets the baseline and does not produce a jump.
        /// </summary>
        protected override void SetIsConnected(bool _IsConnected)
        {
            try
            {
                // The reset happens only on connect. A disconnect leaves the values as they are
                // until the next connect.
                if (_IsConnected)
                {
                    m_JogValue = 0;
                    m_JogValueIsIncremented = false;
                    m_JogZeroIsNotSended = false;
                    m_FirstValue = true;
                    m_ActivatedLedRedStatic.Clear();
                    m_ActivatedLedRedBlink.Clear();
                    m_ActivatedLedGreenStatic.Clear();
                    m_ActivatedLedGreenBlink.Clear();
                    LightLed();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
            // The base call comes last, so ConnectedChanged handlers run after the dial state has
            // been cleared.
            base.SetIsConnected(_IsConnected);
        }

        protected void ExecuteButtonDown(WelvoNorRemoteButtonEnum _RemoteButton)
        {
            if (ButtonDown != null)
            {
                ButtonDown.Invoke(_RemoteButton);
            }
        }

        private static void ExecuteDefaultButtonDown(WelvoNorRemoteButtonEnum _RemoteButton)
        {
            Console.WriteLine("Push on " + _RemoteButton.ToString());
        }

        protected void ExecuteLever(int _RelativePosition, int _AbsolutePosition)
        {
            if (LeverMove != null)
            {
                LeverMove.Invoke(_RelativePosition, _AbsolutePosition);
            }
        }

        private static void ExecuteDefaultLeverMove(int _RelativePosition, int _AbsolutePosition)
        {
            DateTime date = DateTime.Now;
            Console.WriteLine("Execute Lever Move at " + date.Second.ToString("D2") + ":" + date.Millisecond.ToString("D3") + " - " + _RelativePosition + " - " + _AbsolutePosition);
        }

        protected void ExecuteMove(byte _RelativePosition, byte _AbsolutePosition)
        {
            // Steps are counted only while a DialMove handler is set. With a null handler the
            // absolute position is not tracked either.
            if (DialMove != null)
            {
                int relativePosition = _RelativePosition;
                if ((_RelativePosition & (1 << 7)) == 1 << 7)
                {
                    relativePosition = relativePosition - (1 << 8);
                }

                IncrementJogValue(m_PreviousAbsolutePosition, _AbsolutePosition);
            }
        }

        /// <summary>
        /// Adds the dial step, working out a wrap-around from the absolute positions. A step from
        /// near 255 to near 0 counts as forward. Example: previous 250, new 5 gives 5 - 250 + 256 =
        /// 11.
        /// </summary>
        private void IncrementJogValue(byte _PreviousAbsolutePosition, byte _NewAbsolutePosition)
        {
            if (!m_FirstValue)
            {
                int valuetoAdd = 0;
                // A wrap across 255/0 is recognised only when one side is below 64 and the other
                // above 192. Otherwise the plain difference is used, for example previous 100 and
                // new 110 give 10.
                if (_NewAbsolutePosition > 192 && _PreviousAbsolutePosition < 64)
                {
                    // Example: previous 5, new 250 gives 250 - 5 - 256 = -11.
                    valuetoAdd = _NewAbsolutePosition - _PreviousAbsolutePosition - 256;
                }
                else if (_NewAbsolutePosition < 64 && _PreviousAbsolutePosition > 192)
                {
                    valuetoAdd = _NewAbsolutePosition - _PreviousAbsolutePosition + 256;
                }
                else
                {
                    valuetoAdd = _NewAbsolutePosition - _PreviousAbsolutePosition;
                }


                // Steps larger than 100 are logged but still added.
                if (Math.Abs(valuetoAdd) > 100)
                {
                    Console.WriteLine("Weird increment on " + valuetoAdd + " - " + _NewAbsolutePosition + " - " + _PreviousAbsolutePosition);
                }

                // Interlocked, because DoMove may be exchanging the sum at the same moment.
                Interlocked.Add(ref m_JogValue, valuetoAdd);
                m_JogValueIsIncremented = true;
                m_JogZeroIsNotSended = true;
                m_PreviousAbsolutePosition = _NewAbsolutePosition;
            }
            else
            {
                m_PreviousAbsolutePosition = _NewAbsolutePosition;

                m_FirstValue = false;
            }
        }

        private void DoMove()
        {
            Logger.Info(m_LogType, "Starting Process", null);
            try
            {
                while (!disposedValue)
                {
                    try
                    {
                        // m_JogValue is also written from the receive thread, so the flag is
                        // cleared first and the sum is taken and reset to 0 in one step: a step
                        // that arrives meanwhile sets the flag again and goes out on a later pass.
                        if (m_JogValueIsIncremented)
                        {
                            if (m_flipFlap)
                            {
                                m_JogValueIsIncremented = false;
                                int jogValue = Interlocked.Exchange(ref m_JogValue, 0);
                                if (DialMove != null)
                                {
                                    // Both arguments carry the same summed step. For example,
                                    // steps of 3 and 4 since the last drain are sent as 7, 7.
                                    DialMove.Invoke(jogValue, jogValue);
                                }
                            }
                            m_flipFlap = !m_flipFlap;
                        }
                        else if (m_JogZeroIsNotSended)
                        {
                            if (DialMove != null)
                            {
                                // Sent on the first pass that finds no new step after movement,
                                // and not repeated until more steps arrive.
                                DialMove.Invoke(0, 0);
                            }
                            m_JogZeroIsNotSended = false;
                        }

                        if (m_IsPal)
                        {
                            m_MoveARE.WaitOne(40);
                        }
                        else
                        {
                            m_MoveARE.WaitOne(33);
                        }

                        // While disconnected, each pass adds a wait of up to 5 seconds, which
                        // Dispose can end early.
                        if (!IsConnected)
                        {
                            m_MoveARE.WaitOne(5000);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(m_LogType, "", ex);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception e)
            {
                Logger.Error(m_LogType, "", e);
            }
            finally
            {
                Logger.Info(m_LogType, "Stopping Process", null);
            }
        }

        private static void ExecuteDefaultDialMove(int _RelativePosition, int _AbsolutePosition)
        {
            DateTime date = DateTime.Now;
            Console.WriteLine("ExecuteMove at " + date.Second.ToString("D2") + ":" + date.Millisecond.ToString("D3") + " - " + _RelativePosition + " - " + _AbsolutePosition);
        }

        protected void LightLed()
        {
        }

        /// <summary>
        /// Sends a 9-byte command with first byte 0x20 and last byte 0x01. UnStopDial sends the
        /// same command with the last byte left at 0.
        /// </summary>
        public void StopDial()
        {
            byte[] commandData = new byte[9];

            commandData[0] = 0x20;
            commandData[8] = 0x01;

            WriteData(commandData, 9);
        }

        public void UnStopDial()
        {
            byte[] commandData = new byte[9];

            commandData[0] = 0x20;

            WriteData(commandData, 9);
        }


        /// <summary>
        /// The first byte encodes colour and blink: red static 0x02, red blink 0x08, green static
        /// 0x04, green blink 0x10. The other eight bytes are a 64-bit mask holding the button's
        /// bit, most significant byte first. Example: Button0110 has value 9, so the mask is 0x200
        /// and only commandData[7] is nonzero, at 0x02.
        /// </summary>
        public void ActivateLed(WelvoNorRemoteButtonEnum _RemoteButton, ColorEnum _Color, BlinkEnum _Blink)
        {
            byte[] commandData = new byte[9];

            if (_Color == ColorEnum.Red)
            {
                if (_Blink == BlinkEnum.No)
                {
                    commandData[0] = 0x02;
                }
                else
                {
                    commandData[0] = 0x08;
                }
            }
            else
            {
                if (_Blink == BlinkEnum.No)
                {
                    commandData[0] = 0x04;
                }
                else
                {
                    commandData[0] = 0x10;
                }
            }

            // On a little-endian machine valueByte[0] is the low byte, so copying from index 7
            // downward writes the mask in big-endian order.
            byte[] valueByte = BitConverter.GetBytes(((UInt64)1 << ((int)_RemoteButton)));
            commandData[1] = valueByte[7];
            commandData[2] = valueByte[6];
            commandData[3] = valueByte[5];
            commandData[4] = valueByte[4];
            commandData[5] = valueByte[3];
            commandData[6] = valueByte[2];
            commandData[7] = valueByte[1];
            commandData[8] = valueByte[0];

            WriteData(commandData, 9);
        }

        /// <summary>
        /// Uses the same mask layout as ActivateLed, with command byte 0x01 and no colour or blink
        /// choice.
        /// </summary>
        public void DeActivateLed(WelvoNorRemoteButtonEnum _RemoteButton)
        {
            byte[] commandData = new byte[9];

            commandData[0] = 0x01;

            byte[] valueByte = BitConverter.GetBytes(((UInt64)1 << ((int)_RemoteButton)));
            commandData[1] = valueByte[7];
            commandData[2] = valueByte[6];
            commandData[3] = valueByte[5];
            commandData[4] = valueByte[4];
            commandData[5] = valueByte[3];
            commandData[6] = valueByte[2];
            commandData[7] = valueByte[1];
            commandData[8] = valueByte[0];

            WriteData(commandData, 9);
        }

        public void ActivateStop()
        {
        }

        public void DeactivatedStop()
        {
        }
    }
}
