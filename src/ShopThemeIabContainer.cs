/*
 * Exposes a shop row's amount label, price label and action button to other scripts; AmountText
 * and PriceText read and write the serialized Text components directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopThemeIabContainer : MonoBehaviour
{
	[SerializeField]
	Text compAmountText;
	[SerializeField]
	Text compPriceText;
	[SerializeField]
	Button compActionButton;
	/// <summary>
	/// Not serialized, so it stays zero until code sets Index.
	/// </summary>
	int index;

	public Button CompActionButton {
		get {
			return this.compActionButton;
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

	public string AmountText {
		get {
			return this.compAmountText.text;
		}
		set {
			this.compAmountText.text = value;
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
}
