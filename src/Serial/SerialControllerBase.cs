/*
 * Keeps a serial port open in the background and passes each chunk of received bytes to a subclass
 * decoder, together with the chunk that came before it. Init stores the settings and starts a
 * long-running loop. On each pass the loop checks that the port name exists, opens the port when
 * it is closed, reports the link state through IsConnected and ConnectedChanged, and waits up to
 * 2.5 seconds. Bytes from the port's event and bytes passed to VirtualDataPresent go through the
 * same steps. ReceiveFirstData seeds the previous chunk when there is none or its length differs,
 * then Decode runs, and then the new chunk becomes the previous one. WriteData sends to the port
 * and to VirtualWriteData. Dispose stops the loop by setting the flag and waking its wait.
 */
using Lib.Log;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Lib.Remote.Serial
{
    public abstract class SerialControllerBase : IDisposable
    {
        /// <summary>
        /// Set once by Dispose. This loop and the dial loop in WelvoNorRemoteBase both poll it to
        /// decide when to stop.
        /// </summary>
        protected bool disposedValue;
        /// <summary>
        /// Category name passed to every Logger call. It is protected, so subclasses can set their
        /// own.
        /// </summary>
        protected string m_LogType = "SerialControllerBase.log";

        private SerialPort m_SerialPort;
        private SerialSettings m_SerialSettings;
        /// <summary>
        /// Wakes the loop's 2.5 second waits early. Dispose sets it so the loop sees the flag at
        /// once instead of after the timeout.
        /// </summary>
        private readonly AutoResetEvent m_WorkARE = new AutoResetEvent(false);
        /// <summary>
        /// Last chunk given to Decode as the old data. The serial path and the virtual path share
        /// it.
        /// </summary>
        private byte[] m_PreviousData;

        public Action<bool> ConnectedChanged { get; set; }

        protected abstract void Decode(byte[] _OldData, byte[] _NewData);


        /// <summary>
        /// Receives the new chunk and returns the chunk to treat as previous whenever no previous
        /// chunk of the same length exists.
        /// </summary>
        public Func<byte[], byte[]> ReceiveFirstData { get; set; }
        /// <summary>
        /// Receives every buffer that WriteData handles, whether or not a real port is open.
        /// </summary>
        public Action<byte[], int> VirtualWriteData { get; set; }

        private bool m_IsConnected;
        public bool IsConnected
        {
            get
            {
                return m_IsConnected;
            }
            // The handler fires only on a real change, so setting true on every pass of the loop
            // raises ConnectedChanged once.
            set
            {
                if (m_IsConnected != value)
                {
                    m_IsConnected = value;
                    if (ConnectedChanged != null)
                    {
                        ConnectedChanged.Invoke(value);
                    }
                }
            }
        }


        public SerialControllerBase()
        {

        }

        /// <summary>
        /// The settings are stored before the loop starts, so DoWork reads them from its first
        /// pass.
        /// </summary>
        public virtual void Init(SerialSettings _SerialSettings)
        {
            m_SerialSettings = _SerialSettings;
            Task.Factory.StartNew(DoWork, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The flag is set before the event, so the woken loop sees it and exits. A call with
        /// disposing false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    disposedValue = true;
                    m_WorkARE.Set();

                    if (m_SerialPort != null)
                    {
                        m_SerialPort.Close();
                        m_SerialPort.Dispose();
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }


        private void DoWork()
        {
            Logger.Info(m_LogType, "Starting HidControllerBase Process", null);
            try
            {
                while (!disposedValue)
                {
                    try
                    {
                        // PortNb is zero-based: PortNb 2 is looked up as "COM3".
                        if (!IsDeviceExist(m_SerialSettings))
                        {
                            SetIsConnected(false);
                            Console.WriteLine("COM" + (m_SerialSettings.PortNb + 1).ToString() + " is not present");
                            Logger.Info(m_LogType, "COM" + (m_SerialSettings.PortNb + 1).ToString() + " is not present", null);
                            m_WorkARE.WaitOne(2500);
                        }
                        else
                        {

                            try
                            {
                                if (m_SerialPort == null)
                                {
                                    // A port built with defaults is closed, so on this first pass
                                    // the else branch runs and OpenPort replaces it with one built
                                    // from the settings.
                                    m_SerialPort = new SerialPort();
                                }
                                if (m_SerialPort.IsOpen)
                                {
                                    // While the port stays open the loop only waits. The repeated
                                    // SetIsConnected(true) raises the change handler once, because
                                    // of the property's check.
                                    m_WorkARE.WaitOne(2500);
                                    SetIsConnected(true);
                                }
                                else
                                {
                                    SetIsConnected(false);

                                    // OpenPort disposes the previous m_SerialPort and replaces it
                                    // with a new instance.
                                    if (OpenPort(m_SerialSettings))
                                    {
                                        Console.WriteLine("connection on COM" + (m_SerialSettings.PortNb + 1).ToString() + " is OK");
                                    }
                                    else
                                    {
                                        Console.WriteLine("connection on COM" + (m_SerialSettings.PortNb + 1).ToString() + " is not OK");
                                    }
                                    // The wait comes after every open attempt, so a port that
                                    // fails to open is tried again about every 2.5 seconds.
                                    m_WorkARE.WaitOne(2500);
                                }
                            }
                            catch (Exception ex)
                            {
                                SetIsConnected(false);
                                Logger.Error(m_LogType, "", ex);
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Returning here ends the loop, and the finally block still logs the stop.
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

        /// <summary>
        /// Matches with the string equality operator, which is ordinal and case-sensitive, against
        /// the names the system reports. PortNb 0 matches only "COM1".
        /// </summary>
        private bool IsDeviceExist(SerialSettings settings)
        {
            bool _return = false;
            string[] ports = SerialPort.GetPortNames();

            foreach (string port in ports)
            {
                if (port == "COM" + (settings.PortNb + 1).ToString())
                {
                    _return = true;
                    break;
                }
            }

            return _return;
        }

        /// <summary>
        /// The handlers are attached only after Open succeeds. If Open throws, the new unopened
        /// port stays in m_SerialPort and false is returned, so the next pass sees IsOpen false and
        /// tries again.
        /// </summary>
        private bool OpenPort(SerialSettings settings)
        {
            bool bRes = false;

            try
            {
                if (m_SerialPort != null)
                {
                    m_SerialPort.Dispose();
                }
                m_SerialPort = new SerialPort("COM" + (settings.PortNb + 1).ToString(),
                                              (int)settings.BaudRate, settings.Parity,
                                              (int)settings.DataBits);
                m_SerialPort.Open();

                m_SerialPort.ErrorReceived += M_SerialPort_ErrorReceived;
                m_SerialPort.DataReceived += M_SerialPort_DataReceived;

                bRes = true;
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// SerialPort raises this event on a secondary thread, so Decode and the handlers it
        /// reaches run outside the DoWork loop.
        /// </summary>
        private void M_SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // BytesToRead is the count buffered at this moment, and exactly that many bytes
                // form one chunk. A frame that arrives in pieces therefore reaches Decode as
                // several shorter chunks.
                uint size = (uint)m_SerialPort.BytesToRead;
                Byte[] data = new Byte[size];
                DataPresent(data, size);
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }

        private void M_SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Logger.Error(m_LogType, e.EventType.ToString(), null);
        }

        private void ClosePort()
        {
            try
            {
                m_SerialPort.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }


        /// <summary>
        /// This takes effect only while no SerialPort object exists. Once DoWork has created one,
        /// because the port name was found, the real link state wins and these calls do nothing.
        /// </summary>
        public void VirtualSetIsConnected(bool _IsConnected)
        {
            if (m_SerialPort == null)
            {
                SetIsConnected(_IsConnected);
            }
        }

        /// <summary>
        /// Runs the same steps as DataPresent on the whole array. The size argument is not used for
        /// slicing.
        /// </summary>
        public void VirtualDataPresent(byte[] data, uint size)
        {
            try
            {
                string hexValue = "Receive from Virtual : ";
                foreach (var item in data)
                {
                    hexValue += " " + item.ToString("X2");
                }

                // Example: with no previous chunk, or a previous one of 10 bytes and a new one of
                // 14, ReceiveFirstData(data) supplies the old side. In WelvoNorRemoteBase that is
                // the new chunk itself, so the first Decode compares the chunk with itself.
                if (m_PreviousData == null || m_PreviousData.Length != data.Length)
                {
                    if (ReceiveFirstData != null)
                    {
                        m_PreviousData = ReceiveFirstData.Invoke(data);
                    }
                }

                Decode(m_PreviousData, data);
                // The array is kept by reference, so the next chunk is compared against this one.
                m_PreviousData = data;
                Console.WriteLine(hexValue);
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }

        private void DataPresent(byte[] data, uint size)
        {
            try
            {
                // The buffer was sized from BytesToRead in the event handler, so one Read is
                // expected to fill it.
                m_SerialPort.Read(data, 0, (int)size);

                string hexValue = "Receive from Serial : ";
                foreach (var item in data)
                {
                    hexValue += " " + item.ToString("X2");
                }

                if (m_PreviousData == null || m_PreviousData.Length != data.Length)
                {
                    if (ReceiveFirstData != null)
                    {
                        m_PreviousData = ReceiveFirstData.Invoke(data);
                    }
                }

                Decode(m_PreviousData, data);
                m_PreviousData = data;
                Console.WriteLine(hexValue);
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }

        /// <summary>
        /// Virtual so that a subclass can reset its own state before the IsConnected property fires
        /// ConnectedChanged.
        /// </summary>
        protected virtual void SetIsConnected(bool _IsConnected)
        {
            IsConnected = _IsConnected;
        }

        /// <summary>
        /// Writes to the real port if one is open and then always mirrors the data to
        /// VirtualWriteData. Exceptions are logged and not rethrown.
        /// </summary>
        protected void WriteData(byte[] data, int size)
        {
            try
            {
                if (m_SerialPort != null && m_SerialPort.IsOpen)
                {
                    string hexValue = "Write to Serial : ";
                    foreach (var item in data)
                    {
                        hexValue += " " + item.ToString("X2");
                    }
                    Console.WriteLine(hexValue);

                    m_SerialPort.Write(data, 0, size);

                    
                }

                if (VirtualWriteData != null)
                {
                    VirtualWriteData.Invoke(data, size);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "", ex);
            }
        }
    }

    /// <summary>
    /// Copied into the controller by Init. PortNb is zero-based, so 0 opens COM1, and BaudRate and
    /// DataBits are cast to int when the port is built.
    /// </summary>
    public struct SerialSettings
    {
        public SerialType SerialType { get; set; }
        public uint PortNb { get; set; }
        public uint BaudRate { get; set; }
        public uint DataBits { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }

    }

}
