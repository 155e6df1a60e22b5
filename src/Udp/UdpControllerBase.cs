/*
 * Keeps a UDP link to one device at the address given to StartWork. A long-running worker binds a
 * socket to local port 11000 and calls Init. It then calls DoAlive every 500 ms and runs Init
 * again every 20 passes. The receive callback passes each datagram from that address to Decode
 * along with the previous payload, and marks the pass as having traffic. Passes without traffic
 * drive ConnectedChanged to false, and traffic drives it to true. Dispose calls DesInit and then
 * stops the worker, while VirtualDataPresent and VirtualSetIsConnected feed data and state in by
 * hand.
 */
using System.Net;
using System.Net.Sockets;

namespace Lib.Remote.Udp
{
	public abstract class UdpControllerBase : IDisposable
	{
		#region UDP基本 等待解碼

		protected IPAddress? m_IPAddress;
		protected IPEndPoint? m_IPEndPointSend;
		/// <summary>
		/// 燈光收發
		/// </summary>
		private UdpClient? m_UdpClient;
		/// <summary>
		/// Created once in the constructor so every BeginReceive reuses one delegate; Dispose
		/// clears it.
		/// </summary>
		private AsyncCallback? m_ReadInfoCallback;
		/// <summary>
		/// 目前讀取
		/// </summary>
		private byte[]? m_CurrentData;
		/// <summary>
		/// 前次讀取
		/// </summary>
		private byte[]? m_PreviousData;

		#endregion UDP基本

		#region 提供 物件進行驅動

		/// <summary>
		/// Paces the worker's 500 ms wait; Dispose and a failed receive set it to end the wait
		/// early.
		/// </summary>
		private readonly AutoResetEvent m_WorkARE = new(false);

		/// <summary>
		/// 做為斷線計數器
		/// </summary>
		private int m_NoMoreMessageCounter;

		/// <summary>
		/// 訊息判斷
		/// </summary>
		private bool m_NoMoreMessage = true;

		/// <summary>
		/// Counts DoAlive passes since the last Init.
		/// </summary>
		private int m_DoAliveCounter;

		#endregion 提供 物件進行驅動

		#region DoWork用來放

		protected abstract void Decode(byte[] oldData, byte[] newData);

		#endregion DoWork用來放

		#region Udp

		/// <summary>
		/// Reset to zero whenever the worker opens a new socket.
		/// </summary>
		protected ushort m_TransactionID;

		#endregion Udp

		#region 狀態處理

		private bool m_IsConnected;

		public Action<bool>? ConnectedChanged { get; set; }

		public Func<byte[], byte[]>? ReceiveFirstData { get; set; }

		public Action<byte[], int>? VirtualWriteData { get; set; }

		public bool IsConnected
		{
			get => m_IsConnected;
			set
			{
				// ConnectedChanged fires only on a real change, so setting the same value twice
				// raises it once.
				if (m_IsConnected != value)
				{
					m_IsConnected = value;

					ConnectedChanged?.Invoke(value);
				}
			}
		}

		#endregion 狀態處理

		#region 解構式及函示
		protected string m_LogType = "Remote.log";

		protected bool disposedValue;

		protected abstract void DoAlive();

		protected UdpControllerBase()
		{
			m_ReadInfoCallback = new AsyncCallback(ReadInfoCallback);

			disposedValue = false;
		}

		/// <summary>
		/// Returns at once; the worker opens the socket on its first pass.
		/// </summary>
		virtual public void StartWork(IPAddress _IPAddress, int _Port)
		{
			m_IPAddress = _IPAddress;
			m_IPEndPointSend = new IPEndPoint(_IPAddress, _Port);

			_ = Task.Factory.StartNew(DoWork, TaskCreationOptions.LongRunning);
		}

		virtual protected void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// The flag is set before waking the worker so its loop sees it and exits
					// instead of waiting out the rest of the 500 ms delay. It is woken only after
					// DesInit has sent, since on waking it closes the socket.
					disposedValue = true;
					DesInit();

					m_WorkARE.Set();

					try
					{
						CloseUdp();
					}
					catch (Exception ex)
					{
						Log.Logger.Error(m_LogType, "", ex);
					}

					m_ReadInfoCallback = null;
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion 解構式及函示


		private void DoWork()
		{
			Log.Logger.Info(m_LogType, "Starting HidControllerBase Process");
			try
			{
				while (!disposedValue)
				{
					try
					{
						// A null client means the first pass or an earlier close; address reuse
						// lets the fixed port 11000 be bound again or shared.
						if (m_UdpClient == null)
						{
							CloseUdp();

							m_TransactionID = 0;
							m_UdpClient = new UdpClient
							{
								ExclusiveAddressUse = false
							};
							m_UdpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
							m_UdpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, 128);
							m_UdpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 11000));
							// Starts the receive chain; each callback re-arms the next receive.
							m_UdpClient.BeginReceive(m_ReadInfoCallback, null);

							m_NoMoreMessageCounter = 0;
							m_DoAliveCounter = 0;

							Init();
						}
						else
						{
							DoAlive();

							m_DoAliveCounter++;

							// Init runs again every 20 passes, about every ten seconds.
							if (m_DoAliveCounter >= 20)
							{
								m_DoAliveCounter = 0;
								Init();
							}
						}

						// 2.等待操作延遲
						m_WorkARE.WaitOne(500);
						// 3.等待處理.定時讀取

						if (m_NoMoreMessage)
						{
							// The callback clears the flag for each datagram from the device, so
							// four quiet passes (about two seconds) close the socket; the next
							// pass then reopens it and resets this counter.
							m_NoMoreMessageCounter++;

							if (m_NoMoreMessageCounter >= 4)
							{
								CloseUdp();

								if (IsConnected)
									SetIsConnected(false);
							}
						}
						else
						{
							m_NoMoreMessageCounter = 0;

							if (!IsConnected)
							{
								// On the first pass with traffic after a disconnect, the device is
								// lit once and given 250 ms before ConnectedChanged reports true.
								LightAllAtStartup();
								Thread.Sleep(250);

								SetIsConnected(true);
							}
						}

						// Re-armed each pass so the next pass counts as quiet unless a datagram
						// arrives meanwhile.
						m_NoMoreMessage = true;
					}
					catch (ThreadAbortException)
					{
						// 大概就是外面呼叫Abort; 通常是關閉程式時會 執行
						CloseUdp();
					}
					catch (Exception ex)
					{
						// 程式內的錯誤, 需要將外部關掉
						CloseUdp();
						SetIsConnected(false);
						Log.Logger.Error(m_LogType, "", ex);
					}
				}

				// Reached once Dispose has set disposedValue.
				CloseUdp();
				SetIsConnected(false);
			}

			catch (ThreadAbortException)
			{
				// 大概就是外面呼叫Abort; 通常是關閉程式時會 執行
				CloseUdp();
			}

			catch (Exception ex)
			{
				// 表示程式有錯誤, 記 Log
				CloseUdp();
				Log.Logger.Error(m_LogType, "", ex);
			}
			finally
			{
				Log.Logger.Info(m_LogType, "Stopping Process");
			}
		}

		private void CloseUdp()
		{
			if (m_UdpClient != null)
			{
				m_UdpClient?.Close();
				m_UdpClient = null;
			}
		}

		public void VirtualSetIsConnected(bool _IsConnected)
		{
			if (m_UdpClient == null)
				SetIsConnected(_IsConnected);
		}

		public void VirtualDataPresent(byte[] data, uint size)
		{
			try
			{
				// A new baseline comes from ReceiveFirstData when none exists or the length
				// changes, e.g. an 8-byte previous payload and a 10-byte new one.
				if (m_PreviousData == null || m_PreviousData.Length != data.Length)
				{
					if (ReceiveFirstData != null)
						m_PreviousData = ReceiveFirstData.Invoke(data);
				}

				Decode(m_PreviousData!, data);
				m_PreviousData = data;
			}
			catch (Exception ex)
			{
				Log.Logger.Error(m_LogType, "", ex);
			}
		}

		virtual protected void SetIsConnected(bool _IsConnected) =>
			IsConnected = _IsConnected;

		protected void ReadInfoCallback(IAsyncResult _AsyncResult)
		{
			// Runs on a pool thread; once disposing or the socket is gone, the receive chain is
			// not re-armed.
			if (disposedValue || m_UdpClient == null)
			{
				CloseUdp();
				return;
			}

			try
			{
				var remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);
				m_CurrentData = m_UdpClient?.EndReceive(_AsyncResult, ref remoteEndpoint);
				// Datagrams from any other address are dropped and receiving is re-armed.
				if (!remoteEndpoint.Address.Equals(m_IPAddress))
				{
					m_UdpClient?.BeginReceive(m_ReadInfoCallback, null);
				}
				else
				{
					m_NoMoreMessage = false;

					// Unlike VirtualDataPresent, the baseline is taken only when none exists, not
					// on a length change.
					if (m_PreviousData == null && ReceiveFirstData != null)
						m_PreviousData = ReceiveFirstData.Invoke(m_CurrentData!);

					Decode(m_PreviousData!, m_CurrentData!);
					m_PreviousData = m_CurrentData;

					m_UdpClient?.BeginReceive(m_ReadInfoCallback, null);

					// A zero-length datagram closes the socket, so the worker reopens it on its
					// next pass.
					if (m_CurrentData!.Length == 0)
					{
						if (m_UdpClient != null)
						{
							m_UdpClient.Close();
							m_UdpClient = null;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failed receive is not re-armed; the worker is woken early, and four quiet
				// passes then reopen the socket.
				Log.Logger.Error(m_LogType, "", ex);
				m_WorkARE.Set();
			}
		}

		/// <summary>
		/// Sends to the endpoint from StartWork; with no socket nothing is sent, but
		/// VirtualWriteData still gets the bytes.
		/// </summary>
		protected void WriteData(byte[] _data, int _size)
		{
			try
			{
				m_UdpClient?.Send(_data, _size, m_IPEndPointSend);
				VirtualWriteData?.Invoke(_data, _size);
			}
			catch (Exception ex)
			{
				Log.Logger.Error(m_LogType, "", ex);
			}
		}

		protected abstract void Init();

		protected abstract void DesInit();

		// 燈具連接成功時, 全亮一次
		protected abstract void LightAllAtStartup();
	}
}
