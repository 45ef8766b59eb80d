using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

/// <summary>
/// Local addresses and game codes for the Wi-Fi (TNet) back end. A game code is the host's address
/// within the local network: its last two bytes as a number, looked up against our own address.
/// </summary>
public static class NetUtilsTNet
{
	/// <summary>
	/// The setting that names the address the game plays on; without it, the first local address.
	/// </summary>
	private const string LocalAddressSetting = "GAME_NET_ADDRESS";

	public class LocalAddress
	{
		public IPAddress address;
	}

	/// <summary>
	/// The IPv4 addresses of the network interfaces that are up, loopback excluded.
	/// </summary>
	public static List<LocalAddress> LocalAddresses
	{
		get
		{
			List<LocalAddress> addresses = new List<LocalAddress>();
			try
			{
				foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					{
						continue;
					}

					foreach (UnicastIPAddressInformation info in networkInterface.GetIPProperties().UnicastAddresses)
					{
						if (info.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(info.Address))
						{
							addresses.Add(new LocalAddress() { address = info.Address });
						}
					}
				}
			}
			catch (NetworkInformationException)
			{
			}
			return addresses;
		}
	}

	/// <summary>
	/// The address set by the setting, else the first local address; null without a network.
	/// </summary>
	public static IPAddress DefaultLocalAddress
	{
		get
		{
			IPAddress address;
			string setting = Environment.GetEnvironmentVariable(LocalAddressSetting);
			if (!string.IsNullOrEmpty(setting) && IPAddress.TryParse(setting, out address))
			{
				return address;
			}

			List<LocalAddress> addresses = LocalAddresses;
			return addresses.Count > 0 ? addresses[0].address : null;
		}
	}

	public static string GenerateGameCode(IPAddress address)
	{
		if (address == null || address.AddressFamily != AddressFamily.InterNetwork)
		{
			return string.Empty;
		}

		byte[] bytes = address.GetAddressBytes();
		return ((bytes[2] << 8) | bytes[3]).ToString();
	}

	/// <summary>
	/// The host address a game code stands for on our network, or null if it can't be one.
	/// </summary>
	public static IPAddress LookupGameCode(string gameCode)
	{
		int code;
		if (!int.TryParse(gameCode, out code) || code <= 0 || code > 0xFFFF)
		{
			return null;
		}

		IPAddress localAddress = DefaultLocalAddress ?? IPAddress.Loopback;
		byte[] bytes = localAddress.GetAddressBytes();
		bytes[2] = (byte)(code >> 8);
		bytes[3] = (byte)code;
		return new IPAddress(bytes);
	}
} // NetUtilsTNet
