// Stand-in for TNet's TcpProtocol: one TCP connection on a real socket, carrying packets framed
// by a 4-byte length, polled by the caller's frame loop (no threads of its own).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TNet
{
	public class TcpProtocol
	{
		public enum Stage
		{
			NotConnected,
			Connecting,
			Connected,
		}

		private const int MaxPacketSize = 16 * 1024 * 1024;

		private Socket m_socket;
		private Task m_connectTask;
		private byte[] m_pending = new byte[8192];
		private int m_pendingCount;

		public Stage stage { get; private set; }

		/// <summary>
		/// The far end of the connection.
		/// </summary>
		public IPEndPoint tcpEndPoint { get; private set; }

		/// <summary>
		/// This end of the connection, as the far end sees it (empty when not connected).
		/// </summary>
		public string localAddress
		{
			get { return m_socket != null && stage == Stage.Connected ? m_socket.LocalEndPoint.ToString() : string.Empty; }
		}

		public bool isConnected
		{
			get { return stage == Stage.Connected; }
		}

		/// <summary>
		/// Starts connecting; stage goes to Connected, or back to NotConnected if it fails.
		/// </summary>
		public void Connect(IPEndPoint endPoint)
		{
			Disconnect();

			tcpEndPoint = endPoint;
			m_socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			m_socket.NoDelay = true;
			stage = Stage.Connecting;
			m_connectTask = m_socket.ConnectAsync(endPoint);
		}

		/// <summary>
		/// Takes over a socket accepted by a listener.
		/// </summary>
		public void StartReceiving(Socket socket)
		{
			Disconnect();

			m_socket = socket;
			m_socket.NoDelay = true;
			tcpEndPoint = (IPEndPoint)socket.RemoteEndPoint;
			stage = Stage.Connected;
		}

		public void Disconnect()
		{
			if (m_socket != null)
			{
				try
				{
					if (stage == Stage.Connected)
					{
						m_socket.Shutdown(SocketShutdown.Both);
					}
				}
				catch (SocketException)
				{
				}
				m_socket.Close();
				m_socket = null;
			}

			m_connectTask = null;
			m_pendingCount = 0;
			stage = Stage.NotConnected;
		}

		public bool SendTcpPacket(byte[] data)
		{
			if (stage != Stage.Connected)
			{
				return false;
			}

			byte[] packet = new byte[data.Length + 4];
			BitConverter.GetBytes(data.Length).CopyTo(packet, 0);
			data.CopyTo(packet, 4);

			try
			{
				m_socket.Send(packet);
				return true;
			}
			catch (Exception)
			{
				Disconnect();
				return false;
			}
		}

		/// <summary>
		/// Takes the next whole packet that has arrived, if any. Also moves a pending connect on,
		/// and notices a connection closed by the far end (stage becomes NotConnected).
		/// </summary>
		public bool ReceivePacket(out Buffer buffer)
		{
			buffer = null;

			if (stage == Stage.Connecting)
			{
				if (!m_connectTask.IsCompleted)
				{
					return false;
				}
				if (m_connectTask.IsFaulted || m_connectTask.IsCanceled || !m_socket.Connected)
				{
					Disconnect();
					return false;
				}
				m_connectTask = null;
				stage = Stage.Connected;
			}

			if (stage != Stage.Connected)
			{
				return false;
			}

			if (TakePacket(out buffer))
			{
				return true;
			}

			try
			{
				int available = m_socket.Available;
				if (available == 0)
				{
					// readable with nothing to read: the far end has closed
					if (m_socket.Poll(0, SelectMode.SelectRead))
					{
						Disconnect();
					}
					return false;
				}

				if (m_pending.Length < m_pendingCount + available)
				{
					Array.Resize(ref m_pending, Math.Max(m_pending.Length * 2, m_pendingCount + available));
				}
				m_pendingCount += m_socket.Receive(m_pending, m_pendingCount, available, SocketFlags.None);
			}
			catch (Exception)
			{
				Disconnect();
				return false;
			}

			return TakePacket(out buffer);
		}

		private bool TakePacket(out Buffer buffer)
		{
			buffer = null;
			if (m_pendingCount < 4)
			{
				return false;
			}

			int length = BitConverter.ToInt32(m_pending, 0);
			if (length < 0 || length > MaxPacketSize)
			{
				Disconnect();
				return false;
			}
			if (m_pendingCount < length + 4)
			{
				return false;
			}

			buffer = Buffer.Create(m_pending, 4, length);
			m_pendingCount -= length + 4;
			System.Buffer.BlockCopy(m_pending, length + 4, m_pending, 0, m_pendingCount);
			return true;
		}
	}
}
