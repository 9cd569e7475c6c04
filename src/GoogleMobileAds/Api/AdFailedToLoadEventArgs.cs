/*
 * Event data carrying a text message about a failed ad load.
 */
namespace GoogleMobileAds.Api
{
	using System;

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public AdFailedToLoadEventArgs()
		{
		}

		public string Message { get; set; }
	}
}
