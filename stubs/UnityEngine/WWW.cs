// Stand-in for Unity's WWW: real requests through HttpClient (file:// URLs read the file). A request is finished
// at the end of the frame it was made in, so it is done by the next frame and runs repeat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		/// <summary>
		/// Requests here time out after 10 seconds and then report "Request timeout"; Unity's WWW
		/// sets no timeout of its own.
		/// </summary>
		private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		private Task<HttpResponseMessage> m_task;
		private bool m_isDone;
		private byte[] m_bytes = new byte[0];
		private string m_error;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || !url.Contains("://"))
			{
				ReadFile(url);
				return;
			}
			HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null) { request.Content = new ByteArrayContent(postData); }
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
					{
						request.Content.Headers.Remove(h.Key);
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
			}
			m_task = s_client.SendAsync(request);
			Engine.AddEndOfFrameWork(Complete);
		}

		private void ReadFile(string url)
		{
			string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
			Engine.AddEndOfFrameWork(() =>
			{
				if (File.Exists(path)) { m_bytes = File.ReadAllBytes(path); }
				else { m_error = "Couldn't open file " + path; }
				m_isDone = true;
			});
		}

		private void Complete()
		{
			try
			{
				HttpResponseMessage response = m_task.GetAwaiter().GetResult();
				m_bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				int status = (int)response.StatusCode;
				if (status >= 400) { m_error = status + " " + response.ReasonPhrase; }
			}
			catch (TaskCanceledException)
			{
				m_error = "Request timeout";
			}
			catch (HttpRequestException e)
			{
				m_error = e.InnerException is System.Net.Sockets.SocketException
					&& ((System.Net.Sockets.SocketException)e.InnerException).SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
					? "Couldn't resolve host name" : "Cannot connect to destination host";
			}
			m_isDone = true;
		}

		public override bool keepWaiting { get { return !m_isDone; } }

		public string error { get { return m_error; } }
		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }

		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(m_bytes); }

		/// <summary>
		/// Empty here, so a pending request still runs and completes; Unity's Dispose aborts a
		/// download that is still in progress.
		/// </summary>
		public void Dispose() { }
	}
}
