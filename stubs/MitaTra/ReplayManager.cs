// Stand-in for MitaTra's ReplayManager (screen-video recording): not available here, so every
// request reports that as its error.
using System;

namespace MitaTra
{
	/// <summary>
	/// Each request fires its finished event with an error at once; nothing is recorded.
	/// </summary>
	public class ReplayManager
	{
		const string NotAvailable = "not available";

		public static readonly ReplayManager Instance = new ReplayManager();

		public static event Action<string> StartRecordingFinished;
		public static event Action<string> StopRecordingFinished;
		public static event Action<string> PreviewRecordingFinished;

		public bool IsAvailable()
		{
			return false;
		}

		public void StartRecording(bool microphoneEnabled)
		{
			if (StartRecordingFinished != null)
				StartRecordingFinished(NotAvailable);
		}

		public void StopRecording()
		{
			if (StopRecordingFinished != null)
				StopRecordingFinished(NotAvailable);
		}

		public void PreviewRecording()
		{
			if (PreviewRecordingFinished != null)
				PreviewRecordingFinished(NotAvailable);
		}

		public void DiscardRecording() {}
	}
}
