/*
 * Runs an eight-by-eight block-placement puzzle. It lays out a pooled grid of board squares and
 * deals a set of pieces with weighted random colors. The player taps a piece to rotate it or drags
 * it onto the board. On release, each piece cell is matched to the board square under it by a
 * physics point test. A full fit colors those squares, scores them and removes same-colored 2x2
 * blocks, and a new set is dealt once every slot is placed. When no unplaced piece fits anywhere
 * the game ends, with one continue offer that empties two lines. State is shared through the
 * spawnedSquares grid, the per-slot results, resultsObjects and completedSequencesFlags, and
 * currentMovingIndex. It is saved to and restored from DataManager, and a tutorial mode gates
 * input through TutorialHandler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lean.Touch;
using System;
using UnityEngine.UI;
using System.Linq;
using GoogleMobileAds.Api;

public class GameController : MonoBehaviour
{
    private const bool CAN_SWIPE_BOARD = false;
    /// <summary>
    /// Physics layer of board squares; CheckPatternRelease looks for this layer under each piece
    /// cell, and CreateRemoveEffect takes falling copies off it by setting layer 0.
    /// </summary>
    private const int LAYER_BOARD_SQUARE = 8; // layer 8
    /// <summary>
    /// Layer of the touch area around each dealt piece; CheckQubeTouch reacts only to a hit on this
    /// layer and reads the slot index from its ResultContainer.
    /// </summary>
    private const int LAYER_RESULT_CONTAINER = 9; // layer 9
    private const int LAYER_RESULT_SQUARE = 10; // layer 10
    /// <summary>
    /// A piece cell with this color index is a clear item: it may land on a filled square and
    /// empties it instead of coloring it.
    /// </summary>
    public const int CLEAR_ITEM_COLOR_INDEX = 4; // color index

    /// <summary>
    /// Board side length; spawnedSquares is NO_SQUARES by NO_SQUARES, and every board loop and
    /// bounds test uses it.
    /// </summary>
    public const int NO_SQUARES = 8; // result container square no

    public const string squareTag = "square";

    /// <summary>
    /// Seconds for a piece's 90-degree turn and its icons' counter-turn; CompleteSequence reuses it
    /// for each step of its pulse.
    /// </summary>
    public const float symbolRotationTime = 0.15f;
    #region "INSPECTOR ITEMS"
    /// <summary>
    /// Easing for the coin's swell to 1.2x before it flies to the credits display.
    /// </summary>
    [SerializeField]
    private AnimationCurve coinRemoveCurve;

    /// <summary>
    /// Easing for the 1.1x swell a removed square shows before it falls.
    /// </summary>
    [SerializeField]
    private AnimationCurve squareRemoveCurve;
    [SerializeField]
    private Transform targetCreditsAnim; // show on main view

    /// <summary>
    /// Only the magnitude is used, as the total finger travel in screen units needed before a touch
    /// counts as a drag.
    /// </summary>
    [SerializeField]
    public Vector2 dragThreshold;

    /// <summary>
    /// Extra size added in both axes to the board background beyond the grid of squares.
    /// </summary>
    [SerializeField]
    public float boardBgPad;

    /// <summary>
    /// Icon shown on clear-item piece cells and on the falling copies they produce.
    /// </summary>
    [SerializeField]
    private Sprite removeItemsIconSprite; // 4 color index

    [SerializeField]
    private RectTransform boardBgTransform;

    [SerializeField]
    private ThemesContainer themeContainer;

    [SerializeField]
    private UIController uiController;

    [SerializeField]
    private Animator resultsEnterAnim;

    /// <summary>
    /// Color of empty board squares; the inspector value is replaced from ThemeManager in Start and
    /// UpdateTheme.
    /// </summary>
    [SerializeField]
    private Color emptyColor;

    /// <summary>
    /// Colors for piece and board cells, indexed by a cell's ColorIndex.
    /// </summary>
    [SerializeField]
    private Color[] patternsColor;

    /// <summary>
    /// Weights out of 1000 per color index, read by ShowResult's weighted pick; their running sum
    /// must exceed 999 or the pick reads past the end of the array.
    /// </summary>
    [SerializeField]
    private int[] colorChances; // last is for 'remove square'

    /// <summary>
    /// Board grid spacing is squareWidth + squarePadding = 0.52 world units per cell.
    /// </summary>
    public const float squarePadding = 0.02f;

    public const float squareWidth = 0.5f;

    /// <summary>
    /// Resting pieces use a tighter spacing of 0.35 + 0.014 = 0.364 units per cell.
    /// </summary>
    public const float resultSquarePadding = 0.014f;

    public const float resultSquareWidth = 0.35f;

    public const float touchedResultSquarePadding = 0.09f;

    /// <summary>
    /// Scale each held piece cell grows to in PickUpObjectAnimation.
    /// </summary>
    public const float touchedResultSquareWidth = 0.43f;

    /// <summary>
    /// Per slot: patternsContainers[i] is lifted on pick-up and reset on release,
    /// patternsRotatingContainers[i] holds the cells and is the one turned, and
    /// patternsParrentContainers[i] follows the finger and returns home.
    /// </summary>
    [SerializeField]
    private GameObject[] patternsContainers;

    [SerializeField]
    private GameObject[] patternsRotatingContainers;

    [SerializeField]
    private GameObject[] patternsParrentContainers;
    // board

    [SerializeField]
    private Lean.LeanPool squaresPool;

    [SerializeField]
    private GameObject boardContainer;

    [SerializeField]
    private GameLogic gameLogic;

    [SerializeField]
    private TutorialHandler tutorialHandler;

    /// <summary>
    /// One hint per slot; SpinningHintCoroutine indexes completedSequencesFlags with the same
    /// index.
    /// </summary>
    [SerializeField]
    private SpriteRenderer[] spinningHints;
    #endregion

    /// <summary>
    /// World offset of square (0,0), set in Start so the grid is centred on the board container.
    /// </summary>
    private Vector3 boardStartPosition;
    /// <summary>
    /// Scales for board squares, resting piece cells and held piece cells; z stays 1 so tweens
    /// change only x and y.
    /// </summary>
    private Vector3 scaleBoardItems = new Vector3(squareWidth, squareWidth, 1f);
    private Vector3 scaleResultItems = new Vector3(resultSquareWidth, resultSquareWidth, 1f);
    private Vector3 scaleTouchedResultItems = new Vector3(touchedResultSquareWidth, touchedResultSquareWidth, 1f);

    // Game items
    SquareSymbol[,] spawnedSquares = new SquareSymbol[NO_SQUARES, NO_SQUARES];

    /// <summary>
    /// Board cells as Vector3(column, row), read by CheckPattern, ClearCurrentPattern and
    /// CompleteSequence; cleared on pick-up and on each new deal.
    /// </summary>
    private ArrayList currentPattern;
    private int lastResIndex = -1;

    /// <summary>
    /// Per slot: results holds the cell coordinates as Vector3[], resultsMax holds the largest x
    /// and y among them, and resultsObjects holds the spawned cell GameObjects in the same order as
    /// the coordinates.
    /// </summary>
    private ArrayList results;
    private ArrayList resultsMax;
    private ArrayList resultsObjects;
    /// <summary>
    /// Slot of the piece being held, or -1; it gates new pick-ups, and resetting it stops
    /// MoveResultsCoroutine.
    /// </summary>
    private int currentMovingIndex = -1;
    /// <summary>
    /// True while a rejected piece tweens home; CheckQubeTouch refuses pick-ups meanwhile.
    /// </summary>
    private bool isResultAnimating = false;

    private Vector3 targetFingerPos;
    /// <summary>
    /// True while MoveResultsCoroutine runs, so further drags do not start a second copy.
    /// </summary>
    private bool isResultFingerAnimating = false;

    /// <summary>
    /// Home positions of the follow containers, captured in Start and restored on release.
    /// </summary>
    private Vector3[] startPatternsParentContainersPositions = new Vector3[GameLogic.patternsCount];

    /// <summary>
    /// Both flags block every touch in CheckQubeTouch.
    /// </summary>
    private bool hasGameOver = false;
    private bool hasGamePaused = false;
    private LeanFinger draggingFinger;

    /// <summary>
    /// Fewest squares GetMaxRectangle must return for a removal; a single 2x2 block gives exactly
    /// 4.
    /// </summary>
    private const int MIN_REMOVE_CHAIN = 4;
    private Vector2 minItemsIndexes;
    private Vector2 maxItemsIndexes;

    /// <summary>
    /// Game overs in the current game; the first offers a continue and later ones end it. Saved as
    /// DataManager.ContinuedIndex.
    /// </summary>
    private int noRetries = 0;
    /// <summary>
    /// Set when the player asks for a video continue; if it is still false when the game-over timer
    /// ends, an interstitial is checked.
    /// </summary>
    private bool hasPressedContinue = false;

    /// <summary>
    /// Separate depths for held pieces, falling copies of removed squares and flying coins.
    /// </summary>
    public const float floatingResultZAxis = -3f;
    public const float droppingResultZAxis = -5f;
    public const float floatingCoinZAxis = -7f;

    /// <summary>
    /// LeanTween id of the container lift and ids of the per-cell pick-up tweens, kept so a new
    /// pick-up or a rejected drop can cancel them.
    /// </summary>
    private int[] pickUpAnimationIds = new int[1];
    private ArrayList pickUpObjsAnimationIds = new ArrayList();

    /// <summary>
    /// completedSequencesFlags[i] is true once slot i is placed or has no piece, and a new set is
    /// dealt only when all are true; rotatingSequencesFlags[i] blocks taps and pick-ups while slot
    /// i turns.
    /// </summary>
    private bool[] completedSequencesFlags = new bool[GameLogic.patternsCount];
    private bool[] rotatingSequencesFlags = new bool[GameLogic.patternsCount];

    /// <summary>
    /// Seconds for a cell to grow in or slide onto the board; the board square takes its new color
    /// when that tween ends.
    /// </summary>
    private float squareAddTime = 0.1f;

    private bool isTutorial = false;

    /// <summary>
    /// isDragging becomes true once totalDragMagnitude passes the threshold and stays true until
    /// the next finger down.
    /// </summary>
    private bool isDragging = false;
    private float totalDragMagnitude;

    /// <summary>
    /// True while SpinningHintCoroutine runs, so repeated ShowSpinners or HideSpinners calls do
    /// nothing.
    /// </summary>
    private bool spinnerStartedFlag = false;

    /// <summary>
    /// Set by a tap so later OnFingerSet calls are ignored until the next finger down.
    /// </summary>
    private bool isTap;

    /// <summary>
    /// Set by OnAdRewarded and read when the ad closes to choose between continuing and ending.
    /// </summary>
    private bool hasReward = false;

    /// <summary>
    /// Lays out the board from constants, creates the per-slot collections, spawns the 64 squares,
    /// then restores or starts a game once DataManager is ready.
    /// </summary>
    void Start()
    {
        emptyColor = ThemeManager.Instance.BoardSquareColor;
        // Span between the first and last square centres: 0.52 * 7 = 3.64, so boardStartPosition
        // becomes (-1.82, -1.82, 0) and the grid is centred on the container.
        float sizeX = (squareWidth + squarePadding) * (spawnedSquares.GetLength(0) - 1);
        float sizeY = (squareWidth + squarePadding) * (spawnedSquares.GetLength(1) - 1);
        // The background covers all eight cells (0.52 * 8 = 4.16) plus boardBgPad and sits at z =
        // 2, behind the squares.
        float bgSizeX = (squareWidth + squarePadding) * spawnedSquares.GetLength(0) + boardBgPad;
        float bgSizeY = (squareWidth + squarePadding) * spawnedSquares.GetLength(1) + boardBgPad;
        boardStartPosition = new Vector3(sizeX / -2, sizeY / -2, 0);
		boardBgTransform.sizeDelta = new Vector2(bgSizeX, bgSizeY);
		boardBgTransform.position = new Vector3(boardContainer.gameObject.transform.position.x, boardContainer.gameObject.transform.position.y, 2f);

        currentPattern = new ArrayList(9);
        // Each list gets one entry per slot up front because later code assigns by index; the
        // three literal entries must cover every index below GameLogic.patternsCount.
        results = new ArrayList(GameLogic.patternsCount) { new Vector3[] { }, new Vector3[] { }, new Vector3[] { } };
        resultsMax = new ArrayList(GameLogic.patternsCount) { Vector3.zero, Vector3.zero, Vector3.zero };
        resultsObjects = new ArrayList(GameLogic.patternsCount) { new ArrayList(), new ArrayList(), new ArrayList() };

        for (var i = 0; i < GameLogic.patternsCount; i++)
        {
            // Captured before any drag so a released or rejected piece can be sent back to this
            // position.
            startPatternsParentContainersPositions[i] = patternsParrentContainers[i].transform.position;
        }

        // init board
        GenerateBoard();
        // GenerateBoard runs first so the squares exist when Setup restores them, either now or on
        // the OnSetupComplete event.
        if (!DataManager.Instance.Initialized)
        {
            DataManager.Instance.OnSetupComplete += Setup;
        }
        else
        {
            Setup();
        }

        // The UI pause state feeds hasGamePaused, which CheckQubeTouch reads to refuse touches.
        uiController.SetPauseAction((bool hasPaused) =>
        {
            hasGamePaused = hasPaused;
        });

        // A theme change repaints empty squares and refreshes every icon.
        themeContainer.OnThemeChangeEvent += (int themeIndex) =>
        {
            UpdateTheme();
        };
    }

    /// <summary>
    /// Subscribes to ad results and Lean Touch finger events; OnDisable removes the same handlers.
    /// </summary>
    protected virtual void OnEnable()
    {
        IABHandler.Instance.OnAdRewarded += OnAdRewarded;

        IABHandler.Instance.OnAdClosed += OnAdClosed;

        LeanTouch.OnFingerDown += OnFingerDown;
        LeanTouch.OnFingerSet += OnFingerDrag;
        LeanTouch.OnFingerUp += OnFingerUp;
        LeanTouch.OnFingerTap += OnFingerTap;
    }

    protected virtual void OnDisable()
    {
        // IABHandler.Instance may already be gone during teardown, so its handlers are removed
        // only while it exists.
        if (IABHandler.Instance != null)
        {
            IABHandler.Instance.OnAdRewarded -= this.OnAdRewarded;

            IABHandler.Instance.OnAdClosed -= this.OnAdClosed;
        }
        LeanTouch.OnFingerSet -= OnFingerDrag;
        LeanTouch.OnFingerDown -= OnFingerDown;
        LeanTouch.OnFingerUp -= OnFingerUp;
        LeanTouch.OnFingerTap -= OnFingerTap;
    }

    /// <summary>
    /// Only records the reward; the decision is made when the ad closes.
    /// </summary>
    private void OnAdRewarded(object sender, Reward e)
    {
        hasReward = true;
    }

    private void OnAdClosed(object sender, EventArgs e)
    {
        StartCoroutine("AdClosedCoroutine");
    }

    private IEnumerator AdClosedCoroutine()
    {
        // Waiting until the end of the frame lets a reward event raised later in the same frame
        // set hasReward before it is read.
        yield return new WaitForEndOfFrame();
        if (hasReward)
        {
            ContinueGame();
        }
        else
        {
            // Without a reward the continue offer ends, and ShowGameOver(false) clears the saved
            // game.
            uiController.StopContinueTimer();
            ShowGameOver(false);
        }
    }


    #region "TUTORIAL"
    /// <summary>
    /// Forces tutorial mode and restarts; RestartGame then hides the board squares so the tutorial
    /// can reveal its region.
    /// </summary>
    public void StartTutorial()
    {
        isTutorial = true;

        RestartGame();
    }
    #endregion

    #region "BOARD ACTIONS"
    /// <summary>
    /// Resets UI, retries, flags and every board square, returns dealt cells to the pool, then
    /// deals a first set with isFirst true so no game-over check runs on the fresh board.
    /// </summary>
    public void RestartGame()
    {
        // CancelTutorial clears the UI tutorial flag, so it is set again right after.
        if (isTutorial)
        {
            CancelTutorial();
            uiController.IsTutorial = true;
        }
        else
        {
            uiController.IsTutorial = false;
        }
        uiController.UpdateCredits();
        hasGameOver = false;
        hasGamePaused = false;
        noRetries = 0;

        ToggleBoard(true);

        if (!isTutorial)
        {
            ShowSpinners(true);
        }

        DataManager.Instance.PlayLevel();

        for (var i = 0; i < GameLogic.patternsCount; i++)
        {
            completedSequencesFlags[i] = false;
        }
        for (var i = 0; i < NO_SQUARES; i++)
        {
            for (var j = 0; j < NO_SQUARES; j++)
            {
                var boardSymbol = spawnedSquares[i, j];
                boardSymbol.Completed = false;
                boardSymbol.SpriteIcon = null;
                spawnedSquares[i, j].ShowCredit = false;
                spawnedSquares[i, j].Credits = 0;
                boardSymbol.ColorIndex = -1;
                ClearSquareColor(boardSymbol);
                // In the tutorial every square starts hidden; CheckTutorialBoard shows only the
                // region of the current step.
                if (isTutorial)
                {
                    spawnedSquares[i, j].gameObject.SetActive(false);
                }
            }
        }
        // Only active cells are despawned, since cells that were placed have already gone back to
        // the pool.
        for (var i = 0; i < resultsObjects.Count; i++)
        {
            var resultCollecton = (ArrayList)resultsObjects[i];
            for (var j = 0; j < resultCollecton.Count; j++)
            {
                var resultObj = (GameObject)resultCollecton[j];
                if (resultObj.activeInHierarchy)
                {
                    squaresPool.FastDespawn(resultObj, 0);
                }
            }
        }

        uiController.UpdateScore();
        if (!isTutorial)
        {
            uiController.ShowInGameScore();
        }
        uiController.ReplayGameAction();
        GenerateNewSet(false, true);
    }

    /// <summary>
    /// Shows the board region of the current tutorial step. Coordinates read as (rowStart,
    /// colStart, rowEnd, colEnd) with exclusive ends, since x and z bound i, the row index, and y
    /// and w bound j. With finished true the whole 8x8 board is reset, shown and grown from zero
    /// scale.
    /// </summary>
    private void CheckTutorialBoard(bool finished)
    {
        Vector4 tutorialCoords;
        Vector4 tutorialMaxCoords;

        if (finished)
        {
            tutorialCoords = new Vector4(0, 0, NO_SQUARES, NO_SQUARES);
            tutorialMaxCoords = new Vector4(0, 0, NO_SQUARES, NO_SQUARES);
        }
        else
        {
            tutorialCoords = tutorialHandler.CurrentBoardCoords;
            tutorialMaxCoords = tutorialHandler.CurrentBoardMaxCoords;
        }
        // Only cells inside the max rectangle are touched: those inside the current rectangle are
        // shown, the rest are emptied and hidden.
        for (var i = (int)tutorialMaxCoords.x; i < (int)tutorialMaxCoords.z; i++)
        {
            for (var j = (int)tutorialMaxCoords.y; j < (int)tutorialMaxCoords.w; j++)
            {
                if (finished)
                {
                    var symbol = spawnedSquares[i, j];
                    symbol.Completed = false;
                    symbol.SpriteIcon = null;
                    symbol.ColorIndex = -1;
                    ClearSquareColor(symbol);

                    spawnedSquares[i, j].gameObject.SetActive(true);
                    // Scale (0,0,1) followed by a tween to full size gives the pop-in while z
                    // stays 1.
                    spawnedSquares[i, j].gameObject.transform.localScale = Vector3.forward;
                    symbol.DrawingLayer = TutorialHandler.LAYER_DEFAULT_PIECE;
                    LeanTween.scale(spawnedSquares[i, j].gameObject, scaleBoardItems, 0.2f);
                    continue;
                }
                if (i >= (int)tutorialCoords.x && i < (int)tutorialCoords.z && j >= (int)tutorialCoords.y &&
                    j < (int)tutorialCoords.w)
                {
                    // Squares already visible are left alone so they do not replay the pop-in.
                    if (!spawnedSquares[i, j].gameObject.activeInHierarchy)
                    {
                        spawnedSquares[i, j].gameObject.SetActive(true);
                        spawnedSquares[i, j].gameObject.transform.localScale = Vector3.forward;
                        LeanTween.scale(spawnedSquares[i, j].gameObject, scaleBoardItems, 0.2f);
                    }
                }
                else
                {

                    var symbol = spawnedSquares[i, j];
                    symbol.Completed = false;
                    symbol.SpriteIcon = null;
                    symbol.ColorIndex = -1;
                    ClearSquareColor(symbol);
                    spawnedSquares[i, j].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Runs once DataManager is ready. A first launch switches the tutorial on. With saved data it
    /// resumes retries, dealt pieces, board colors and credits; without it the main menu is shown
    /// and the board hidden.
    /// </summary>
    private void Setup()
    {
        if (!DataManager.HasSeenTutorial)
        {
            DataManager.HasSeenTutorial = true;
            isTutorial = true;
        }
        else
        {
            isTutorial = false;
        }
        tutorialHandler.Setup(spawnedSquares, emptyColor);
        if (DataManager.Instance.HasData)
        {
            noRetries = DataManager.ContinuedIndex;
            if (!isTutorial)
            {
                ShowSpinners(true);
            }
            uiController.HideMainMenu();
            var resultsCount = 0;
            uiController.UpdateScore();
            for (var i = 0; i < GameLogic.patternsCount; i++)
            {
                // A saved shape is rebuilt by ShowResult with its stored pattern index and colors;
                // a null entry was already placed, so the slot is marked done with an empty
                // pattern.
                if (DataManager.Instance.CurrentResultsIndexes[i] != null)
                {
                    resultsCount++;
                    completedSequencesFlags[i] = false;
                    ShowResult(i, DataManager.Instance.CurrentResultsIndexes[i]);
                }
                else
                {
                    completedSequencesFlags[i] = true;
                    results[i] = new Vector3[] { };
                    resultsMax[i] = Vector3.zero;
                }
            }
            // If every slot had been placed when saved, a fresh set is dealt without the game-over
            // check.
            if (resultsCount == 0)
            {
                GenerateNewSet(false, false);
            }

            for (var i = 0; i < NO_SQUARES; i++)
            {
                for (var j = 0; j < NO_SQUARES; j++)
                {
                    spawnedSquares[i, j].Completed = DataManager.Instance.PlayerBoard[i, j].Completed;
                    spawnedSquares[i, j].ShowCredit = false;
                    spawnedSquares[i, j].Credits = 0;
                    if (spawnedSquares[i, j].Completed)
                    {
                        spawnedSquares[i, j].Completed = true;
                        spawnedSquares[i, j].ColorIndex = DataManager.Instance.PlayerBoard[i, j].CurrentColorIndex;
                        if (DataManager.Instance.PlayerBoard[i, j].Credits > 0)
                        {
                            spawnedSquares[i, j].Credits = DataManager.Instance.PlayerBoard[i, j].Credits;
                            spawnedSquares[i, j].ShowCredit = true;
                        }
                        // A completed square saved without a valid color gets a random one so it
                        // can still be drawn.
                        if (spawnedSquares[i, j].ColorIndex < 0)
                        {
                            spawnedSquares[i, j].ColorIndex = UnityEngine.Random.Range(0, patternsColor.Length);
                        }
                        // ColorSquare animates the color in over squareAddTime instead of setting
                        // it at once.
                        ColorSquare(spawnedSquares[i, j], patternsColor[spawnedSquares[i, j].ColorIndex]);
                        spawnedSquares[i, j].SpriteIcon = ThemeManager.Instance.GetIconSprite(spawnedSquares[i, j].ColorIndex);
                    }
                    else
                    {
                        // Empty squares ignore any saved color, because SaveBoard writes colors
                        // only for completed squares.
                        spawnedSquares[i, j].Completed = false;
                        spawnedSquares[i, j].ColorIndex = -1;
                        spawnedSquares[i, j].Color = emptyColor;
                        spawnedSquares[i, j].SpriteIcon = null;

                    }
                }
            }
            uiController.UpdateScore();
        }
        else
        {
            DataManager.Instance.PlayLevel();
            // hasGameOver keeps touches off while the main menu is up.
            hasGameOver = true;
            uiController.ShowMainMenu();
            ToggleBoard(false);
        }
        uiController.UpdateTopScore();
        uiController.UpdateCredits();
    }

    /// <summary>
    /// Pauses input, hides the board, pause UI, tutorial overlay and hints, and shows the animated
    /// menu.
    /// </summary>
    public void ShowMainMenu()
    {
        hasGamePaused = true;
        ToggleBoard(false);
        uiController.HidePause();
        isTutorial = false;
        CancelTutorial();
        uiController.ShowMainMenuAnimated();
        HideSpinners();
    }

    /// <summary>
    /// With showTimer the game-over menu offers a continue, and when its timer runs out the
    /// callback calls ShowGameOver(false). Only the false path clears the saved game and refreshes
    /// the top score.
    /// </summary>
    public void ShowGameOver(bool showTimer)
    {

        isTutorial = false;
        HideSpinners();
        CancelTutorial();
        DataManager.Instance.SubmitTopScore();
        // hasPressedContinue is reset only when a video ad is available; ShowVideoAd sets it.
        if (showTimer && IABHandler.Instance.HasVideoAd())
        {
            hasPressedContinue = false;
        }
        uiController.HidePause();
        uiController.ShowGameOverMenu(showTimer, () =>
        {
            // show an interstitial if continue wasn't pressed

            if (!hasPressedContinue)
            {
                IABHandler.Instance.CheckShowInterstitial();
            }
            ShowGameOver(false);
        });
        hasGameOver = true;
        if (!showTimer)
        {
            DataManager.Instance.HasData = false;
            DataManager.Instance.InvalidateData();
            uiController.UpdateTopScore();
        }
    }

    /// <summary>
    /// Leaves the tutorial: restores the full board, marks the game over so touches stop, and shows
    /// the main menu.
    /// </summary>
    public void CancelTutorialRestartGame()
    {
        isTutorial = false;
        CancelTutorial();
        CheckTutorialBoard(true);
        hasGameOver = true;
        ShowMainMenu();

    }

    /// <summary>
    /// Clears tutorial overlays and spawned tutorial cells, and returns the spinner hints to
    /// sorting order 0 from the raised order the tutorial gives them.
    /// </summary>
    private void CancelTutorial()
    {
        tutorialHandler.CancelTutorial();
        uiController.IsTutorial = false;
        tutorialHandler.ResetLayerItems();
        ClearTutorialItems();

        foreach (var s in spinningHints)
        {
            s.sortingOrder = 0;
        }
    }

    public void HideGameOver()
    {
        uiController.HideGameOverMenu();
        uiController.UpdateTopScore();
    }
    #endregion

    #region "BOARD CREATION"

    /// <summary>
    /// Fills spawnedSquares with 64 pooled squares; called once from Start, after which the squares
    /// are only recolored, shown or hidden.
    /// </summary>
    private void GenerateBoard()
    {
        for (var i = 0; i < NO_SQUARES; i++)
        {
            for (var j = 0; j < NO_SQUARES; j++)
            {
                CreateBoardSquare(i, j, emptyColor);
            }
        }
    }

    /// <summary>
    /// Shows or hides the board together with every piece slot.
    /// </summary>
    private void ToggleBoard(bool show)
    {
        if (show)
        {
            boardContainer.SetActive(true);
            foreach (var o in patternsParrentContainers)
            {
                o.SetActive(true);
            }
        }
        else
        {
            boardContainer.SetActive(false);
            foreach (var o in patternsParrentContainers)
            {
                o.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Spawns the square for row i and column j; rows map to y and columns to x, so (2, 3) sits at
    /// boardStartPosition + (1.56, 1.04, 0).
    /// </summary>
    private SquareSymbol CreateBoardSquare(int i, int j, Color color)
    {
        var position = boardStartPosition + new Vector3(j * (squareWidth + squarePadding), i * (squareWidth + squarePadding), 0);
        var boardSymbol = squaresPool.FastSpawn(position, Quaternion.identity, boardContainer.transform);
        var symbol = boardSymbol.GetComponent<SquareSymbol>();
        symbol.IconObject.transform.rotation = Quaternion.identity;
        boardSymbol.transform.localScale = scaleBoardItems;
        symbol.Col = j;
        symbol.Row = i;
        symbol.Completed = false;
        symbol.SpriteIcon = null;
        symbol.ColorIndex = -1;
        symbol.SpriteIcon = ThemeManager.Instance.GetIconSprite(symbol.ColorIndex);
        symbol.Color = color;
        var collider = boardSymbol.GetComponent<Collider2D>();
        // Board squares and piece cells come from the same pool, and ShowResult turns piece-cell
        // colliders off, so the board collider is switched back on here.
        collider.enabled = true;
        spawnedSquares[i, j] = symbol;
        return symbol;
    }

    /// <summary>
    /// Called at start and after each placement. It deals new pieces only when every slot is done
    /// or isFirst is set, then checks that some unplaced piece still fits and ends the game
    /// otherwise. In normal play it may add a credit; in the tutorial it advances the step and
    /// highlights the open pieces.
    /// </summary>
    public void GenerateNewSet(bool animate, bool isFirst = false, bool hasRemoved = false)
    {
        var gamePatternsComprised = completedSequencesFlags[0];

        if (isFirst)
        {
            gamePatternsComprised = true;
        }
        else if (gamePatternsComprised)
        {
            // AND over the remaining flags, stopping at the first unplaced slot.
            for (var i = 1; i < GameLogic.patternsCount && gamePatternsComprised; i++)
            {
                gamePatternsComprised &= completedSequencesFlags[i];
            }
        }

        if (isTutorial)
        {
            var isFinishedTutorial = false;
            if (gamePatternsComprised && !isFirst)
            {
                // MoveToNext returning false means no steps remain, so the tutorial ends and the
                // whole board is restored.
                isFinishedTutorial = !tutorialHandler.MoveToNext();
            }
            CheckTutorialBoard(isFinishedTutorial);
            if (isFinishedTutorial)
            {
                isTutorial = false;
                CancelTutorial();
                ShowSpinners(true);

            }
            else
            {
                tutorialHandler.IncrementSetIndex();
            }
        }





        // ClearSequence reopens every slot before dealing, so each slot that gets a shape counts
        // as unplaced.
        if (gamePatternsComprised)
        {
            ClearSequence();
            currentPattern.Clear();
            // CUSTOM GENERATION

            if (isTutorial)
            {
                ClearTutorialItems();
                for (int i = 0; i < tutorialHandler.CurrentResultShape.Length; i++)
                {
                    var res = tutorialHandler.CurrentResultShape[i];
                    if (res != null)
                    {
                        ShowResult(i, res);
                    }
                    else
                    {
                        // A tutorial step without a shape for a slot marks that slot done so it
                        // does not hold up the next deal.
                        completedSequencesFlags[i] = true;
                    }
                }

            }
            else
            {
                // Normal play deals random patterns with weighted colors into slots 0, 1 and 2.
                ShowResult(0, null);
                ShowResult(1, null);
                ShowResult(2, null);
            }
        }
        if (!isFirst)
        {
            if (!CheckPatternOnBoard())
            {
                // noRetries++ < 1 holds only the first time: 0 gives a continue offer, 1 or more
                // ends the game.
                ShowGameOver((noRetries++ < 1));
            }
        }

        if (!isTutorial)
        {
            TryAddCreditPiece();
        }
        else
        {
            // minValueSet ends as the first unplaced slot, the one whose move hint is shown.
            var minValueSet = -1;
            for (int i = 0; i < completedSequencesFlags.Length; i++)
            {
                if (completedSequencesFlags[i] == false)
                {
                    if (minValueSet < 0)
                    {
                        minValueSet = i;
                    }
                    tutorialHandler.HighlightResult((ArrayList)resultsObjects[i]);
                }
            }

            // After a removal the hint waits 0.2 s; both arguments travel in one ArrayList because
            // a coroutine started by name takes a single argument.
            StartCoroutine("ShowNextTutorialCoroutine", new ArrayList() { minValueSet, hasRemoved ? 0.2f : 0f });

            // Spinner hints are raised to sorting order 2 so they show above the tutorial overlay,
            // and a tap hint appears at each unplaced slot's spinner.
            if (tutorialHandler.CanRotate)
            {
                foreach (var spinner in spinningHints)
                {
                    spinner.sortingOrder = 2;
                }
                ShowSpinners(false);

                if (tutorialHandler.CanRotate)
                {
                    for (int i = 0; i < spinningHints.Length; i++)
                    {
                        if (!completedSequencesFlags[i])
                        {
                            tutorialHandler.CheckShowTapText(spinningHints[i].transform.position);
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Shows the move hint for slot i after the given delay; the overlay callback marks a board
    /// square completed and colors it when it gets a colorIndex of 0 or more.
    /// </summary>
    private IEnumerator ShowNextTutorialCoroutine(ArrayList args)
    {
        int i = (int)args[0];

        float wait = (float)args[1];
        if (wait > 0f)
        {
            yield return new WaitForSeconds(wait);
        }
        tutorialHandler.CheckShowMoveAnimation(i, patternsContainers[i].transform);
        tutorialHandler.ShowOverlay(i, (ArrayList)resultsObjects[i], (symbol, colorIndex) =>
        {
            if (colorIndex >= 0)
            {
                symbol.ColorIndex = colorIndex;
                symbol.Completed = true;
                ColorSquare(symbol, patternsColor[colorIndex]);
            }
        });
    }

    /// <summary>
    /// Random.Range(1, 100) returns 1 to 99, so a credit is tried on 14 of 99 calls. It is then
    /// added only with more than four completed squares without a credit and fewer than eight
    /// credited squares on the board.
    /// </summary>
    private void TryAddCreditPiece()
    {
        var rnd = UnityEngine.Random.Range(1, 100);
        if (rnd < 15)
        {
            var creditCount = 0;
            var availableSymbols = new ArrayList();
            for (int i = 0; i < NO_SQUARES; i++)
            {
                for (int j = 0; j < NO_SQUARES; j++)
                {

                    if (spawnedSquares[i, j].completed && spawnedSquares[i, j].Credits <= 0)
                    {
                        availableSymbols.Add(spawnedSquares[i, j]);
                    }
                    else if (spawnedSquares[i, j].Credits > 0)
                    {
                        creditCount++;
                    }
                }
            }

            if (availableSymbols.Count > 4 && creditCount < 8)
            {
                AddCreditToItem((SquareSymbol)availableSymbols[UnityEngine.Random.Range(0, availableSymbols.Count)]);
            }
        }
    }

    /// <summary>
    /// Gives the square one credit and pops its coin sprite in from zero scale.
    /// </summary>
    private void AddCreditToItem(SquareSymbol squareSymbol)
    {
        squareSymbol.Credits = 1;
        squareSymbol.ShowCredit = true;
        squareSymbol.CreditSprite.color = Color.white;
        squareSymbol.CreditSprite.gameObject.transform.localScale = Vector3.forward;
        LeanTween.scale(squareSymbol.CreditSprite.gameObject, Vector3.one, 0.2f);
    }

    /// <summary>
    /// Pays out a removed square's credits and flies its coin sprite to the credits display; the
    /// sprite is reset and hidden when the flight ends.
    /// </summary>
    private void CheckRemoveCreditFromItem(SquareSymbol squareSymbol)
    {
        if (squareSymbol.Credits > 0)
        {
            // give credits

            DataManager.Instance.Credits += squareSymbol.Credits;
            squareSymbol.Credits = 0;
            uiController.UpdateCredits();
            // The UI target's position is treated as a screen point, converted to world space and
            // moved to the coin depth.
            var vec = Camera.main.ScreenToWorldPoint(targetCreditsAnim.transform.position);
            var targetPosition = new Vector3(vec.x, vec.y, floatingCoinZAxis);
            squareSymbol.CreditSprite.transform.position = new Vector3(squareSymbol.CreditSprite.transform.position.x,
                squareSymbol.CreditSprite.transform.position.y, floatingCoinZAxis);
            // Two stages: swell to 1.2x on coinRemoveCurve for 0.3 s, then shrink to 0.5 while
            // moving to the target over 0.5 s.
            LeanTween.scale(squareSymbol.CreditSprite.gameObject, new Vector3(1.2f, 1.2f, 1f), 0.3f).setEase(coinRemoveCurve).setOnComplete(() =>
            {
                LeanTween.scale(squareSymbol.CreditSprite.gameObject, new Vector3(0.5f, 0.5f, 0.5f), 0.5f).setOnComplete(() =>
                {
                });
                LeanTween.move(squareSymbol.CreditSprite.gameObject, targetPosition, 0.5f).setOnComplete(() =>
                {
                    squareSymbol.CreditSprite.transform.localPosition = Vector3.zero;
                    squareSymbol.ShowCredit = false;
                });
            });
        }
    }

    /// <summary>
    /// Reopens every slot; called just before a new set is dealt.
    /// </summary>
    private void ClearSequence()
    {
        for (var i = 0; i < GameLogic.patternsCount; i++)
        {
            completedSequencesFlags[i] = false;
        }
    }

    /// <summary>
    /// Fills slot i with a piece. A null resultShape draws a random pattern and weighted colors and
    /// records them in a new ResultShape; a saved or tutorial shape reuses its pattern index and
    /// colors. The shape is kept in resultsLogicShapes for SaveBoard.
    /// </summary>
    private void ShowResult(int i, ResultShape resultShape = null)
    {
        int patternIndex = 0;
        Vector3[] tPattern = null;
        ResultShape logicShape = null;
        if (resultShape != null)
        {
            tPattern = gameLogic.GetPattern(out patternIndex, resultShape.Index);
            logicShape = resultShape;
        }
        else
        {
            logicShape = new ResultShape();
            tPattern = gameLogic.GetPattern(out patternIndex);
            logicShape.Index = patternIndex;
            logicShape.Items = new ResultItem[tPattern.Length];
            for (var j = 0; j < tPattern.Length; j++)
            {
                logicShape.Items[j] = new ResultItem();
            }
        }

        results[i] = tPattern;
        patternsRotatingContainers[i].transform.rotation = Quaternion.identity;
        int minX = NO_SQUARES - 1;
        int minY = NO_SQUARES - 1;
        int maxX = 0;
        int maxY = 0;
        // get pattern max dimensions
        resultsObjects[i] = new ArrayList();
        for (var j = 0; j < tPattern.Length; j++)
        {
            // init max pattern
            var patternSqr = tPattern[j];
            if (patternSqr.x < minX)
            {
                minX = (int)patternSqr.x;
            }
            if (patternSqr.y < minY)
            {
                minY = (int)patternSqr.y;
            }
            if (patternSqr.x > maxX)
            {
                maxX = (int)patternSqr.x;
            }
            if (patternSqr.y > maxY)
            {
                maxY = (int)patternSqr.y;
            }
        }
        // Pattern cells are non-negative offsets from (0,0), so the largest x and y are enough to
        // centre the piece; CheckPatternOnBoard relies on the same offsets.
        resultsMax[i] = new Vector3(maxX, maxY);
        // Centres the piece on its container: with maxX = 2 the cells land at -0.364, 0 and +0.364
        // from the container's x.
        var patternOffsetPosition = new Vector3(patternsContainers[i].transform.position.x - (resultSquareWidth + resultSquarePadding) * maxX / 2,
            patternsContainers[i].transform.position.y - (resultSquareWidth + resultSquarePadding) * maxY / 2, 0);
        // instantiate squares
        for (var j = 0; j < tPattern.Length; j++)
        {
            var patternSqr = tPattern[j];
            // Piece cells have their colliders disabled so touch and drop hit tests see only slot
            // containers and board squares.
            var go = squaresPool.FastSpawn(Vector3.zero, Quaternion.identity);
            go.gameObject.SetActive(true);
            go.transform.localScale = Vector3.forward;
            var collider = go.GetComponent<Collider2D>();
            collider.enabled = false;

            // Cells are placed in world space at floatingResultZAxis and then kept under the
            // rotating container, so turning it turns the whole piece.
            var offsetPosition = patternOffsetPosition + new Vector3(patternSqr.x * (resultSquareWidth + resultSquarePadding), patternSqr.y * (resultSquareWidth + resultSquarePadding), floatingResultZAxis);
            go.transform.SetParent(patternsRotatingContainers[i].transform);
            go.transform.position = offsetPosition;
            var symbol = go.GetComponent<SquareSymbol>();

            // Weighted pick over 0..999: weights are added until the sum passes rnd. With weights
            // 250, 250, 250, 200, 50 the sums are 250, 500, 750, 950, 1000; rnd 960 passes only at
            // the fifth, giving index 4, and rnd 0 gives index 0.
            int rnd = UnityEngine.Random.Range(0, 1000);
            int sum = 0;
            int it = 0;
            int colorIndex = 0;
            if (resultShape != null)
            {
                colorIndex = resultShape.Items[j].CurrentColorIndex;
            }
            else
            {
                while (sum <= rnd)
                {
                    sum += colorChances[it++];
                }
                colorIndex = it - 1;
            }
            // Storing the color in the logic shape lets a saved game deal the same colors again.
            logicShape.Items[j].CurrentColorIndex = colorIndex;
            symbol.ColorIndex = colorIndex;
            symbol.IconObject.transform.rotation = Quaternion.identity;
            if (symbol.ColorIndex == CLEAR_ITEM_COLOR_INDEX)
            {
                symbol.Color = emptyColor;
                symbol.SpriteIcon = removeItemsIconSprite;
            }
            else
            {
                symbol.Color = patternsColor[symbol.ColorIndex];
                symbol.SpriteIcon = ThemeManager.Instance.GetIconSprite(symbol.ColorIndex);
            }
            LeanTween.scale(go.gameObject, scaleResultItems, squareAddTime);

            ((ArrayList)resultsObjects[i]).Add(go);

            // Each tutorial cell gets a second pooled square that TutorialHandler holds and
            // ClearTutorialItems returns to the pool.
            if (isTutorial)
            {
                var tutorialSquare = squaresPool.FastSpawn(Vector3.zero, Quaternion.identity);
                tutorialHandler.AddTutorialSquare(i, tutorialSquare, patternSqr, colorIndex, removeItemsIconSprite, patternsColor, scaleTouchedResultItems, maxX, maxY);
            }
        }

        resultsLogicShapes[i] = logicShape;
    }

    /// <summary>
    /// Shape of each dealt piece, saved by SaveBoard for unplaced slots.
    /// </summary>
    private ResultShape[] resultsLogicShapes = new ResultShape[GameLogic.patternsCount];
    /// <summary>
    /// Returns every tutorial cell to the pool and empties the handler's lists; null lists are
    /// skipped.
    /// </summary>
    public void ClearTutorialItems()
    {
        foreach (ArrayList items in tutorialHandler.SpawnedResultItems)
        {
            if (items == null)
            {
                continue;
            }
            foreach (GameObject itemGo in items)
            {
                squaresPool.FastDespawn(itemGo, 0);
            }

            items.Clear();
        }
    }

    #endregion

    #region "BOARD USER INTERACTION"

    /// <summary>
    /// Pulls the held piece's follow container toward targetFingerPos at 45 units per second each
    /// frame until the piece is released and currentMovingIndex drops below 0.
    /// </summary>
    private IEnumerator MoveResultsCoroutine()
    {
        isResultFingerAnimating = true;
        while (currentMovingIndex >= 0)
        {
            patternsParrentContainers[currentMovingIndex].transform.position = Vector3.MoveTowards(patternsParrentContainers[currentMovingIndex].transform.position, targetFingerPos, 45f * Time.deltaTime);
            yield return null;
        }
        isResultFingerAnimating = false;
    }

    /// <summary>
    /// Each new touch starts as neither tap nor drag, with no travel counted.
    /// </summary>
    private void OnFingerDown(LeanFinger finger)
    {
        isTap = false;
        isDragging = false;
        totalDragMagnitude = 0f;
    }

    /// <summary>
    /// Called every frame while the finger is down. Screen travel adds up until it passes
    /// dragThreshold; from then on it either updates the held piece's target or tries to pick up a
    /// piece under the finger.
    /// </summary>
    private void OnFingerDrag(LeanFinger finger)
    {
        if (isTap)
        {
            return;
        }
        totalDragMagnitude += LeanGesture.GetScreenDelta().magnitude;
        if (totalDragMagnitude > dragThreshold.magnitude)
        {
            isDragging = true;
        }
        if (isDragging)
        {
            if (currentMovingIndex >= 0)
            {
                // The finger point is converted at depth 0, and z is then forced to
                // floatingResultZAxis.
                var tempTarget = Camera.main.ScreenToWorldPoint(new Vector3(finger.ScreenPosition.x, finger.ScreenPosition.y, 0));
                targetFingerPos = new Vector3(tempTarget.x, tempTarget.y, floatingResultZAxis);
                if (!isResultFingerAnimating)
                {
                    StartCoroutine("MoveResultsCoroutine");
                }
            }
            else if (currentMovingIndex < 0)
            {
                CheckQubeTouch(finger);
            }
        }
    }

    /// <summary>
    /// A tap tries to rotate the piece under the finger.
    /// </summary>
    private void OnFingerTap(LeanFinger finger)
    {
        isTap = true;
        CheckQubeTouch(finger, true);
    }

    /// <summary>
    /// Every release brings the spinner hints back outside the tutorial and settles the held piece,
    /// if any.
    /// </summary>
    public void OnFingerUp(LeanFinger finger)
    {
        if (!isTutorial)
        {
            ShowSpinners(true);
        }
        CheckPatternRelease();

        if (finger == draggingFinger)
        {
            draggingFinger = null;
        }
    }



    /// <summary>
    /// Decides where a held piece lands. Each cell's position is tested for a board square, and the
    /// cell counts when that square is empty or the cell is a clear item. The piece is placed only
    /// if every cell counts and, in the tutorial, the handler agrees; otherwise it tweens back to
    /// its slot.
    /// </summary>
    private void CheckPatternRelease()
    {
        if (currentMovingIndex >= 0)
        {
            ArrayList correctItems = new ArrayList();
            var resultResult = (ArrayList)resultsObjects[currentMovingIndex];
            foreach (GameObject resItem in resultResult)
            {
                // A cell with no board square beneath it adds nothing, so the counts differ and
                // the drop is rejected.
                var colliders = Physics2D.OverlapPointAll(resItem.transform.position);
                var currentResItem = resItem;
                GameObject boardItem = null;
                foreach (var collider in colliders)
                {
                    if (collider.gameObject.layer == LAYER_BOARD_SQUARE)
                    {
                        boardItem = collider.gameObject;
                        var boardSymbol = boardItem.GetComponent<SquareSymbol>();
                        var resSymbol = currentResItem.GetComponent<SquareSymbol>();
                        if (boardSymbol.Completed == false || resSymbol.ColorIndex == CLEAR_ITEM_COLOR_INDEX)
                        {
                            correctItems.Add(boardSymbol);
                        }
                        // Only the first board-layer collider under a cell is used.
                        break;
                    }
                }
            }
            // FINISHED moving
            if (isTutorial && (correctItems.Count == resultResult.Count) && !tutorialHandler.CheckPatternRelease(correctItems, currentMovingIndex))
            {
                correctItems.Clear();
            }
            // correctItems[i] pairs with resultResult[i] because both lists were built in the same
            // cell order and every cell matched.
            if (correctItems.Count == resultResult.Count)
            {
                // Counts pending slide tweens; the last to finish runs the removal check and the
                // next deal, so both see every square colored.
                int noRemoveItems = 0;
                // move all items to the board and change their color after the move
                for (var i = 0; i < correctItems.Count; i++)
                {
                    noRemoveItems++;
                    // change color after movement 
                    var symbol = (SquareSymbol)correctItems[i];
                    var ressymbol = (resultResult[i] as GameObject).GetComponent<SquareSymbol>();
                    // Reparenting the cells to the board container keeps them in place when the
                    // slot container snaps home below.
                    ressymbol.transform.SetParent(symbol.transform.parent);
                    // A clear item does not fill its square, so Completed keeps its old value and
                    // CheckRemoveSquares empties the square later.
                    if (ressymbol.ColorIndex != CLEAR_ITEM_COLOR_INDEX)
                    {
                        symbol.Completed = true;
                    }
                    LeanTween.move(ressymbol.gameObject, new Vector3(symbol.transform.position.x, symbol.transform.position.y, symbol.transform.position.z - 1f), squareAddTime);
                    // Cells slide one unit in front of their square and match its scale; at the
                    // end the square takes the cell's color and icon and the cell returns to the
                    // pool.
                    LeanTween.scale(ressymbol.gameObject, symbol.transform.localScale, squareAddTime).setOnComplete(() =>
                    {
                        symbol.transform.position = new Vector3(symbol.transform.position.x, symbol.transform.position.y, boardContainer.transform.position.z);
                        symbol.ColorIndex = ressymbol.ColorIndex;
                        Color color;
                        if (symbol.ColorIndex == CLEAR_ITEM_COLOR_INDEX)
                        {
                            color = emptyColor;
                            symbol.SpriteIcon = ThemeManager.Instance.GetIconSprite(CLEAR_ITEM_COLOR_INDEX);
                        }
                        else
                        {
                            color = patternsColor[ressymbol.ColorIndex];
                            symbol.SpriteIcon = ThemeManager.Instance.GetIconSprite(ressymbol.ColorIndex);
                        }

                        symbol.Color = color;
                        if (ressymbol.DrawingLayer != TutorialHandler.LAYER_DEFAULT_PIECE)
                        {
                            ressymbol.DrawingLayer = TutorialHandler.LAYER_DEFAULT_PIECE;
                        }
                        ressymbol.transform.SetParent(null);
                        squaresPool.FastDespawn(ressymbol.gameObject, 0);

                        if (--noRemoveItems <= 0)
                        {
                            var hasToRemove = CheckRemoveSquares(correctItems);
                            GenerateNewSet(true, false, hasToRemove);
                        }
                    });
                }



                // The slot is reset at once and marked done, the score rises by the number of
                // cells outside the tutorial, and the piece is released.
                patternsParrentContainers[currentMovingIndex].transform.position = startPatternsParentContainersPositions[currentMovingIndex];
                patternsContainers[currentMovingIndex].transform.localPosition = Vector3.zero;
                MarkSequence(currentMovingIndex);
                if (!isTutorial)
                {
                    DataManager.Instance.CurrentScore += correctItems.Count;
                }
                uiController.UpdateScore();
                AudioManager.Instance.PlayPutDown();
                currentMovingIndex = -1;
            }
            else
            {
                // Pick-up tweens are cancelled so they do not fight the return tweens.
                LeanTween.cancel(pickUpAnimationIds[0]);
                foreach (var Id in pickUpObjsAnimationIds)
                {
                    LeanTween.cancel((int)Id);
                }

                float time = 0.2f;
                // isResultAnimating blocks a new pick-up until the 0.2 s return finishes.
                isResultAnimating = true;
                LeanTween.move(patternsParrentContainers[currentMovingIndex], startPatternsParentContainersPositions[currentMovingIndex], time).setOnComplete(() =>
                {
                    isResultAnimating = false;
                    if (isTutorial)
                    {
                        tutorialHandler.ShowMoveAnimation();
                    }
                });
                LeanTween.moveLocal(patternsContainers[currentMovingIndex], new Vector3(0, 0, 0), time);

                // Cells return to the resting spacing of 0.364, centred like ShowResult laid them
                // out, and to resting scale.
                var resMax = (Vector3)resultsMax[currentMovingIndex];
                var patternOffsetPosition = new Vector3(-(resultSquareWidth + resultSquarePadding) * resMax.x / 2, -(resultSquareWidth + resultSquarePadding) * resMax.y / 2, 0);
                var res = (Vector3[])results[currentMovingIndex];
                for (var i = 0; i < res.Length; i++)
                {
                    var pattern = res[i];
                    var resObj = (GameObject)resultResult[i];
                    var currResPosition = patternOffsetPosition + new Vector3(pattern.x * (resultSquareWidth + resultSquarePadding), pattern.y * (resultSquareWidth + resultSquarePadding), 0);
                    LeanTween.moveLocal(resObj, currResPosition, time);
                    LeanTween.scale(resObj, scaleResultItems, time);
                }

                currentMovingIndex = -1;
            }
        }
    }


    /// <summary>
    /// Runs after a piece lands. A clear-item cell empties its square and pays out any credit. For
    /// any other colored cell, its orthogonally connected same-color group is collected and reduced
    /// to the squares inside some same-color 2x2 block; four or more are removed. Returns true only
    /// when such a group was removed.
    /// </summary>
    private bool CheckRemoveSquares(ArrayList correctItems)
    {
        var hasRemoved = false;

        foreach (SquareSymbol symbol in correctItems)
        {
            int offsetI = 0;
            // Squares already emptied by an earlier cell in this loop are skipped.
            if (symbol.ColorIndex == -1)
                continue;

            if (symbol.ColorIndex == CLEAR_ITEM_COLOR_INDEX)
            {
                symbol.ColorIndex = -1;
                CheckRemoveCreditFromItem(symbol);
                CreateRemoveEffect(symbol, symbol.Row, symbol.Col, (offsetI++) * 0.1f, true);
                continue;
            }

            List<SquareSymbol> elementsToRemove = new List<SquareSymbol>();
            minItemsIndexes = new Vector2(symbol.Col, symbol.Row);
            maxItemsIndexes = new Vector2(symbol.Col, symbol.Row);
            CheckRemoveElementsRect(elementsToRemove, symbol);
            List<SquareSymbol> newElementsToRemove = new List<SquareSymbol>();
            // A 2x3 area of one color yields all six squares; an L of four same-colored squares
            // has no 2x2 block and yields none.
            GetMaxRectangle(elementsToRemove, NO_SQUARES, NO_SQUARES, newElementsToRemove);

            // Every square in the list loses its color, so later cells of the loop skip it; only
            // completed squares pay credits and get a falling copy.
            if (newElementsToRemove.Count >= MIN_REMOVE_CHAIN)
            {
                AudioManager.Instance.PlayLineRemove();
                // Remove squares
                foreach (var currentSymbol in newElementsToRemove)
                {
                    currentSymbol.ColorIndex = -1;
                    if (currentSymbol.Completed)
                    {
                        CheckRemoveCreditFromItem(currentSymbol);
                        CreateRemoveEffect(currentSymbol, currentSymbol.Row, currentSymbol.Col, (offsetI++) * 0.1f, false);
                    }
                }
                hasRemoved = true;
            }
        }

        return hasRemoved;
    }

    /// <summary>
    /// For each collected square, tests the four 2x2 blocks that have it as a corner, kept inside
    /// the board, and adds the other three squares of any block whose colors all match it. The
    /// square itself gets added when another member of the same block is processed.
    /// </summary>
    private void GetMaxRectangle(List<SquareSymbol> elementsToRemove, int rows, int cols, List<SquareSymbol> newElementsToRemove)
    {
        foreach (var element in elementsToRemove)
        {
            int tempColorIndex = element.ColorIndex;
            int startI = element.Row;
            int startJ = element.Col;

            if (startI - 1 >= 0)
            {
                if (startJ - 1 >= 0)
                {
                    if (spawnedSquares[startI - 1, startJ - 1].ColorIndex == tempColorIndex &&
                   spawnedSquares[startI - 1, startJ].ColorIndex == tempColorIndex &&
                   spawnedSquares[startI, startJ - 1].ColorIndex == tempColorIndex
                   )
                    {
                        CheckAddElement(startI - 1, startJ - 1, newElementsToRemove);
                        CheckAddElement(startI - 1, startJ, newElementsToRemove);
                        CheckAddElement(startI, startJ - 1, newElementsToRemove);
                    }
                }
            }
            if (startI + 1 < rows)
            {
                if (startJ - 1 >= 0)
                {
                    if (spawnedSquares[startI + 1, startJ - 1].ColorIndex == tempColorIndex &&
                  spawnedSquares[startI + 1, startJ].ColorIndex == tempColorIndex &&
                  spawnedSquares[startI, startJ - 1].ColorIndex == tempColorIndex
                  )
                    {
                        CheckAddElement(startI + 1, startJ - 1, newElementsToRemove);
                        CheckAddElement(startI + 1, startJ, newElementsToRemove);
                        CheckAddElement(startI, startJ - 1, newElementsToRemove);
                    }
                }
                if (startJ + 1 < cols)
                {
                    if (spawnedSquares[startI + 1, startJ + 1].ColorIndex == tempColorIndex &&
                 spawnedSquares[startI + 1, startJ].ColorIndex == tempColorIndex &&
                 spawnedSquares[startI, startJ + 1].ColorIndex == tempColorIndex
                 )
                    {
                        CheckAddElement(startI + 1, startJ + 1, newElementsToRemove);
                        CheckAddElement(startI + 1, startJ, newElementsToRemove);
                        CheckAddElement(startI, startJ + 1, newElementsToRemove);
                    }
                }
            }
            if (startI - 1 >= 0)
            {
                if (startJ + 1 < cols)
                {
                    if (spawnedSquares[startI - 1, startJ + 1].ColorIndex == tempColorIndex &&
                   spawnedSquares[startI - 1, startJ].ColorIndex == tempColorIndex &&
                   spawnedSquares[startI, startJ + 1].ColorIndex == tempColorIndex
                   )
                    {
                        CheckAddElement(startI - 1, startJ + 1, newElementsToRemove);
                        CheckAddElement(startI - 1, startJ, newElementsToRemove);
                        CheckAddElement(startI, startJ + 1, newElementsToRemove);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds the square at row, col only if it is not in the list yet, so no square appears twice.
    /// </summary>
    public void CheckAddElement(int row, int col, List<SquareSymbol> newElementsToRemove)
    {
        if (!newElementsToRemove.Contains(spawnedSquares[row, col]))
        {
            newElementsToRemove.Add(spawnedSquares[row, col]);
        }
    }

    /// <summary>
    /// Largest all-ones rectangle in a 0/1 grid: each row becomes histogram heights by adding the
    /// height above it, and MaxHist finds the best rectangle per row. A is changed in place.
    /// </summary>
    private int MaxRectangle(int[][] A, int rows, int cols, out int maxColIndex, out int maxColLength, out int maxRowIndex, out int maxRowLength)
    {
        maxColIndex = 0;
        maxColLength = 1;
        maxRowIndex = 0;
        maxRowLength = 1;
        Vector2 whRowLength;
        var maxRowCompute = 0;
        var maxArea = MaxHist(A[0], cols, out whRowLength, out maxRowCompute);

        // fill Histogram
        for (var i = 1; i < rows; i++)
        {
            for (var j = 0; j < cols; j++)
            {
                if (A[i][j] == 1)
                {
                    A[i][j] += A[i - 1][j];
                }
            }

            var current = MaxHist(A[i], cols, out whRowLength, out maxRowCompute);
            if (maxArea < current)
            {
                maxArea = current;
                // height (row index)
                maxRowIndex = i;
                // unitary width (column index) => height of hist
                maxColLength = (int)whRowLength.y;
                // width (row length) =>  index max / height (area/unitary width) 
                maxRowLength = maxArea / maxColLength;
                maxColIndex = maxRowCompute + maxRowLength - 1;
            }
        }

        return maxArea;
    }

    /// <summary>
    /// Largest rectangle under a histogram, using a stack of indexes with non-decreasing heights. A
    /// lower bar closes popped bars, with width i when the stack is empty and i - top - 1
    /// otherwise. Heights 2, 1, 2 give area 2 at the first pop, then 2 and 3 at the end, so 3.
    /// </summary>
    private int MaxHist(int[] row, int cols, out Vector2 maxLengths, out int startAreaCol)
    {
        maxLengths = Vector2.zero;
        startAreaCol = 0;
        Stack<int> result = new Stack<int>();

        int top_val; // Top of stack 
        int max_area = 0; // Initialize max area in current row (or histogram
        int area = 0;     // Initialize area with current top

        // Scan(Computing histogram width) all bars of this histogram  one
        //by one
        int i = 0;
        while (i < cols)
        {
            // If this bar is higher than  the bar on top stack, push  it to stack 
            if (result.Count == 0 || row[result.Peek()] <= row[i])
            {
                result.Push(i++);
            }
            else
            {
                int indexRow = result.Pop();
                // Pop top
                top_val = row[indexRow];

                // 'i' is the next higher value from the current top of the stack 
                area = top_val * i;
                int maxColLength = i;
                // if stack becomes empty, then width = i
                if (result.Count > 0)
                {
                    // width = i - stack.peek() - 1 - removed widths (all widths lower than top_val
                    area = top_val * (i - result.Peek() - 1);
                    maxColLength = i - result.Peek() - 1;
                    indexRow = result.Peek();
                }
                if (area > max_area)
                {
                    max_area = area;
                    maxLengths.y = top_val;
                    maxLengths.x = maxColLength;
                    startAreaCol = indexRow;
                }
            }
        }

        // Now pop the remaining bars  from stack and compute area
        while (result.Count > 0)
        {
            int indexRow = result.Pop();
            top_val = row[indexRow];
            area = top_val * i;
            int maxColLength = i;
            // area w*h --top for height (row count); area/h as minValue for width (column length)
            if (result.Count > 0)
            {
                // area top*(i-stack.top()-1) => we calculate height
                area = top_val * (i - result.Peek() - 1);
                indexRow = result.Peek();
                maxColLength = i - result.Peek() - 1;
            }
            if (area > max_area)
            {
                max_area = area;
                maxLengths.y = top_val;
                maxLengths.x = maxColLength;
                startAreaCol = indexRow;
            }
        }

        return max_area;
    }


    /// <summary>
    /// Smallest of three ints.
    /// </summary>
    private int Min(int a, int b, int c)
    {
        if (a < b)
        {
            return a < c ? a : c;
        }
        else
        {
            return b < c ? b : c;
        }
    }

    /// <summary>
    /// Depth-first fill collecting completed squares of currentSymbol's color through all eight
    /// neighbours, diagonals included.
    /// </summary>
    private void CheckRemoveElements(List<SquareSymbol> elementsToRemove, SquareSymbol currentSymbol)
    {

        elementsToRemove.Add(currentSymbol);

        for (var i = -1; i <= 1; i++)
        {
            if (currentSymbol.Row + i < 0 || currentSymbol.Row + i >= NO_SQUARES)
            {
                continue;
            }
            for (var j = -1; j <= 1; j++)
            {
                if ((i == 0 && j == 0) || currentSymbol.Col + j < 0 || currentSymbol.Col + j >= NO_SQUARES)
                {
                    continue;
                }
                var nextSymbol = spawnedSquares[currentSymbol.Row + i, currentSymbol.Col + j];
                // check next elements
                if (nextSymbol.Completed && nextSymbol.ColorIndex == currentSymbol.ColorIndex && !elementsToRemove.Contains(nextSymbol))
                {
                    CheckRemoveElements(elementsToRemove, nextSymbol);
                }
            }
        }
    }

    /// <summary>
    /// The same fill limited to orthogonal neighbours, while widening minItemsIndexes and
    /// maxItemsIndexes to the group's column and row bounds.
    /// </summary>
    private void CheckRemoveElementsRect(List<SquareSymbol> elementsToRemove, SquareSymbol currentSymbol)
    {
        elementsToRemove.Add(currentSymbol);
        if (currentSymbol.Col < minItemsIndexes.x)
        {
            minItemsIndexes.x = currentSymbol.Col;
        }
        else if (currentSymbol.Col > maxItemsIndexes.x)
        {
            maxItemsIndexes.x = currentSymbol.Col;
        }
        if (currentSymbol.Row < minItemsIndexes.y)
        {
            minItemsIndexes.y = currentSymbol.Row;
        }
        else if (currentSymbol.Row > maxItemsIndexes.y)
        {
            maxItemsIndexes.y = currentSymbol.Row;
        }

        for (var i = -1; i <= 1; i++)
        {
            if (currentSymbol.Row + i < 0 || currentSymbol.Row + i >= NO_SQUARES)
            {
                continue;
            }
            for (var j = -1; j <= 1; j++)
            {

                // i == j drops (-1,-1) and (1,1) along with the centre, and the next two tests
                // drop the other diagonals, leaving up, down, left and right.
                if ((i == 0 && j == 0) || currentSymbol.Col + j < 0 || currentSymbol.Col + j >= NO_SQUARES ||
                     i == j || (i == -1 && j == 1) || (i == 1 && j == -1))
                {
                    continue;
                }
                var nextSymbol = spawnedSquares[currentSymbol.Row + i, currentSymbol.Col + j];
                // check next elements
                if (nextSymbol.Completed && nextSymbol.ColorIndex == currentSymbol.ColorIndex && !elementsToRemove.Contains(nextSymbol))
                {
                    CheckRemoveElementsRect(elementsToRemove, nextSymbol);
                }
            }
        }
    }

    /// <summary>
    /// Clears a full row and/or column through (row, col), sweeping outward from the crossing so
    /// fall delays grow with distance; each line adds NO_SQUARES to the score.
    /// </summary>
    private void removeRowCol(int row, int col, bool removeRow, bool removeCol)
    {
        var removePadding = 0.03f;
        var offsetI = 0;
        int oldScore = 0;
        if (removeRow)
        {
            oldScore += NO_SQUARES;
            for (var i = col; i >= 0; i--)
            {
                var boardSymbol = spawnedSquares[row, i];
                if (boardSymbol.Completed)
                {
                    CreateRemoveEffect(boardSymbol, row, i, (offsetI++) * removePadding, false);
                }
            }
            offsetI = 0;
            for (var i = col + 1; i < NO_SQUARES; i++)
            {
                var boardSymbol = spawnedSquares[row, i];
                if (boardSymbol.Completed)
                {
                    CreateRemoveEffect(boardSymbol, row, i, (offsetI++) * removePadding, false);
                }
            }
        }
        if (removeCol)
        {
            oldScore += NO_SQUARES;
            for (var i = row; i >= 0; i--)
            {
                var boardSymbol = spawnedSquares[i, col];
                if (boardSymbol.Completed)
                {
                    CreateRemoveEffect(boardSymbol, i, col, (offsetI++) * removePadding, false);
                }
            }
            offsetI = 0;
            for (var i = row + 1; i < NO_SQUARES; i++)
            {
                var boardSymbol = spawnedSquares[i, col];
                if (boardSymbol.Completed)
                {
                    CreateRemoveEffect(boardSymbol, i, col, (offsetI++) * removePadding, false);
                }
            }
        }
        if (removeRow || removeCol)
        {
            DataManager.Instance.CurrentScore += oldScore;
            uiController.UpdateScore();
            AudioManager.Instance.PlayLineRemove();
        }
    }

    /// <summary>
    /// Empties a board square and animates a pooled copy of its look. The copy takes the next
    /// queued ripple color if any, otherwise the current color. A clear item on an empty square
    /// just shrinks away; otherwise the copy swells to 1.1x, waits delayOffsetCall, then falls 9
    /// units while turning 30 degrees over 1.2 s before returning to the pool.
    /// </summary>
    private void CreateRemoveEffect(SquareSymbol boardSymbol, int row, int col, float delayOffsetCall, bool removeSquare)
    {
        boardSymbol.ColorIndex = -1;
        Color color;
        if (boardSymbol.AnimColorsQueue.Count > 0)
        {
            color = (Color)boardSymbol.AnimColorsQueue.Peek();
        }
        else
        {
            color = boardSymbol.Color;
        }
        var position = boardStartPosition + new Vector3(col * (squareWidth + squarePadding),
        row * (squareWidth + squarePadding), 0);
        var go = squaresPool.FastSpawn(position, Quaternion.identity, boardContainer.transform);
        var newSymbol = go.GetComponent<SquareSymbol>();
        if (newSymbol.DrawingLayer != boardSymbol.DrawingLayer)
        {
            newSymbol.DrawingLayer = boardSymbol.DrawingLayer;
        }
        go.transform.localScale = scaleBoardItems;
        newSymbol.Col = col;
        newSymbol.IconObject.transform.rotation = Quaternion.identity;
        newSymbol.Row = row;
        newSymbol.Color = color;
        newSymbol.transform.position = new Vector3(newSymbol.transform.position.x, newSymbol.transform.position.y, droppingResultZAxis);
        // Layer 0 takes the copy off the board-square layer, so drop tests never take it for a
        // board square.
        newSymbol.gameObject.layer = 0;
        if (removeSquare)
        {
            newSymbol.SpriteIcon = removeItemsIconSprite;
        }
        else
        {
            newSymbol.SpriteIcon = boardSymbol.SpriteIcon;
        }
        // The real square is emptied at once, so placements and fit checks treat it as free while
        // the copy is still falling.
        boardSymbol.Color = emptyColor;
        var completedFlag = boardSymbol.Completed;
        boardSymbol.Completed = false;
        boardSymbol.SpriteIcon = null;
        newSymbol.Color = color;
        var targetRot = newSymbol.transform.rotation.eulerAngles;
        targetRot.z += 30;
        var targetPos = newSymbol.transform.position;
        targetPos.y -= 9;
        // In the tutorial the copy is drawn on the moving piece's layer so it stays visible above
        // the tutorial overlay. The layer goes back to the default before the copy returns to the pool.
        if (isTutorial && newSymbol.DrawingLayer != TutorialHandler.LAYER_MOVING_PIECE)
        {
            newSymbol.DrawingLayer = TutorialHandler.LAYER_MOVING_PIECE;
        }
        Vector3 targetScale = new Vector3(scaleBoardItems.x * 1.1f, scaleBoardItems.y * 1.1f, scaleBoardItems.z);

        var targetIconRot = newSymbol.transform.rotation.eulerAngles;
        targetIconRot.z += 20;

        // completedFlag was read before Completed was cleared; a clear item on an empty square has
        // nothing to drop.
        if (removeSquare && !completedFlag)
        {
            LeanTween.scale(newSymbol.gameObject, Vector3.forward, 0.3f).setOnComplete(() =>
            {
                squaresPool.FastDespawn(newSymbol.gameObject, 0);
                if (newSymbol.DrawingLayer != TutorialHandler.LAYER_DEFAULT_PIECE)
                {
                    newSymbol.DrawingLayer = TutorialHandler.LAYER_DEFAULT_PIECE;
                }
            });
        }
        else
        {
            LeanTween.scale(newSymbol.gameObject, targetScale, 0.3f).setEase(squareRemoveCurve).setOnComplete(() =>
            {
                LeanTween.delayedCall(delayOffsetCall, () =>
                {
                    LeanTween.move(newSymbol.gameObject, targetPos, 1.2f).setOnComplete(() =>
                    {
                        if (newSymbol.DrawingLayer != TutorialHandler.LAYER_DEFAULT_PIECE)
                        {
                            newSymbol.DrawingLayer = TutorialHandler.LAYER_DEFAULT_PIECE;
                        }
                        squaresPool.FastDespawn(newSymbol.gameObject, 0);
                    });
                    LeanTween.rotate(newSymbol.gameObject, targetRot, 1.2f).setOnComplete(() =>
                    {
                    });
                });


            });
        }
    }
    #endregion


    #region "BOARD INTERRACTION"
    /// <summary>
    /// Handles a touch on a piece slot: a tap (rotate true) turns the piece by -90 degrees about z,
    /// and a drag picks it up. Nothing happens while paused, after game over, while a piece is held
    /// or returning, or when the slot is done or turning.
    /// </summary>
    private void CheckQubeTouch(LeanFinger finger, bool rotate=false)
    {
        // In the tutorial, taps count only on steps that allow rotation, and while a step allows
        // rotation, drags are ignored.
        if (isTutorial)
        {
            if (rotate)
            {
                if (!tutorialHandler.CanRotate)
                {
                    rotate = false;
                    return;
                }
                else
                {
                    tutorialHandler.HasRotate = true;
                }
            }
            else if (tutorialHandler.CanRotate)
            {
                return;
            }
        } 
        var tempTarget = Camera.main.ScreenToWorldPoint(new Vector3(finger.ScreenPosition.x, finger.ScreenPosition.y, 0));
        var touchPoint = new Vector2(tempTarget.x, tempTarget.y);
        // Piece cells have their colliders off, so this hit is a slot container or a board square.
        var touchedCollider = Physics2D.OverlapPoint(touchPoint);

        if (touchedCollider != null && !hasGamePaused && !hasGameOver && touchedCollider.gameObject.layer == LAYER_RESULT_CONTAINER 
            && currentMovingIndex == -1 
            && !isResultAnimating && draggingFinger == null)
        {
            var res = touchedCollider.gameObject.GetComponent<ResultContainer>();

            if (isTutorial && !tutorialHandler.CheckCurrentSetIndex(res.index)) 
            {
                return;
            }
            // the touched series is not completed yet
            if (!completedSequencesFlags[res.index])
            {
                if (rotate && !rotatingSequencesFlags[res.index])
                {
                    // ROTATE ITEM 
                    AudioManager.Instance.PlayRotate();
                    var pArrayObj = patternsRotatingContainers[res.index].gameObject;
                    var startRot = pArrayObj.transform.rotation.eulerAngles;
                    // The tween's end angle is reapplied exactly in its callback, and the flag is
                    // cleared there so the slot can be used again.
                    startRot.z -= 90;
                    rotatingSequencesFlags[res.index] = true;
                    LeanTween.rotate(pArrayObj, startRot, symbolRotationTime).setOnComplete(() =>
                    {
                        rotatingSequencesFlags[res.index] = false;
                        var quat = pArrayObj.transform.rotation;
                        quat.eulerAngles = startRot;
                        pArrayObj.transform.rotation = quat;
                        if (isTutorial)
                        {
                            tutorialHandler.ShowMoveAnimation();

                            tutorialHandler.CheckShowTapText(Vector3.zero);
                            foreach (GameObject go in tutorialHandler.SpawnedResultItems[res.index])
                            {
                                if (!go.activeInHierarchy)
                                {
                                    go.SetActive(true);
                                }
                            }
                            HideSpinners();
                        }
                    });
                    // Icons turn the other way in local space so they stay upright on screen after
                    // the container turns.
                    var invRot = -startRot.z;
                    foreach (GameObject go in (ArrayList)resultsObjects[res.index])
                    {

                        var symbolItem = go.GetComponent<SquareSymbol>();
                        var startIconRot = symbolItem.IconObject.transform.rotation.eulerAngles;
                        startIconRot.z = invRot;
                        LeanTween.rotateLocal(symbolItem.IconObject, startIconRot, symbolRotationTime).setOnComplete(() =>
                        {
                            var quat = symbolItem.IconObject.transform.rotation;
                            quat.eulerAngles = startIconRot;
                            symbolItem.IconObject.transform.localRotation = quat;
                        });
                    }

                }
                else if (!rotatingSequencesFlags[res.index])
                {
                    // Pick-up: hints hide, the slot becomes currentMovingIndex, earlier pick-up
                    // tweens are cancelled, cells spread to board spacing, and the follow
                    // container jumps under the finger before MoveResultsCoroutine takes over.
                    HideSpinners();

                    AudioManager.Instance.PlayNewItems();
                    currentMovingIndex = res.index;
                    // Local lift of 1.2 units for the slot container, so the piece shows above the
                    // finger.
                    var targetPosition = new Vector3(0f, 1.2f, 0f);

                    // MOVE OBJECTS TO PICK UP

                    LeanTween.cancel(pickUpAnimationIds[0]);
                    foreach (int id in pickUpObjsAnimationIds)
                    {
                        LeanTween.cancel(id);
                    }
                    PickUpObjectAnimation(res.index, targetPosition);

                    targetFingerPos = new Vector3(tempTarget.x, tempTarget.y, floatingResultZAxis);

                    patternsParrentContainers[currentMovingIndex].transform.position = targetFingerPos;
                    if (!isResultFingerAnimating)
                    {
                        StartCoroutine("MoveResultsCoroutine");
                    }

                    ClearCurrentPattern();
                }
            }

        }
    }

    /// <summary>
    /// Empties every board cell listed in currentPattern, reading each entry as x = column and y =
    /// row, then clears the list.
    /// </summary>
    private void ClearCurrentPattern()
    {
        for (var i = 0; i < currentPattern.Count; i++)
        {
            var item = (Vector3)currentPattern[i];
            var boardSymbol = spawnedSquares[(int)item.y, (int)item.x];
            boardSymbol.Completed = false;
            boardSymbol.SpriteIcon = null;
            boardSymbol.ColorIndex = -1;
            ClearSquareColor(boardSymbol);
        }
        currentPattern.Clear();
    }

    /// <summary>
    /// Colors every cell of currentPattern except the last with colorIndex, using the empty color
    /// for the clear item.
    /// </summary>
    private void RedrawCurrentPatter(Vector3[] currentResPattern, int colorIndex)
    {
        for (var i = 0; i < currentPattern.Count - 1; i++)
        {
            var item = (Vector3)currentPattern[i];
            var boardSymbol = spawnedSquares[(int)item.y, (int)item.x];
            boardSymbol.ColorIndex = colorIndex;
            Color color;
            if (boardSymbol.ColorIndex == CLEAR_ITEM_COLOR_INDEX)
            {
                color = emptyColor;
            }
            else
            {
                color = patternsColor[colorIndex];
            }
            ColorSquare(boardSymbol, color);
        }
    }

    /// <summary>
    /// Grows a pooled overlay square from zero to the board square's scale one unit in front of it,
    /// then returns the overlay to the pool and gives the board square the color and, if completed,
    /// its icon. Setting StopAnimation asks any running ColorChangeCoroutine for this square to
    /// stop.
    /// </summary>
    private void ColorSquare(SquareSymbol squareSymbol, Color color)
    {
        var offsetPosition = new Vector3(squareSymbol.transform.position.x, squareSymbol.transform.position.y,
            squareSymbol.transform.position.z - 1f);
        var spawnedSquare = squaresPool.FastSpawn(Vector3.zero, Quaternion.identity);
        var symbolSimple = spawnedSquare.GetComponent<SquareSymbol>();
        symbolSimple.IconObject.transform.rotation = Quaternion.identity;
        spawnedSquare.gameObject.SetActive(true);
        spawnedSquare.transform.position = offsetPosition;
        spawnedSquare.transform.localScale = Vector3.forward;
        symbolSimple.Color = color;
        if (squareSymbol.Completed)
        {
            symbolSimple.SpriteIcon = ThemeManager.Instance.GetIconSprite(squareSymbol.ColorIndex);
        }
        else
        {
            symbolSimple.SpriteIcon = null;
        }

        LeanTween.scale(spawnedSquare.gameObject, squareSymbol.transform.localScale, squareAddTime).setOnComplete(() =>
        {
            spawnedSquare.transform.SetParent(null);
            squaresPool.FastDespawn(spawnedSquare, 0);
            squareSymbol.StopAnimation = true;
            squareSymbol.Color = color;
            if (squareSymbol.Completed)
            {
                squareSymbol.SpriteIcon = ThemeManager.Instance.GetIconSprite(squareSymbol.ColorIndex);
            }
            squareSymbol.Color = color;
        });
    }

    /// <summary>
    /// Queues a ripple to color; only the first queued color starts ColorChangeCoroutine, and later
    /// colors wait in the queue it drains.
    /// </summary>
    private void ColorSquare(SquareSymbol squareSymbol, Color color, Vector4 touchPos)
    {
        squareSymbol.StopAnimation = false;
        if (squareSymbol.AnimColorsQueue.Count == 0)
        {
            squareSymbol.AnimColorsQueue.Enqueue(color);
            StartCoroutine("ColorChangeCoroutine", new ArrayList() { squareSymbol, touchPos });
        }
        else
        {
            squareSymbol.AnimColorsQueue.Enqueue(color);
        }
    }

    /// <summary>
    /// Stops any ripple, drops queued colors and paints the square empty.
    /// </summary>
    private void ClearSquareColor(SquareSymbol boardSymbol)
    {
        boardSymbol.StopAnimation = true;
        boardSymbol.AnimColorsQueue.Clear();
        boardSymbol.Color = emptyColor;
    }

    /// <summary>
    /// Plays queued colors as a ripple from touchPos through the shader properties _NColor, _Center
    /// and _Radius. Each radius grows as Lerp(0, 1.7, 1.2 * elapsed) and ends past 1.65, about 0.81
    /// s, then the color is applied and dequeued. renderer.material gives this renderer its own
    /// material copy, so other squares are unaffected.
    /// </summary>
    private IEnumerator ColorChangeCoroutine(ArrayList args)
    {
        var squareSymbol = (SquareSymbol)args[0];
        var touchPos = (Vector4)args[1];
        var renderer = squareSymbol.gameObject.GetComponent<Renderer>();
        while (squareSymbol.AnimColorsQueue.Count > 0 && !squareSymbol.StopAnimation)
        {
            var ncolor = (Color)squareSymbol.AnimColorsQueue.Peek();
            renderer.material.SetColor("_NColor", ncolor);
            renderer.material.SetFloat("_Animate", 1f);
            renderer.material.SetVector("_Center", touchPos);
            var radius = 0f;
            float startTime = Time.time;
            while (radius < 1.65f && !squareSymbol.StopAnimation)
            {
                radius = Mathf.Lerp(0, 1.7f, (Time.time - startTime) * 1.2f);
                renderer.material.SetFloat("_Radius", radius);

                yield return null;
            }
            if (!squareSymbol.StopAnimation)
            {
                squareSymbol.Color = ncolor;
                if (squareSymbol.AnimColorsQueue.Count > 0)
                {
                    squareSymbol.AnimColorsQueue.Dequeue();
                }
            }
        }
        // A stop leaves the square empty and discards the rest of the queue.
        if (squareSymbol.StopAnimation)
        {
            squareSymbol.Color = emptyColor;
            if (squareSymbol.AnimColorsQueue.Count > 0)
            {
                squareSymbol.AnimColorsQueue.Clear();
            }
        }
    }

    /// <summary>
    /// Lifts the slot container and spreads the cells to board spacing (0.52) at held scale,
    /// centred like ShowResult, so a held piece lines up with board cells. Expects
    /// currentMovingIndex to equal index, as CheckQubeTouch sets it first; tween ids are kept for
    /// cancelling.
    /// </summary>
    private void PickUpObjectAnimation(int index, Vector3 targetPosition)
    {

        var currentPatternContainer = patternsContainers[index];
        var currentPatternContainerScale = currentPatternContainer.transform.localScale;
        var currentPatternContainerPos = currentPatternContainer.transform.position;
        pickUpAnimationIds[0] = LeanTween.moveLocal(currentPatternContainer, targetPosition, 0.11f).setOnComplete(() =>
        {
        }).uniqueId;

        var resMax = (Vector3)resultsMax[index];
        var resultResult = (ArrayList)resultsObjects[currentMovingIndex];
        var patternOffsetPosition = new Vector3(-(squareWidth + squarePadding) * resMax.x / 2,
            -(squareWidth + squarePadding) * resMax.y / 2, 0);
        var results = (Vector3[])this.results[currentMovingIndex];
        pickUpObjsAnimationIds.Clear();
        for (var i = 0; i < results.Length; i++)
        {
            var pattern = results[i];
            var resObj = (GameObject)resultResult[i];
            var currResPosition = patternOffsetPosition + new Vector3(pattern.x * (squareWidth + squarePadding), pattern.y * (squareWidth + squarePadding), 0);

            // move relative to parent position
            pickUpObjsAnimationIds.Add(LeanTween.moveLocal(resObj, currResPosition, 0.11f).uniqueId);
            pickUpObjsAnimationIds.Add(LeanTween.scale(resObj, new Vector3(touchedResultSquareWidth, touchedResultSquareWidth, 1f), 0.25f).setEase(LeanTweenType.easeOutBack).uniqueId);
        }


    }


    /// <summary>
    /// Tests whether the cells of currentPattern, shifted so their smallest x and y sit at (0,0)
    /// and then moved by each offset up to resMax, all land on cells of piece index. pieceResIndex
    /// is the last cell matched; a pattern of one cell or none always matches.
    /// </summary>
    private bool CheckPattern(int index, out int pieceResIndex)
    {
        pieceResIndex = 0;
        if (currentPattern.Count > 1)
        {
            int minX = NO_SQUARES - 1, minY = NO_SQUARES - 1;
            var res = (Vector3[])results[index];
            var resMax = (Vector3)resultsMax[index];

            for (var i = 0; i < currentPattern.Count; i++)
            {
                var currPatternItem = (Vector3)currentPattern[i];
                if (currPatternItem.x < minX)
                {
                    minX = (int)currPatternItem.x;
                }
                if (currPatternItem.y < minY)
                {
                    minY = (int)currPatternItem.y;
                }
            }

            for (var i = 0; i < resMax.x + 1; i++)
            {
                for (var j = 0; j < resMax.y + 1; j++)
                {
                    bool isCovered = true;
                    for (var m = 0; m < currentPattern.Count; m++)
                    {
                        var currPatternItem = (Vector3)currentPattern[m];
                        var tempCovered = false;
                        for (var resIndex = 0; resIndex < res.Length; resIndex++)
                        {
                            if (currPatternItem.x + i - minX == res[resIndex].x && currPatternItem.y + j - minY == res[resIndex].y)
                            {
                                pieceResIndex = resIndex;
                                tempCovered = true;
                                break;
                            }
                        }
                        if (!tempCovered)
                        {
                            isCovered = false;
                        }
                    }
                    if (isCovered)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        else
        {
            pieceResIndex = 0;
            return true;
        }
    }

    private void MarkSequence(int index)
    {
        completedSequencesFlags[index] = true;
    }

    /// <summary>
    /// Marks slot index done, pulses each board cell of currentPattern to 1.05x and shrinks the
    /// matching piece cells back into the pool. It then clears any full row or column through those
    /// cells and deals the next set.
    /// </summary>
    private void CompleteSequence(int index)
    {
        MarkSequence(index);
        var resIndexObjects = (ArrayList)resultsObjects[index];
        for (var i = 0; i < currentPattern.Count; i++)
        {
            var item = (Vector3)currentPattern[i];
            var boardSymbol = spawnedSquares[(int)item.y, (int)item.x];
            var startMainObjectScale = boardSymbol.gameObject.transform.localScale;
            float stepMoveTime = symbolRotationTime;
            LeanTween.scaleY(boardSymbol.gameObject, startMainObjectScale.y * 1.05f, stepMoveTime).setOnComplete(() =>
            {
                LeanTween.scaleY(boardSymbol.gameObject, startMainObjectScale.y, stepMoveTime).setEase(LeanTweenType.easeInCubic);
            }).setEase(LeanTweenType.easeOutCubic);
            LeanTween.scaleX(boardSymbol.gameObject, startMainObjectScale.x * 1.05f, stepMoveTime).setOnComplete(() =>
            {
                LeanTween.scaleX(boardSymbol.gameObject, startMainObjectScale.x, stepMoveTime);
            });
            var resultObj = (GameObject)resIndexObjects[i];

            LeanTween.scale(resultObj, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack).setOnComplete(
                () =>
                {

                    resultObj.transform.SetParent(null);
                    squaresPool.FastDespawn(resultObj, 0);
                });

        }

        var checkSum = new List<Vector4>();

        for (var i = 0; i < currentPattern.Count; i++)
        {
            var item = (Vector3)currentPattern[i];
            var boardSymbol = spawnedSquares[(int)item.y, (int)item.x];
            int lineSum = 0;
            int rowSum = 0;
            for (var m = 0; m < NO_SQUARES; m++)
            {
                if (spawnedSquares[boardSymbol.Row, m].Completed)
                {
                    rowSum++;
                }
                if (spawnedSquares[m, boardSymbol.Col].Completed)
                {
                    lineSum++;
                }
            }
            // Stores (column, row, row full, column full) for each cell, read by the loop below.
            checkSum.Add(new Vector4(boardSymbol.Col, boardSymbol.Row, rowSum == NO_SQUARES ? 1 : 0,
                lineSum == NO_SQUARES ? 1 : 0));
        }
        // remove square/squares
        foreach (var v in checkSum)
        {
            removeRowCol((int)v.y, (int)v.x, v.z == 1, v.w == 1);
        }
        GenerateNewSet(true);
        lastResIndex = -1;
        currentPattern.Clear();

    }

    /// <summary>
    /// Returns true when some unplaced piece fits: each board cell is tried as the anchor for each
    /// unplaced slot, and every pattern cell offset from it must be on the board and empty. A
    /// three-cell bar with x = 0, 1, 2 anchored at column 6 fails, since 6 + 2 = 8 is off the
    /// board.
    /// </summary>
    private bool CheckPatternOnBoard()
    {
        for (var i = 0; i < NO_SQUARES; i++)
        {
            for (var j = 0; j < NO_SQUARES; j++)
            {
                var x = j;
                var y = i;
                for (var k = 0; k < completedSequencesFlags.Length; k++)
                {
                    if (!completedSequencesFlags[k])
                    {
                        var isCurrentCovered = true;
                        var currResMax = (Vector3)resultsMax[k];
                        var currRes = (Vector3[])results[k];
                        for (var m = 0; m < currRes.Length; m++)
                        {
                            var currResItem = currRes[m];
                            var isIterationCovered = false;
                            // relative pattern start value 0
                            var resX = (int)currResItem.x;
                            var resY = (int)currResItem.y;
                            if (y + resY >= NO_SQUARES || x + resX >= NO_SQUARES)
                            {
                                isIterationCovered = false;
                            }
                            else if (!spawnedSquares[y + resY, x + resX].Completed)
                            {
                                isIterationCovered = true;
                            }

                            if (!isIterationCovered)
                            {
                                // check next iteration
                                isCurrentCovered = false;
                                break;
                            }
                        }
                        if (isCurrentCovered)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }
    #endregion

    #region "Save game and Themes and Ad reward"

    /// <summary>
    /// The game is saved whenever the app is paused, except during the tutorial.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        bool hasApplicationPaused = pauseStatus;
        if (hasApplicationPaused)
        {
            if (!isTutorial)
            {
                SaveBoard();
            }
        }
    }

    /// <summary>
    /// Always writes the retry count; writes board and pieces only while a game is running and the
    /// board exists. Empty squares save only Completed = false, and unplaced slots save their
    /// ResultShape while placed ones save null, which Setup reads back.
    /// </summary>
    public void SaveBoard()
    {
        DataManager.ContinuedIndex = noRetries;
        if (!hasGameOver && spawnedSquares != null && spawnedSquares[0, 0] != null)
        {
            for (var i = 0; i < spawnedSquares.GetLength(0); i++)
            {
                for (var j = 0; j < spawnedSquares.GetLength(1); j++)
                {
                    DataManager.Instance.PlayerBoard[i, j].Completed = spawnedSquares[i, j].Completed;
                    if (spawnedSquares[i, j].Completed)
                    {
                        DataManager.Instance.PlayerBoard[i, j].CurrentColorIndex = spawnedSquares[i, j].ColorIndex;
                        DataManager.Instance.PlayerBoard[i, j].Credits = spawnedSquares[i, j].Credits;
                    }
                }
            }
            for (var i = 0; i < completedSequencesFlags.Length; i++)
            {
                if (completedSequencesFlags[i])
                {
                    DataManager.Instance.CurrentResultsIndexes[i] = null;
                }
                else
                {
                    DataManager.Instance.CurrentResultsIndexes[i] = resultsLogicShapes[i];
                }
            }
            DataManager.Instance.HasData = true;

            DataManager.Instance.InvalidateData();
        }
    }

    /// <summary>
    /// Reloads theme icons, repaints empty squares with the new empty color, and refreshes icons on
    /// board squares and dealt cells from their color indexes.
    /// </summary>
    public void UpdateTheme()
    {
        ThemeManager.Instance.LoadThemeIcons();
        emptyColor = ThemeManager.Instance.BoardSquareColor;
        for (var i = 0; i < NO_SQUARES; i++)
        {
            for (var j = 0; j < NO_SQUARES; j++)
            {
                var boardSymbol = spawnedSquares[i, j];
                if (!boardSymbol.Completed)
                {
                    boardSymbol.Color = emptyColor;
                }
                boardSymbol.SpriteIcon = ThemeManager.Instance.GetIconSprite(boardSymbol.ColorIndex);
            }
        }

        for (var i = 0; i < resultsObjects.Count; i++)
        {
            var resultCollection = (ArrayList)resultsObjects[i];
            var updateList = new ArrayList();
            foreach (GameObject obj in resultCollection)
            {
                var symbol = obj.GetComponent<SquareSymbol>();
                symbol.SpriteIcon = ThemeManager.Instance.GetIconSprite(symbol.ColorIndex);
            }
        }
    }

    /// <summary>
    /// Starts a rewarded video for a continue; if no video can be shown, the game continues at
    /// once.
    /// </summary>
    public void ShowVideoAd()
    {
        hasReward = false;
        hasPressedContinue = true;
        if (!IABHandler.Instance.ShowVideo(false))
        {
            uiController.StopContinueTimer();
            ContinueGame();
        }
    }

    public void ContinueGame()
    {
        StartCoroutine("ContinueClearBoardCoroutine");
    }

    /// <summary>
    /// Closes the game-over menu, waits 0.5 s, re-enables input and empties two adjacent lines with
    /// falling copies. randomStartIndex is 0 to 6, so start + 1 is at most 7 and stays on the
    /// board.
    /// </summary>
    private IEnumerator ContinueClearBoardCoroutine()
    {
        yield return null;
        uiController.StopContinueTimer();
        HideGameOver();

        yield return new WaitForSeconds(0.5f);
        hasGameOver = false;
        hasGamePaused = false;
        // clear random two sides
        int hasRow = UnityEngine.Random.Range(0, 2);
        int randomStartIndex = UnityEngine.Random.Range(0, 7);
        int delayI = 0;
        // hasRow 1 clears columns start and start + 1 in every row; hasRow 0 clears rows start and
        // start + 1 across every column.
        if (hasRow > 0)
        {
            for (var i = 0; i < NO_SQUARES; i++)
            {
                for (var j = randomStartIndex; j < randomStartIndex + 2; j++)
                {
                    var sqr = spawnedSquares[i, j];
                    sqr.Completed = false;
                    sqr.SpriteIcon = null;
                    sqr.ColorIndex = -1;
                    // Each square starts falling 0.03 s after the previous one, so the 16 squares
                    // spread over 0.45 s.
                    CreateRemoveEffect(sqr, i, j, 0.03f * delayI++, false);
                }
            }
        }
        else
        {
            for (var i = randomStartIndex; i < randomStartIndex + 2; i++)
            {
                for (var j = 0; j < NO_SQUARES; j++)
                {
                    var sqr = spawnedSquares[i, j];
                    sqr.Completed = false;
                    sqr.SpriteIcon = null;
                    sqr.ColorIndex = -1;
                    CreateRemoveEffect(sqr, i, j, 0.03f * delayI++, false);
                }
            }
        }
    }
    #endregion

    #region "Spinners"
    /// <summary>
    /// Runs until HideSpinners stops it. Each frame it turns every hint, shows it only while its
    /// slot is unplaced, and raises alpha by 0.3 per second up to 1, about 3.3 s. With hasDelay it
    /// starts after 3 s and then fades down to 0 and back up; without it the hints stay at full
    /// alpha.
    /// </summary>
    private IEnumerator SpinningHintCoroutine(bool hasDelay)
    {
        // initial wait
        var isAlphaRising = true;
        if (hasDelay)
        {
            yield return new WaitForSeconds(3f);
        }
        while (true)
        {
            for (var i = 0; i < spinningHints.Length; i++)
            {
                var spinningHint = spinningHints[i];
                // rotate
                spinningHint.transform.RotateAround(Vector3.back, Time.deltaTime * 0.3f);
                // alpha
                if (completedSequencesFlags[i] && spinningHint.gameObject.activeInHierarchy)
                {
                    spinningHint.gameObject.SetActive(false);
                }
                else if (!completedSequencesFlags[i] && !spinningHint.gameObject.activeInHierarchy)
                {
                    spinningHint.gameObject.SetActive(true);
                }

                var hintColor = spinningHint.color;
                // isAlphaRising is shared by all hints and flips when the first hint reaches its
                // limit.
                if (isAlphaRising)
                {
                    if (spinningHint.color.a < 1f)
                    {
                        hintColor.a += Time.deltaTime * 0.3f;
                        if (hintColor.a >= 1f)
                        {
                            hintColor.a = 1f;
                            isAlphaRising = false;
                        }
                        spinningHint.color = hintColor;
                    }
                }
                else
                {
                    if (hasDelay)
                    {
                        if (spinningHint.color.a > 0f)
                        {
                            hintColor.a -= Time.deltaTime * 0.3f;
                            if (hintColor.a < 0f)
                            {
                                hintColor.a = 0f;
                                isAlphaRising = true;
                            }
                            spinningHint.color = hintColor;
                        }
                    }
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Makes the hints invisible and starts the coroutine only when it is not already running.
    /// </summary>
    public void ShowSpinners(bool hasDelay = true)
    {
        if (!spinnerStartedFlag)
        {
            foreach (var spinningHint in spinningHints)
            {
                spinningHint.gameObject.SetActive(true);
                var hintColor = spinningHint.color;
                hintColor.a = 0f;
                spinningHint.color = hintColor;
            }
            StartCoroutine("SpinningHintCoroutine", hasDelay);
            spinnerStartedFlag = true;
        }

    }

    /// <summary>
    /// Stops the coroutine by the name it was started with and hides all hints.
    /// </summary>
    public void HideSpinners()
    {
        if (spinnerStartedFlag)
        {
            spinnerStartedFlag = false;
            StopCoroutine("SpinningHintCoroutine");
            foreach (var spinningHint in spinningHints)
            {
                spinningHint.gameObject.SetActive(false);
            }
        }
    }
    #endregion
}
