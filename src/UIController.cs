/*
 * Drives the game's menus and HUD: main menu, pause, game over with a continue countdown, theme
 * picker and score texts. Panels are shown by activating their container and firing its Animator's
 * "enter" or "exit" trigger, and the pause dialog also runs a background animation script. Other
 * code must hand in the pause callback through SetPauseAction before ShowPause or HidePause run,
 * and passes a time-out callback to ShowGameOverMenu that fires when the four-second countdown
 * ends or Escape skips it. Update maps the back button to whichever panel is open, checked in a
 * fixed order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIController : MonoBehaviour {

	#region Serialized fields

	[SerializeField]
	private GameObject[] proButtons;

	[SerializeField]
	private GameObject shareButton;

	[SerializeField]
	private UnityEngine.EventSystems.EventSystem eventSystem;

	[SerializeField]
	private DialogBgAnim dialogBgAnimScript;

	[SerializeField]
	private UnityEngine.UI.Image timerArcImage;

	[SerializeField]
	private ExitPopUpUtils exitPopUtils;

	[SerializeField]
	private UnityEngine.UI.Text gameOverTopScoreText;
	[SerializeField]
	private UnityEngine.UI.Text gameOverScoreText;

	[SerializeField]
	private GameObject gameOverContiner;
	[SerializeField]
	private GameObject gameOverTimerContainer;
	[SerializeField]
	private GameObject gameOverButtonsContainer;

	[SerializeField]
	private GameObject mainMenuContainer;
	[SerializeField]
	private GameObject pauseMenuContainer;
	[SerializeField]
	public ThemesContainer themeContainer;

	[SerializeField]
	private GameObject dialgoBg;
	[SerializeField]
	private GameObject resultsContainer;

	[SerializeField]
	private UnityEngine.UI.Text[] mainMenuTitlesText;

	[SerializeField]
	private Camera mainCamera;

	[SerializeField]
	private UnityEngine.UI.Image scoreIcon;
	[SerializeField]
	private GameObject pauseButton;

	[SerializeField]
	private GameObject inGameCreditsContainer;
	[SerializeField]
	private UnityEngine.UI.Button continueButton;
	[SerializeField]
	private GameObject inGameScoreContainer;
	[SerializeField]
	private GameObject inGameTopScoreContainer;

	[SerializeField]
	private UnityEngine.UI.Text scoreText;
	[SerializeField]
	private UnityEngine.UI.Text topScoreText;
	[SerializeField]
	private UnityEngine.UI.Text creditScoreText;

	[SerializeField]
	private GameObject boardContainer;

	[SerializeField]
	private GameObject shareBannerObject;

	#endregion

	#region Private fields


	private Animator mainMenuAnim;
	private Animator pauseMenuAnim;
	private Animator gameOverAnim;
	private Animator dialgoBgAnim;

	private ShareHandler shareUtils;

	/// <summary>
	/// Set by SetPauseAction; ShowPause and HidePause call it with true and false, so it must be
	/// set before either runs.
	/// </summary>
	private System.Action<bool> pauseAction;

	private bool isPause;

	private float continueTime;
	/// <summary>
	/// Countdown callback; cleared after it runs so it fires at most once per ShowGameOverMenu.
	/// </summary>
	private System.Action timeOutAction;

	private bool isTutorial;
	public const string APP_NAME = "4Blocks";

	#endregion

	private void Awake()
	{

		ThemeManager.Instance.LoadThemeIcons();
		GUtils.SetDragThreshold(eventSystem);
		// Pro buttons are hidden when the store reports pro is owned and shown when it is not.
		IABHandler.Instance.onProInfo += delegate(bool hasPro)
		{
			foreach(var btn in proButtons)
			{
				btn.SetActive(!hasPro);
			}
		};
		IABHandler.Instance.Initialize();
	}


	#region Properties

	/// <summary>
	/// While true, the score, pause, credits and top score HUD elements are hidden; other methods
	/// check isTutorial before turning the pause button back on.
	/// </summary>
	public bool IsTutorial
	{
		get
		{
			return isTutorial;
		}
		set
		{
			isTutorial = value;

			inGameScoreContainer.SetActive(!value);
			pauseButton.SetActive(!value);
			inGameCreditsContainer.SetActive(!value);
			inGameTopScoreContainer.SetActive(!value);
		}
	}
	#endregion

	#region Unity callbacks

	// Use this for initialization
	void Start () {

		shareUtils = GetComponent<ShareHandler> ();
		UpdateTheme ();
		// Any theme change reruns UpdateTheme; the index is ignored.
		themeContainer.OnThemeChangeEvent += delegate (int themeIndex) {
			UpdateTheme ();
		};

		mainMenuAnim = mainMenuContainer.GetComponent<Animator> ();
		pauseMenuAnim = pauseMenuContainer.GetComponent<Animator> ();
		gameOverAnim = gameOverContiner.GetComponent<Animator> ();
		dialgoBgAnim = dialgoBg.GetComponent<Animator> ();

		// During a screenshot the share banner takes the place of the game over panel, and the end
		// event swaps them back.
		shareUtils.screenShotStartEvent += delegate() {
			shareBannerObject.gameObject.SetActive (true);
			gameOverContiner.SetActive (false);
		};

		shareUtils.screenShotEndEvent += delegate() {
			shareBannerObject.gameObject.SetActive (false);
			gameOverContiner.SetActive (true);
		};
	}

	public void UpdateScore()
	{
		// CurrentScore is cast to int for the localized lookup and also passed as a plain string.
		scoreText.text = LocalizationManager.Instance.GetLocalizedIntValue("gammap_numeric_credits", (int)DataManager.Instance.CurrentScore, string.Empty + DataManager.Instance.CurrentScore);
	}
	public void UpdateTopScore()
	{
		topScoreText.text = LocalizationManager.Instance.GetLocalizedIntValue("gammap_numeric_credits", (int)DataManager.Instance.TopScore, string.Empty + DataManager.Instance.TopScore);
	}
	public void UpdateCredits()
	{
		creditScoreText.text = LocalizationManager.Instance.GetLocalizedIntValue("gammap_numeric_credits",DataManager.Instance.Credits, string.Empty + DataManager.Instance.Credits);
	}

	#endregion

	#region Public methods

	public void ReplayGameAction()
	{
		// Exit triggers fire only on panels that are currently active.
		if (mainMenuContainer.gameObject.activeInHierarchy)
		{
			mainMenuAnim.SetTrigger("exit");
		}
		if (pauseMenuContainer.gameObject.activeInHierarchy)
		{
			pauseMenuAnim.SetTrigger("exit");
		}
		if (gameOverContiner.gameObject.activeInHierarchy)
		{
			gameOverAnim.SetTrigger("exit");
		}

		if (!isTutorial) {
			pauseButton.SetActive (true);
		}
		if (dialgoBg.activeInHierarchy) {
			dialogBgAnimScript.StartExitAnim ();
		}
	}

	public void ShowMainMenuAnimated()
	{
		inGameScoreContainer.SetActive(false);;
		mainMenuContainer.SetActive(true);;
		pauseButton.SetActive(false);

		if (pauseMenuContainer.gameObject.activeInHierarchy)
		{
			pauseMenuAnim.SetTrigger("exit");	
		}
		if (gameOverContiner.gameObject.activeInHierarchy)
		{
			gameOverAnim.SetTrigger("exit");
		}
		mainMenuAnim.SetTrigger("enter");
	}

	public void ShowMainMenu()
	{
		inGameScoreContainer.SetActive(false);;
		pauseButton.SetActive(false);
		mainMenuContainer.SetActive(true);;
	}

	public void HideMainMenu()
	{
		mainMenuContainer.SetActive(false);
		if (!isTutorial) {
			inGameScoreContainer.SetActive (true);
			pauseButton.SetActive (true);
		}
	}

	public void SetPauseAction(System.Action<bool> action)
	{
		pauseAction = action;
		// A listener is added on every call, so the continue button runs HidePause once per
		// SetPauseAction call made.
		continueButton.onClick.AddListener (delegate {
			HidePause();
		});
	}

	public void ShowPause()
	{
		// The callback is told first; the panel and dim background are activated only if not
		// already showing, so repeated calls do not restart their enter animations.
		pauseAction(true);
		if (!pauseMenuContainer.activeInHierarchy)
		{
			pauseMenuContainer.SetActive(true);
			pauseMenuAnim.SetTrigger("enter");	
		}
		if (!dialgoBg.activeInHierarchy)
		{
			dialgoBg.SetActive(true);
			dialogBgAnimScript.StartEnterAnim (0, 0.75f);
		}
	}

	public void HidePause()
	{
		pauseAction(false);
		if (pauseMenuContainer.activeInHierarchy)
		{
			pauseMenuAnim.SetTrigger("exit");	
		}

		if (dialgoBg.activeInHierarchy)
		{
			dialogBgAnimScript.StartExitAnim ();
		}
	}

	/// <summary>
	/// With showTimer the countdown replaces the buttons and the share button stays hidden;
	/// otherwise the buttons and share button appear at once.
	/// </summary>
	public void ShowGameOverMenu(bool showTimer,System.Action timeOutAction)
	{
		AudioManager.Instance.PlayGameOver ();
		shareButton.SetActive (false);

		gameOverContiner.SetActive(true);
		gameOverAnim.SetTrigger("enter");

		gameOverScoreText.text = LocalizationManager.Instance.GetLocalizedIntValue("gammap_numeric_credits",(int)DataManager.Instance.CurrentScore, string.Empty + DataManager.Instance.CurrentScore);
		gameOverTopScoreText.text = LocalizationManager.Instance.GetLocalizedIntValue("gammap_numeric_credits",(int)DataManager.Instance.TopScore, string.Empty + DataManager.Instance.TopScore);
		mainMenuAnim.SetTrigger("enter");

		pauseButton.SetActive (false);

		shareUtils.Reset ();

		if (showTimer)
		{
			this.timeOutAction = timeOutAction;
			// Started by name so StopContinueTimer can stop it with the same string, as Unity's
			// string StopCoroutine only stops coroutines started that way.
			StartCoroutine ("ContinueTimerCoroutine");

			gameOverTimerContainer.gameObject.SetActive (true);
			gameOverButtonsContainer.gameObject.SetActive (false);
		}else
		{
			shareButton.SetActive (true);
			gameOverTimerContainer.gameObject.SetActive (false);
			gameOverButtonsContainer.gameObject.SetActive (true);
		}
	}

	public void HideGameOverMenu()
	{
		gameOverAnim.SetTrigger("exit");
		if (!isTutorial)
		{
			pauseButton.SetActive(true);
		}
	}

	public void ShowInGameScore()
	{
		inGameScoreContainer.SetActive(true);
		inGameTopScoreContainer.SetActive (true);
	}

	public void ToggleThemeContainer()
	{
		if (themeContainer.gameObject.activeInHierarchy == false) {
			themeContainer.gameObject.SetActive (true);
			themeContainer.Show ();
		} else {
			themeContainer.Close ();
		}
	}

	private void ToggleBoard(bool show)
	{
		if (show) {
			boardContainer.SetActive (true);
		} else {
			boardContainer.SetActive (false);
		}
	}

	public void UpdateTheme()
	{
	}

	/// <summary>
	/// Sweeps the timer arc over four seconds through the material's _Angle vector: x stays at -π
	/// while y grows from -π toward +π. Two seconds in, aVal = 2 × 2π / 4 = π, so y = 0.
	/// </summary>
	public IEnumerator ContinueTimerCoroutine()
	{
		float tmin = Time.time;
		float tmax = tmin + 4f;

		float aVal = 0f;

		Vector4 angleVector = new Vector4 (0 - Mathf.PI, 0 - Mathf.PI, 0, 0);
		Material imgMaterial = timerArcImage.material;

		imgMaterial.SetVector ("_Angle", angleVector);

		// Ends 0.05 s early, so the arc stops just short of a full turn before the time-out runs.
		while (Time.time < tmax - 0.05f)
		{
			aVal = ((Time.time - tmin) * 2.0f * Mathf.PI)/(tmax - tmin);
			angleVector.y = 0 - Mathf.PI + aVal;
			imgMaterial.SetVector ("_Angle", angleVector); // set the vectors
			yield return null;
		}

		// Runs the time-out once and clears it, so the Escape path in Update cannot run it again.
		if (timeOutAction != null) {
			timeOutAction ();
			timeOutAction = null;
		}
	}

	public void StopContinueTimer()
	{
		// Stops only the countdown started by name in ShowGameOverMenu; the time-out action is
		// left set.
		StopCoroutine ("ContinueTimerCoroutine");
	}

	#endregion

	void Update()
	{
		//Back Button check ;
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape is handled in priority order: theme picker, running countdown, game over,
			// pause, main menu, and otherwise gameplay.
			if (themeContainer.gameObject.activeInHierarchy)
			{
				ToggleThemeContainer ();
			} 
			else if(gameOverContiner.activeInHierarchy && gameOverTimerContainer.activeInHierarchy)
			{
				// Skipping the countdown stops the arc and runs the time-out at once, clearing it
				// just as the coroutine does.
				StopContinueTimer();

				if (timeOutAction != null) {
					timeOutAction ();
					timeOutAction = null;
				}
			}
			else if (gameOverContiner.activeInHierarchy) 
			{
				// Game over without a timer goes back to the main menu.
				HideGameOverMenu ();
				ShowMainMenu ();
			} 
			else if (pauseMenuContainer.activeInHierarchy) 
			{
				HidePause ();
			} 
			else if (mainMenuContainer.activeInHierarchy) 
			{
				// On the main menu, back opens the exit pop-ups.
				exitPopUtils.ShowExitPopUps ();
			} 
			else 
			{
				// No panel is open, so the game is in play and Escape pauses it.
				ShowPause ();
			}
		}
	}
	public void ShareScreenShot()
	{
		// Shares a screenshot tagged with the current score.
		shareUtils.ScreenshotEncodeAndShare (DataManager.Instance.CurrentScore);
	}
}
