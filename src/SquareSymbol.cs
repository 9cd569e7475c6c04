/*
 * Holds one board square's state (grid position, color index, completion, credits, animation
 * flags) and drives its three sprite renderers. Setting Color tints the background, SpriteIcon
 * shows or hides the icon, and DrawingLayer sets one sorting order on all three renderers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SquareSymbol : MonoBehaviour {
	public int colorIndex;
	public int col;
	public int row;
	public bool completed;
	public int credits;
	[SerializeField]
	SpriteRenderer iconSprite;
	[SerializeField]
	SpriteRenderer bgSprite;
	[SerializeField]
	SpriteRenderer creditSprite;

	bool stopAnimation;
	bool hasSymbol;
	Color color;
	Color ncolor;
	Queue animColorsQueue = new Queue();

	public SpriteRenderer CreditSprite {
		get {
			return this.creditSprite;
		}
	}

	public int ColorIndex {
		get {
			return this.colorIndex;
		}
		set {
			this.colorIndex = value;
		}
	}

	public bool Completed {
		get {
			return this.completed;
		}
		set {
			this.completed = value;
		}
	}

	public int DrawingLayer {
		get {
			return this.bgSprite.sortingOrder;
		}
		// The getter reads only the background order, so it matches the other two renderers only
		// while they are changed through this setter.
		set {
			this.bgSprite.sortingOrder = value;
			this.iconSprite.sortingOrder = value;
			this.CreditSprite.sortingOrder = value;
		}
	}

	public Sprite SpriteIcon {
		get {
			return this.iconSprite.sprite;
		}
		set {
			this.iconSprite.sprite = value;
			// Activation follows the sprite: null hides the icon object and non-null shows it, and
			// the activeInHierarchy checks skip redundant SetActive calls.
			if (value == null && this.iconSprite.gameObject.activeInHierarchy) {
				this.iconSprite.gameObject.SetActive(false);
			} else if (value != null && !this.iconSprite.gameObject.activeInHierarchy) {
				this.iconSprite.gameObject.SetActive(true);
			}
		}
	}

	public GameObject IconObject {
		get {
			return this.iconSprite.gameObject;
		}
	}

	public bool ShowCredit {
		get {
			// Uses activeInHierarchy, so this returns false while any parent is inactive, even
			// after ShowCredit was set true.
			return this.creditSprite.gameObject.activeInHierarchy;
		}
		set {
			this.creditSprite.gameObject.SetActive (value);
		}
	}

	public Queue AnimColorsQueue {
		get {
			return this.animColorsQueue;
		}
		set {
			this.animColorsQueue = value;
		}
	}

	public bool StopAnimation {
		get {
			return this.stopAnimation;
		}
		set {
			this.stopAnimation = value;
		}
	}

	public int Row {
		get {
			return this.row;
		}
		set {
			this.row = value;
		}
	}

	public int Col {
		get {
			return this.col;
		}
		set {
			this.col = value;
		}
	}

	public Color Color {
		get {
			return this.color;
		}
		set {
			this.color = value;
			// Also pushes the color to the background sprite, while NColor is only stored.
			this.bgSprite.color = this.color;
		}
	}

	public Color NColor {
		get {
			return this.ncolor;
		}
		set {
			this.ncolor = value;
		}
	}

	public bool HasSymbol {
		get {
			return this.hasSymbol;
		}
		set {
			this.hasSymbol = value;
		}
	}

	public int Credits {
		get {
			return this.credits;
		}
		set {
			this.credits = value;
		}
	}
}
