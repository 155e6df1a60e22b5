/*
 * Owns the UDP socket and the connection loop for a remote. DoWork binds a socket and calls Init,
 * then every 500 ms calls DoAlive and checks whether ReadInfoCallback has accepted a datagram from
 * the configured endpoint since the last tick. After four silent ticks it closes the socket, and
 * the next pass rebuilds it. Incoming datagrams go to the abstract Decode and outgoing ones leave
 * through WriteData. disposedValue stops both the loop and the receive chain.
 */
using Lib.Log;

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Remote.Udp
{
    public abstract class RemoteNetwork : IDisposable
    {
        protected bool IsConnected { get; set; }

        /// <summary>
        /// Reset to 0 each time a new socket is created.
        /// </summary>
        protected ushort m_TransactionID = 0;

        protected IPAddress m_IPAddress;

        protected int m_Port;

        protected IPEndPoint m_IPEndPointSend;

        private readonly AutoResetEvent m_WorkARE = new AutoResetEvent(false);

        private UdpClient m_UdpClient;

        private AsyncCallback m_ReadInfoCallback;

        private byte[] m_CurrentData;

        protected string m_LogType = "Remote.log";

        private int m_NoMoreMessageCounter = 0;

        /// <summary>
        /// ReadInfoCallback clears this and DoWork sets it again after each tick, so it records
        /// whether a datagram arrived during the last tick.
        /// </summary>
        private bool m_NoMoreMessage = true;

        private int m_DoAliveCounter = 0;

        protected bool disposedValue;

        protected RemoteNetwork()
        {
            m_ReadInfoCallback = ReadInfoCallback;
            disposedValue = false;
        }

        public virtual void StartWork()
        {
            Task.Factory.StartNew(DoWork, TaskCreationOptions.LongRunning);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    disposedValue = true;

                    // The worker is woken only after DesInit has sent, since on waking it closes
                    // the socket.
                    DesInit();

                    m_WorkARE.Set();

                    try
                    {
                        CloseUdp();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(m_LogType, "", ex);
                    }
                    m_ReadInfoCallback = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected abstract void Decode(byte[] data);
        protected abstract void DoAlive();

        protected abstract void Init();
        protected abstract void DesInit();

        protected abstract void LightAllAtStartup();

        /// <summary>
        /// Each pass either builds the socket or sends a keep-alive, waits up to 500 ms, then
        /// updates the connection state.
        /// </summary>
        private void DoWork()
        {
            Logger.Info(m_LogType, "Starting HidControllerBase Process");

            while (disposedValue == false)
            {
                try
                {
                    if (m_UdpClient == null)
                    {
                        CloseUdp();

                        m_TransactionID = 0;

                        m_UdpClient = new UdpClient
                        {
                            ExclusiveAddressUse = false
                        };
                        // Address reuse lets the socket bind to port 11000 on all interfaces even
                        // when another socket shares that port.
                        m_UdpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        m_UdpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, 128);
                        m_UdpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 11000));

                        m_UdpClient.BeginReceive(m_ReadInfoCallback, null);

                        m_NoMoreMessageCounter = 0;

                        m_DoAliveCounter = 0;

                        Init();
                    }
                    else
                    {
                        DoAlive();

                        m_DoAliveCounter++;

                        // Init is repeated after 20 keep-alives of about 500 ms each.
                        if (m_DoAliveCounter >= 20)//every 10 seconds
                        {
                            m_DoAliveCounter = 0;
                            Init();
                        }
                    }

                    m_WorkARE.WaitOne(500);

                    if (m_NoMoreMessage == true)
                    {
                        m_NoMoreMessageCounter++;

                        // Four silent ticks of 500 ms mark the remote disconnected. The closed
                        // socket is null on the next pass, so a new socket and Init follow at
                        // once, about every two seconds while the remote is silent.
                        if (m_NoMoreMessageCounter >= 4)
                        {
                            CloseUdp();
                            SetIsConnected(false);
                        }
                    }
                    else
                    {
                        m_NoMoreMessageCounter = 0;

                        // The first datagram after a disconnect raises the connected state and
                        // then relights all LEDs.
                        if (IsConnected == false)
                        {
                            SetIsConnected(true);
                            LightAllAtStartup();
                        }
                    }
                    m_NoMoreMessage = true;
                }
                catch (Exception ex)
                {
                    CloseUdp();
                    SetIsConnected(false);
                    Logger.Error(m_LogType, "while DoWork error", ex);
                }
            }
            CloseUdp();
            SetIsConnected(false);
            Logger.Info(m_LogType, "Stopping Process");
        }

        private void CloseUdp()
        {
            if (m_UdpClient != null)
            {
                m_UdpClient?.Close();
                m_UdpClient = null;
            }
        }

        protected virtual void SetIsConnected(bool isConnected)
        {
            IsConnected = isConnected;
        }

        /// <summary>
        /// Runs on an I/O thread for each datagram and re-arms itself. On an exception it does not
        /// re-arm, so the silence count in DoWork eventually rebuilds the socket; m_WorkARE is set
        /// to cut DoWork's wait short.
        /// </summary>
        protected void ReadInfoCallback(IAsyncResult asyncResult)//Udp
        {
            if (disposedValue == true || m_UdpClient == null)
            {
                CloseUdp();
                return;
            }
            try
            {
                IPEndPoint receiveIpEndPoint = null;

                m_CurrentData = m_UdpClient?.EndReceive(asyncResult, ref receiveIpEndPoint);

                // Datagrams from any other address or port are dropped without counting as
                // activity.
                if (receiveIpEndPoint.Address.Equals(m_IPAddress) == false || receiveIpEndPoint.Port != m_Port)
                {
                    m_UdpClient?.BeginReceive(m_ReadInfoCallback, null);
                    return;
                }

                m_NoMoreMessage = false;

                Decode(m_CurrentData);

                m_UdpClient?.BeginReceive(m_ReadInfoCallback, null);

                // An empty datagram closes the socket, and DoWork creates a new one on its next
                // pass.
                if (m_CurrentData.Length == 0 && m_UdpClient != null)
                {
                    m_UdpClient.Close();
                    m_UdpClient = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "ReadInfoCallback error", ex);
                m_WorkARE.Set();
            }
        }

        /// <summary>
        /// Sends to the endpoint set by UpdateParameters. It does nothing while no socket exists,
        /// and send errors are logged.
        /// </summary>
        protected void WriteData(byte[] data, int size)
        {
            try
            {
                m_UdpClient?.Send(data, size, m_IPEndPointSend);
            }
            catch (Exception ex)
            {
                Logger.Error(m_LogType, "WriteData error", ex);
            }
        }
    }
}
