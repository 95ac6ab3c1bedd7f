using System;

namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// Raised by TrackGenerator.LoadingStatusChanged: the current step and its progress, 0 to 100.
	/// </summary>
	public class TrackGeneratorLoadingStatusEventArgs : EventArgs
	{
		public TrackGeneratorLoadingStatus LoadingStatus;
		public int LoadingPercentage;
	}
}
