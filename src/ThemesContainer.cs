/*
 * Runs the shop screen: it builds one button per credit pack and per theme, lets the player spend
 * credits to unlock and select themes, and animates the credit counter. Start waits first for
 * IABHandler and then for DataManager before calling SetupLayout, so the lists are built only when
 * both are set up. Credit-pack purchases arrive through onCreditBought and ad rewards through
 * OnAdRewarded, and both end in GiveCreditsAnimationCoroutine. Choosing a theme changes
 * ThemeManager.ThemeIndex and raises OnThemeChangeEvent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the store content
/// </summary>
public class ThemesContainer : MonoBehaviour
{
    /// <summary>
    /// Raised when the selected theme changes.
    /// </summary>
    public event System.Action<int> OnThemeChangeEvent;
    
    [SerializeField]
    private Text creditsText;			    
	[SerializeField]
	private Sprite lockSprite;				
	[SerializeField]
	private GameObject themeslistItemsContainer;	
	[SerializeField]
	private GameObject iabItemsContainer;	        
	[SerializeField]
	private GameObject themeItemPrefab;	
	[SerializeField]
    private GameObject iabItemPrefab;	
	[SerializeField]
	private Animator anim;					
	[SerializeField]
	private Sprite emptyThemeSprite;		
	[SerializeField]
	private UIController uiController;		
	[SerializeField]
	private Text videoAdText;		

	private Sprite[] themeSprites;

	/// <summary>
	/// First initialization stuff
	/// </summary>
	private void Start()
	{
		// The ad reward text is fixed at 2 credits, the same amount GiveCreditsCoroutine adds.
		videoAdText.text = "+ " + LocalizationManager.Instance.GetLocalizedIntValue ("gammap_numeric_credits", 2, "" + 2);

        if (themeSprites == null)
		{
			themeSprites = ThemeManager.Instance.LoadFirstThemeIcon ();
		}

		if (IABHandler.Instance.Initialized)
		{
			CheckSetupLayout (true);
		}
		else
		{
			// The handler receives the setup result, but CheckSetupLayout builds the layout
			// whether or not setup succeeded.
			IABHandler.Instance.OnSetupComplete += CheckSetupLayout;
		}
	}

	/// <summary>
	/// Checks if the Data Manager is initialized, if not the layout setup is registred for its setup event.
	/// </summary>
	/// <param name="iabSuccess">If set to <c>true</c> iab success.</param>
	private void CheckSetupLayout (bool iabSuccess)			
	{
		if (DataManager.Instance.Initialized) 
		{
			SetupLayout ();
		} 
		else 
		{
			DataManager.Instance.OnSetupComplete += SetupLayout;
		}
	}

	private void OnEnable()
	{
		UpdateCredits ();

		// Subscribed only while the shop is enabled, so rewards that arrive while it is disabled
		// do not reach this container.
		IABHandler.Instance.OnAdRewarded += OnAdRewarded;
	}

	private void OnDisable()
	{
		if (IABHandler.Instance != null) 
		{
			IABHandler.Instance.OnAdRewarded -= OnAdRewarded;
		}
	}

	/// <summary>
	/// IABHandler is kept across scene loads, so the credit handler leaves with this container.
	/// </summary>
	private void OnDestroy()
	{
		if (IABHandler.Instance != null) 
		{
			IABHandler.Instance.onCreditBought -= OnCreditBought;
		}
	}

	private void OnCreditBought(int amount)
	{
		StartCoroutine ("GiveCreditsAnimationCoroutine", amount);
	}

	/// <summary>
	/// Updates the credits text.
	/// </summary>
	public void UpdateCredits()	
	{
		if (DataManager.Instance.Initialized) 
		{
			creditsText.text = LocalizationManager.Instance.GetLocalizedIntValue ("gammap_numeric_credits", DataManager.Instance.Credits, "" + DataManager.Instance.Credits);
		}
	}

	/// <summary>
	/// Initialize this instance. It instantiates each each store item and sets it to the correct list.
	/// </summary>
	public void SetupLayout()
	{
		UpdateCredits ();

		// setup iap items
		IABHandler.Instance.onCreditBought += OnCreditBought;

        // A null product list skips the credit packs but still builds the theme items.
        if (IABHandler.Instance.kProductCreditsMeta != null)
		{
			for(int i=0;i<IABHandler.Instance.kProductCreditsMeta.Length;i++)
			{
				GameObject iabItem = Instantiate<GameObject>(iabItemPrefab);
				iabItem.SetActive(true);
				iabItem.transform.SetParent(iabItemsContainer.transform, false);

				ShopThemeIabContainer listItem = iabItem.GetComponent<ShopThemeIabContainer>();
                listItem.Index = i;
				listItem.PriceText = IABHandler.Instance.kProductCreditsMeta [i].localizedPriceString;
				listItem.AmountText = LocalizationManager.Instance.GetLocalizedIntValue ("gammap_numeric_credits", IABHandler.Instance.creditsTierAmounts[i], "" + IABHandler.Instance.creditsTierAmounts[i]);

				// listItem is declared inside the loop, so each button's delegate buys its own
				// tier index.
				listItem.CompActionButton.onClick.AddListener(
					delegate 
					{
						IABHandler.Instance.BuyCreditTier(listItem.Index);
					}
				);                
			}
		}

		// setup theme items
		ThemeGameObject lastSelectedThemObject = null;

		for (int i = 0; i < ThemeManager.Instance.ThemesCount; i++)
		{
			GameObject themeItem = Instantiate<GameObject> (themeItemPrefab);
			themeItem.transform.SetParent (themeslistItemsContainer.transform, false);
			ThemeGameObject listItem = themeItem.GetComponent<ThemeGameObject> ();
			listItem.PriceText = LocalizationManager.Instance.GetLocalizedIntValue ("gammap_numeric_credits", ThemeManager.Instance.GetThemesPrice (i), "" + ThemeManager.Instance.GetThemesPrice (i));
			listItem.Index = i;

            // Item 0 is the fallback when the current theme index matches no unlocked theme; every
            // theme delegate shares this one variable, so a click updates it for all buttons.
            if (i == 0)
            {
                lastSelectedThemObject = listItem;
            }

            if (DataManager.Instance.PlayerData.UnlockedThemes [i]) 
			{
				// Theme 0 shows emptyThemeSprite instead of an entry from themeSprites.
				if (i == 0)
					listItem.IconImage = emptyThemeSprite;
				else
					listItem.IconImage = themeSprites[i];

				if (ThemeManager.Instance.ThemeIndex == i) {					
					lastSelectedThemObject = listItem;
					listItem.Selected = true;
				}

				listItem.ShowPrice = false;
			} 
			else 
			{
				listItem.ShowPrice = true;
				listItem.Selected = false;
			}

			listItem.CompActionButton.onClick.AddListener(
				delegate 
				{
					if(!listItem.Selected)
					{
						// A locked theme is bought only when credits cover its price; with 5
						// credits and a price of 10, nothing is deducted and the unlocked check
						// below also fails, so the click does nothing.
						if (!DataManager.Instance.PlayerData.UnlockedThemes [listItem.Index] && ( DataManager.Instance.Credits >= ThemeManager.Instance.GetThemesPrice (listItem.Index))) 
						{
							DataManager.Instance.Credits -= ThemeManager.Instance.GetThemesPrice (listItem.Index);
							DataManager.Instance.PlayerData.UnlockedThemes [listItem.Index] = true;
							creditsText.text = LocalizationManager.Instance.GetLocalizedIntValue ("gammap_numeric_credits", DataManager.Instance.Credits, "" + DataManager.Instance.Credits);

							if (listItem.Index == 0)
								listItem.IconImage = emptyThemeSprite;
							else
								listItem.IconImage = themeSprites[listItem.Index];

							DataManager.Instance.InvalidateData ();
						}

						// Reached both for a theme that was already unlocked and for one just
						// bought, so a single click both buys and selects.
						if (DataManager.Instance.PlayerData.UnlockedThemes [listItem.Index]) 
						{
							ThemeManager.Instance.ThemeIndex = listItem.Index;
							lastSelectedThemObject.Selected = false;
							listItem.Selected = true;

							lastSelectedThemObject = listItem;

							listItem.ShowPrice = false;

							if (OnThemeChangeEvent != null)
                                OnThemeChangeEvent(listItem.Index);
						}
					}
				}
			);
		}
	}

	/// <summary>
	/// Raises the ad rewarded event.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">Reward Parameter.</param>
	private void OnAdRewarded(object sender, GoogleMobileAds.Api.Reward e)
	{
		// StartCoroutine cannot run on an inactive GameObject, so the reward, credits included, is
		// skipped when the shop is hidden.
		if (gameObject.activeInHierarchy) {
			StartCoroutine ("GiveCreditsCoroutine");
		}
	}

    private IEnumerator GiveCreditsCoroutine()
    {
		yield return null;
		DataManager.Instance.Credits += 2;
		DataManager.Instance.InvalidateData ();

		StartCoroutine ("GiveCreditsAnimationCoroutine", 2);
    }

	private IEnumerator GiveCreditsAnimationCoroutine(int amountAdded)
	{
		if (amountAdded > 0) {
		    yield return null;

            // The count-up takes about 25 steps: for 100 credits numSteps is 4 and the text shows
            // 26 values from Credits-100 to Credits; for 2 credits numSteps is 1 and it shows
            // Credits-2, Credits-1, Credits.
            int numSteps = (int)(amountAdded / 25.0f);
            if (numSteps < 1)
                numSteps = 1;

            for (int i = 0; i <= amountAdded; i += numSteps) 
			{
		        yield return null;

				// Computed as if Credits already includes amountAdded, so the count rises from the
				// old total.
				int amount = DataManager.Instance.Credits - amountAdded + i;
				creditsText.text = LocalizationManager.Instance.GetLocalizedIntValue ("gammap_numeric_credits", amount, "" + amount);
			}
		}

		// Always ends on the exact stored total, which covers amounts the step skips: for 77
		// credits the step is 3 and the loop stops at 75.
		UpdateCredits ();
	}

	/// <summary>
	/// Closes this instance.
	/// </summary>
	public void Close()
	{
		// The main UI's credit display is refreshed before the exit animation starts.
		uiController.UpdateCredits ();
		anim.SetTrigger ("exit");
	}

	/// <summary>
	/// Show this instance.
	/// </summary>
	public void Show()
	{
		anim.SetTrigger ("enter");
	}

	/// <summary>
	/// Shows the video ad.
	/// </summary>
	public void ShowVideoAd()
	{
		IABHandler.Instance.ShowVideo (true);
	}
}
