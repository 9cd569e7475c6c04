using System;
using UnityEngine;
using UnityEngine.Purchasing;
using GoogleMobileAds.Api;

/// <summary>
/// Billing for the credit packs and Pro, and the rewarded video and interstitial ads. Creates
/// itself when first asked for; Initialize sets both up.
/// </summary>
public class IABHandler : Singleton<IABHandler>, IStoreListener
{
	public const string kProductIDPro = "com.example.fourblocks.pro";
	static readonly string[] kProductIDCredits = { "com.example.fourblocks.credits1", "com.example.fourblocks.credits2", "com.example.fourblocks.credits3" };

	const string rewardedVideoUnitId = "rewarded-video";
	const string interstitialUnitId = "interstitial";

	/// <summary>
	/// Credits in each pack, in the order of kProductIDCredits and kProductCreditsMeta.
	/// </summary>
	public int[] creditsTierAmounts = { 50, 150, 400 };

	/// <summary>
	/// The packs' store data; null until billing is set up.
	/// </summary>
	public ProductMetadata[] kProductCreditsMeta;

	public event EventHandler<Reward> OnAdRewarded;
	/// <summary>
	/// Raised when the continue video closes; a video shown from the store does not raise it.
	/// </summary>
	public event EventHandler<EventArgs> OnAdClosed;
	public event Action<bool> OnSetupComplete;
	/// <summary>
	/// Whether the player has Pro: after setup, and again when Pro is bought.
	/// </summary>
	public event Action<bool> onProInfo;
	public event Action<int> onCreditBought;

	IStoreController storeController;
	InterstitialAd interstitial;
	bool videoFromStore;
	bool initialized;

	public bool Initialized {
		get { return initialized; }
	}

	bool IsPro {
		get { return DataManager.Instance.IsPro || DataManager.Instance.HasPro (); }
	}

	public void Initialize()
	{
		RewardBasedVideoAd video = RewardBasedVideoAd.Instance;
		video.OnAdRewarded += delegate (object sender, Reward reward) {
			if (OnAdRewarded != null)
				OnAdRewarded (sender, reward);
		};
		video.OnAdClosed += delegate (object sender, EventArgs args) {
			LoadVideo ();
			if (!videoFromStore && OnAdClosed != null)
				OnAdClosed (sender, args);
		};
		video.OnAdFailedToLoad += OnAdFailedToLoad;
		LoadVideo ();

		interstitial = new InterstitialAd (interstitialUnitId);
		interstitial.OnAdClosed += delegate {
			interstitial.LoadAd (new AdRequest.Builder ().Build ());
		};
		interstitial.OnAdFailedToLoad += OnAdFailedToLoad;
		interstitial.LoadAd (new AdRequest.Builder ().Build ());

		ConfigurationBuilder builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());
		foreach (string id in kProductIDCredits) {
			builder.AddProduct (id, ProductType.Consumable);
		}
		builder.AddProduct (kProductIDPro, ProductType.NonConsumable);
		UnityPurchasing.Initialize (this, builder);
	}

	void LoadVideo()
	{
		RewardBasedVideoAd.Instance.LoadAd (new AdRequest.Builder ().Build (), rewardedVideoUnitId);
	}

	void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		Debug.LogWarning ("Ad failed to load: " + args.Message);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		storeController = controller;
		kProductCreditsMeta = new ProductMetadata[kProductIDCredits.Length];
		for (int i = 0; i < kProductIDCredits.Length; i++) {
			kProductCreditsMeta [i] = controller.products.WithID (kProductIDCredits [i]).metadata;
		}
		if (controller.products.WithID (kProductIDPro).hasReceipt) {
			DataManager.Instance.IsPro = true;
		}
		SetupComplete (true);
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogWarning ("Billing failed to initialize: " + error);
		SetupComplete (false);
	}

	void SetupComplete(bool success)
	{
		initialized = true;
		if (OnSetupComplete != null)
			OnSetupComplete (success);
		if (onProInfo != null)
			onProInfo (IsPro);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		string id = e.purchasedProduct.definition.id;
		int tier = Array.IndexOf (kProductIDCredits, id);
		if (tier >= 0) {
			DataManager.Instance.Credits += creditsTierAmounts [tier];
			DataManager.Instance.InvalidateData ();
			if (onCreditBought != null)
				onCreditBought (creditsTierAmounts [tier]);
		} else if (id == kProductIDPro) {
			DataManager.Instance.MakePro ();
			if (onProInfo != null)
				onProInfo (true);
		}
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log ("Purchase failed: " + failureReason);
	}

	public void BuyCreditTier(int index)
	{
		Buy (kProductIDCredits [index]);
	}

	/// <summary>
	/// The Pro buttons' purchase.
	/// </summary>
	public void BuyPro()
	{
		Buy (kProductIDPro);
	}

	void Buy(string productId)
	{
		if (storeController == null) {
			Debug.LogWarning ("Billing is not set up");
			return;
		}
		storeController.InitiatePurchase (productId);
	}

	public bool HasVideoAd()
	{
		return RewardBasedVideoAd.Instance.IsLoaded ();
	}

	/// <summary>
	/// False when no video is loaded.
	/// </summary>
	public bool ShowVideo(bool fromStore)
	{
		if (!HasVideoAd ()) {
			return false;
		}
		videoFromStore = fromStore;
		RewardBasedVideoAd.Instance.Show ();
		return true;
	}

	/// <summary>
	/// Shows a loaded interstitial unless the player has Pro.
	/// </summary>
	public void CheckShowInterstitial()
	{
		if (!IsPro && interstitial != null && interstitial.IsLoaded ()) {
			interstitial.Show ();
		}
	}
}
