// Stand-in for TNet's UdpProtocol: a UDP socket on real sockets, polled by the caller's frame
// loop (no threads). A socket on a fixed port listens on every interface and shares the port
// with other programs on the machine, so that each of them hears the broadcasts; a socket on
// port 0 only speaks, from defaultNetworkInterface.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TNet
{
	public class UdpProtocol
	{
		public static IPAddress defaultNetworkInterface = null;

		private Socket m_socket;
		private byte[] m_receiveBuffer = new byte[8192];

		public bool Start(int port)
		{
			Stop();

			IPAddress bindAddress = IPAddress.Any;
			if (port == 0 && defaultNetworkInterface != null)
			{
				bindAddress = defaultNetworkInterface;
			}

			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				socket.EnableBroadcast = true;
				socket.Blocking = false;
				socket.Bind(new IPEndPoint(bindAddress, port));
			}
			catch (SocketException)
			{
				socket.Close();
				return false;
			}

			m_socket = socket;
			return true;
		}

		public void Stop()
		{
			if (m_socket != null)
			{
				m_socket.Close();
				m_socket = null;
			}
		}

		/// <summary>
		/// Takes the next datagram that has arrived, if any.
		/// </summary>
		public bool ReceivePacket(out Buffer buffer, out IPEndPoint source)
		{
			buffer = null;
			source = null;

			while (m_socket != null && m_socket.Available > 0)
			{
				EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
				int count;
				try
				{
					count = m_socket.ReceiveFrom(m_receiveBuffer, ref remote);
				}
				catch (SocketException)
				{
					// e.g. a datagram larger than the buffer, or an ICMP error from an earlier send
					continue;
				}

				buffer = Buffer.Create(m_receiveBuffer, 0, count);
				source = (IPEndPoint)remote;
				return true;
			}

			return false;
		}

		public bool Send(Buffer buffer, IPEndPoint target)
		{
			if (m_socket == null)
			{
				return false;
			}

			try
			{
				byte[] data = buffer.ToArray();
				m_socket.SendTo(data, target);
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		/// <summary>
		/// Sends to every listener of the port on the network of defaultNetworkInterface (the
		/// subnet's broadcast address, found from the interface that holds that network).
		/// </summary>
		public bool Broadcast(Buffer buffer, int port)
		{
			return Send(buffer, new IPEndPoint(GetBroadcastAddress(defaultNetworkInterface), port));
		}

		private static IPAddress GetBroadcastAddress(IPAddress address)
		{
			if (address == null || address.AddressFamily != AddressFamily.InterNetwork)
			{
				return IPAddress.Broadcast;
			}

			byte[] bytes = address.GetAddressBytes();
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (UnicastIPAddressInformation info in networkInterface.GetIPProperties().UnicastAddresses)
				{
					if (info.Address.AddressFamily != AddressFamily.InterNetwork || info.IPv4Mask == null)
					{
						continue;
					}

					byte[] mask = info.IPv4Mask.GetAddressBytes();
					byte[] network = info.Address.GetAddressBytes();
					bool sameNetwork = true;
					for (int i = 0; i < 4; i++)
					{
						sameNetwork &= (bytes[i] & mask[i]) == (network[i] & mask[i]);
					}

					if (sameNetwork)
					{
						for (int i = 0; i < 4; i++)
						{
							bytes[i] = (byte)(network[i] | ~mask[i]);
						}
						return new IPAddress(bytes);
					}
				}
			}

			return IPAddress.Broadcast;
		}
	}
}
