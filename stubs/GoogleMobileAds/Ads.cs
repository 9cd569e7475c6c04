// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api), of the generation whose
// AdFailedToLoadEventArgs (src/GoogleMobileAds/Api) carries Message: a rewarded video and an
// interstitial. Every load succeeds; Show on a loaded ad writes it to the log, raises the reward
// (video), then closed, and the ad must be loaded again.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class Reward : EventArgs
	{
		public string Type { get; set; }
		public double Amount { get; set; }
	}

	/// <summary>What both ads do: a load that succeeds, and a show that needs one.</summary>
	public abstract class StandInAd
	{
		bool loaded;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdClosed;

		protected void Load()
		{
			loaded = true;
			if (OnAdLoaded != null)
				OnAdLoaded(this, EventArgs.Empty);
		}

		public bool IsLoaded() { return loaded; }

		public void Show()
		{
			if (!loaded)
				return;
			loaded = false;
			UnityEngine.Debug.Write("ad: " + Shown());
			if (OnAdClosed != null)
				OnAdClosed(this, EventArgs.Empty);
		}

		/// <summary>While the ad shows; names it for the log.</summary>
		protected abstract string Shown();
	}

	public class RewardBasedVideoAd : StandInAd
	{
		static RewardBasedVideoAd instance;

		public static RewardBasedVideoAd Instance { get { return instance ?? (instance = new RewardBasedVideoAd()); } }

		public event EventHandler<Reward> OnAdRewarded;

		public void LoadAd(AdRequest request, string adUnitId) { Load(); }

		protected override string Shown()
		{
			if (OnAdRewarded != null)
				OnAdRewarded(this, new Reward { Type = "reward", Amount = 1 });
			return "rewarded video";
		}
	}

	public class InterstitialAd : StandInAd
	{
		public InterstitialAd(string adUnitId) { }

		public void LoadAd(AdRequest request) { Load(); }

		protected override string Shown() { return "interstitial"; }
	}
}
