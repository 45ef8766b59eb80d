// Stand-in for Unity's Screen and SystemInfo: a fixed landscape screen and a plain device. The device id is
// derived from the data folder, so each data folder is its own device.
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Generic Android Device"; } }
		public static string deviceName { get { return "Android"; } }
		public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }

		public static string deviceUniqueIdentifier
		{
			get
			{
				using (MD5 md5 = MD5.Create())
				{
					byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Application.persistentDataPath));
					StringBuilder sb = new StringBuilder();
					foreach (byte b in hash) { sb.Append(b.ToString("x2")); }
					return sb.ToString();
				}
			}
		}
	}
}
