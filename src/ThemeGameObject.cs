/*
 * Binds one theme tile to its price label, icon, lock icon, action button and selection overlay.
 * Selected and ShowPrice store no flags of their own; they switch child objects on and off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThemeGameObject : MonoBehaviour
{
	[SerializeField]
	GameObject themePriceText;
	[SerializeField]
	Text compPriceText;
	[SerializeField]
	Image compIconImage;
	[SerializeField]
	Image lockIconImage;
	[SerializeField]
	Button compActionButton;
	[SerializeField]
	GameObject selectedOverlayObject;
	[SerializeField]
	int index;

	public bool Selected {
		get {
			// Uses activeInHierarchy, so an inactive parent makes this report false.
			return this.selectedOverlayObject.activeInHierarchy;
		}
		set {
			this.selectedOverlayObject.SetActive (value);
		}
	}

	public Button CompActionButton {
		get {
			return this.compActionButton;
		}
		set {
			this.compActionButton = value;
		}
	}

	public int Index {
		get {
			return this.index;
		}
		set {
			this.index = value;
		}
	}

	public string PriceText {
		get {
			return this.compPriceText.text;
		}
		set {
			this.compPriceText.text = value;
		}
	}

	public Sprite IconImage {
		get {
			return this.compIconImage.sprite;
		}
		set {
			this.compIconImage.sprite = value;
		}
	}

	public bool ShowPrice {
		get {
			return this.themePriceText.gameObject.activeInHierarchy;
		}
		set {
			// Showing the price swaps the theme icon for the lock icon and price text, and passing
			// false reverses the swap.
			this.compIconImage.gameObject.SetActive (!value);
			this.lockIconImage.gameObject.SetActive (value);
			this.themePriceText.gameObject.SetActive (value);
		}
	}
}
