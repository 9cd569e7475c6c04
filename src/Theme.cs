/*
 * Serializable pair of a board square color and an icon sprite.
 */
using UnityEngine;

[System.Serializable]
public class Theme
{
	public Color boardSquareColor;
	public Sprite iconSprite;

	public Color BoardSquareColor { get { return this.boardSquareColor; } }
}
