/*
 * Shows and hides dialogs that share one background, counting open dialogs in a static field so
 * the background exits only when that count reaches zero or below.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainDialog : MonoBehaviour {
	public static int _DIALOG_COUNT;
	public DialogBgAnim bgAnim;
	public GameObject dailogBG;
	Animator anim;
	// Use this for initialization
	void Awake () {
		anim = GetComponent<Animator> ();
	}

	public virtual void ShowDialog() {
		_DIALOG_COUNT++;
		// Background enters only if not already active.
		if(!dailogBG.activeInHierarchy)
		{
			dailogBG.SetActive (true);
			bgAnim.StartEnterAnim();
		}
		gameObject.SetActive (true);
		anim.SetTrigger ("enter");
	}

	public virtual void DismissDialog() {
		_DIALOG_COUNT--;
		if (_DIALOG_COUNT <= 0) {
			bgAnim.StartExitAnim ();
		}
		anim.SetTrigger ("exit");
	}
}
