/*
 * Fades a dialog background in and out with LeanTween over 0.2 s. Every start cancels both stored
 * tween ids so fades never overlap. Exit fades from the last final alpha to zero, then deactivates
 * the object.
 */
using UnityEngine;

using UnityEngine.UI;

public class DialogBgAnim : MonoBehaviour
{

	private Color bgColor;

	public Color BgColor
	{
		get { return bgColor; }
		set { bgColor = value; }
	}

	public float finalAlpha;

	public Image bgImage;

	int enterAnimId = 0;
	int exitAnimId = 0;

	public void StartEnterAnim(float startAlpha, float finalAlpha)
	{
		this.finalAlpha = finalAlpha;
		LeanTween.cancel(enterAnimId);
		LeanTween.cancel(exitAnimId);

		bgImage.color = new Color(bgColor.r, bgColor.g, bgColor.b, startAlpha);

		enterAnimId = LeanTween.alpha(gameObject.transform as RectTransform, finalAlpha,
			0.2f).uniqueId;
	}

	public void StartEnterAnim()
	{
		StartEnterAnim(0f, 0.7f);
	}
	public void ContinueEnterAnim()
	{
		// Starts from BgColor's own alpha, which tweens never change. An alpha of 0.7 fades from
		// 0.7 to 1.
		StartEnterAnim(bgColor.a, 1f);
	}

	public void StartExitAnim()
	{
		LeanTween.cancel(enterAnimId);
		LeanTween.cancel(exitAnimId);

		bgImage.color = new Color(bgColor.r, bgColor.g, bgColor.b, finalAlpha);

		float targetAlpha = 0;
		exitAnimId = LeanTween.alpha(gameObject.transform as RectTransform, targetAlpha,
			0.2f).setOnComplete(
			() =>
			{
				gameObject.SetActive(false);
			}).uniqueId;
	}
}
