using UnityEngine;
using System.Net;

/// <summary>
/// One of the device's network addresses on the versus help, with its game code.
/// </summary>
public class GUIElement_NetAddress : GUIElement_Base
{
	public UILabel addressLabel;
	public UILabel gameCodeLabel;

	private IPAddress m_ip;

	public IPAddress IP
	{
		get { return m_ip; }
		set
		{
			m_ip = value;
			addressLabel.text = m_ip.ToString();
			gameCodeLabel.text = NetUtilsTNet.GenerateGameCode(m_ip);
		}
	}
}
