using UnityEngine;

/// <summary>
/// The board themes: each a colour for the empty squares and, but for the plain first one, an
/// icon per piece colour (Resources/Themes/theme{theme}_{colour}). Creates itself when first asked
/// for.
/// </summary>
public class ThemeManager : Singleton<ThemeManager>
{
	Theme[] themes = {
		new Theme { boardSquareColor = new Color (0.86f, 0.86f, 0.86f) },
		new Theme { boardSquareColor = new Color (0.80f, 0.88f, 0.95f) },
		new Theme { boardSquareColor = new Color (0.95f, 0.88f, 0.78f) },
		new Theme { boardSquareColor = new Color (0.82f, 0.93f, 0.82f) },
		new Theme { boardSquareColor = new Color (0.30f, 0.30f, 0.36f) },
	};

	/// <summary>
	/// Credits each theme costs; the first two are unlocked from the start.
	/// </summary>
	int[] themesPrice = { 0, 0, 30, 60, 100 };

	/// <summary>
	/// The current theme's icons by colour index; the clear item (4) has none.
	/// </summary>
	Sprite[] icons = new Sprite[GameController.CLEAR_ITEM_COLOR_INDEX];

	public int ThemesCount {
		get { return themes.Length; }
	}

	public int GetThemesPrice(int index)
	{
		return themesPrice [index];
	}

	/// <summary>
	/// The selected theme, kept across launches.
	/// </summary>
	public int ThemeIndex {
		get { return PlayerPrefs.GetInt ("themeIndex", 0); }
		set {
			PlayerPrefs.SetInt ("themeIndex", value);
			PlayerPrefs.Save ();
		}
	}

	public Color BoardSquareColor {
		get { return themes [ThemeIndex].BoardSquareColor; }
	}

	public void LoadThemeIcons()
	{
		for (int i = 0; i < icons.Length; i++) {
			icons [i] = LoadIcon (ThemeIndex, i);
		}
	}

	Sprite LoadIcon(int themeIndex, int colorIndex)
	{
		return Resources.Load<Sprite> ("Themes/theme" + themeIndex + "_" + colorIndex);
	}

	/// <summary>
	/// Null for an empty square (-1), the clear item and a theme without icons.
	/// </summary>
	public Sprite GetIconSprite(int colorIndex)
	{
		if (colorIndex < 0 || colorIndex >= icons.Length) {
			return null;
		}
		return icons [colorIndex];
	}

	/// <summary>
	/// Each theme's first icon, which the store shows for it.
	/// </summary>
	public Sprite[] LoadFirstThemeIcon()
	{
		Sprite[] sprites = new Sprite[themes.Length];
		for (int i = 0; i < themes.Length; i++) {
			themes [i].iconSprite = LoadIcon (i, 0);
			sprites [i] = themes [i].iconSprite;
		}
		return sprites;
	}
}
