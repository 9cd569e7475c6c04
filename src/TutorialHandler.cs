/*
 * Runs a three-lesson guided tutorial over the game board: Awake builds fixed per-lesson data, and
 * callers step through it with index (lesson) and setIndex (set within the lesson). For each set,
 * ShowOverlay moves the lesson's highlight squares onto the board-piece layer and shows localized
 * help text. AddTutorialSquare attaches faded preview copies of a piece to the hand object.
 * CheckShowMoveAnimation then loops the hand from the piece toward the mean position of its target
 * squares, or pulses it in place when CanRotate is true. CheckPatternRelease judges a drop against
 * the same target coordinates, and Setup must run first because the board calls read the table it
 * stores.
 */
using System.Collections;
using UnityEngine;

public class TutorialHandler : MonoBehaviour
{
	/// <summary>
	/// Drawing-layer values assigned to SquareSymbol.DrawingLayer; ResetLayerItems and
	/// CancelTutorial return lifted squares to LAYER_DEFAULT_PIECE.
	/// </summary>
	public const int LAYER_DEFAULT_PIECE = 0;
	public const int LAYER_OVERLAY = 1;
	public const int LAYER_BOARD_PIECE = 2;
	public const int LAYER_MOVING_PIECE_SAMPLE = 3;
	public const int LAYER_MOVING_PIECE = 4;
	public const int LAYER_MOVING_HAND = 5;

	[SerializeField] Sprite[] helpSprites;

	[SerializeField] GameObject tutorialTextPanel = null;
	[SerializeField] GameObject tutorialHand = null;
	[SerializeField] GameObject tutorialSpriteHand = null;

	[SerializeField] GameObject tutorialOverlay = null;
	[SerializeField] GameObject closeTutButton = null;

	[SerializeField] UnityEngine.UI.Text helpText = null;
	[SerializeField] UnityEngine.UI.Image iconRemove = null;
	[SerializeField] UnityEngine.UI.Text tapText = null;

	/// <summary>
	/// Number of lessons; Awake sizes tutorialItems with it, and MoveToNext stops after lesson
	/// noSteps - 1.
	/// </summary>
	int noSteps = 3;
	/// <summary>
	/// LeanTween ids of the looping move and scale tweens; -1 means none, and only positive ids are
	/// cancelled.
	/// </summary>
	int handAnimId = -1;
	int handScaleAnimId = -1;

	TutorialItem[] tutorialItems;

	/// <summary>
	/// Current lesson, 0 to noSteps - 1; MoveToNext advances it and CancelTutorial returns it to 0.
	/// </summary>
	int index = 0;

	/// <summary>
	/// Preview squares per set index, filled by AddTutorialSquare; there are three slots, so set
	/// indexes passed there must be 0 to 2.
	/// </summary>
	ArrayList[] spawnedResultItems = new ArrayList[3];
	Vector2 goldSquarePosition;
	Vector4 maxTutorialCoords = new Vector4(3, 2, 6, 6);

	/// <summary>
	/// setIndex is the lesson's progress counter, raised by IncrementSetIndex and reset by
	/// MoveToNext; currentSetIndex is the set the hand is demonstrating.
	/// </summary>
	int setIndex = 0;
	int currentSetIndex = 0;

	/// <summary>
	/// Board squares whose layer ShowOverlay changed, created on first use and appended to on each
	/// call.
	/// </summary>
	ArrayList resetLayerItems = null;

	/// <summary>
	/// Last hand path, stored so the parameterless ShowMoveAnimation can replay it.
	/// </summary>
	Vector3 handMoveStartPos;
	Vector3 handMoveEndPos;

	SquareSymbol[,] table;

	Color emptyColor;

	/// <summary>
	/// Set through HasRotate; while it is true CanRotate is false. IncrementSetIndex, Setup and
	/// CancelTutorial clear it.
	/// </summary>
	bool hasRotated = false;

	/// <summary>
	/// Hand scale captured in Awake, used as the resting size and as one end of the pulse.
	/// </summary>
	Vector3 startHandScale;

	public System.Collections.ArrayList[] SpawnedResultItems {
		get { return spawnedResultItems; }
	}

	public bool HasRotate {
		get { return hasRotated;}
		set {hasRotated = value;}
	}

	/// <summary>
	/// True only for lesson 1 at setIndex 3 or lesson 2 at setIndex 2, and only while HasRotate is
	/// false. CanRotateSet checks one set lower for the same lessons.
	/// </summary>
	public bool CanRotate {
		get {
			return !hasRotated && (index == 1 && setIndex == 3 || (index == 2 && setIndex == 2)) ;
		}
	}

	public Vector4 CurrentBoardCoords {
		get { return tutorialItems[index].boardCoords; }
	}

	public Vector4 CurrentBoardMaxCoords {
		get { return maxTutorialCoords; }
	}

	public ResultShape[] CurrentResultShape {
		get { return tutorialItems[index].shapes; }
	}

	public string[] CurrentDescText {
		get {return tutorialItems[index].descText;}
	}

	public Vector2 GoldSquarePosition {
		get {return goldSquarePosition;}
	}


	public void Awake() {
		// Each lesson's arrays are indexed by set: targetCoords holds (row, col) cells,
		// highlightCoords holds (row, col, z) cells whose z goes to ShowOverlay's callback, and
		// descText holds localization keys. A null entry gives no data for that set.
		tutorialItems = new TutorialItem[noSteps];
		goldSquarePosition = new Vector2(3, 2);

		startHandScale = tutorialHand.transform.localScale;

		int itemIndex = 0;
		TutorialItem item = new TutorialItem();

		item.boardCoords = new Vector4(3,3,5,5);
		// shapes is indexed by pattern; slots not assigned stay null.
		item.shapes = new ResultShape[GameLogic.patternsCount];
		item.shapes[1] = new ResultShape(new ResultItem[]{new ResultItem(0), new ResultItem(0)}, 1);
		item.shapes[2] = new ResultShape(new ResultItem[]{new ResultItem(0), new ResultItem(0)}, 1);
		item.targetCoords = new Vector2[][]{null, new Vector2[]{new Vector2(3, 3), new Vector2(3, 4)}, new Vector2[]{new Vector2(4, 3), new Vector2(4, 4)}};
		item.highlightCoords = new Vector3[][]{ null, new Vector3[]{ new Vector3(4, 3, -1), new Vector3(4, 4, -1), new Vector3(3, 3, -1), new Vector3(3, 4, -1)},  new Vector3[]{ new Vector3(4, 3, -1), new Vector3(4, 4, -1), new Vector3(3, 3, -1), new Vector3(3, 4, -1)}};
		item.spriteIndex = new int[]{-1, -1, -1};
		item.descText = new string[]{null, "tutorial2", "tutorial3"};
		tutorialItems[itemIndex++] = item;

		item = new TutorialItem();

		item.boardCoords = new Vector4(3,3,6,5);
		item.shapes = new ResultShape[GameLogic.patternsCount];
		item.shapes[0] = new ResultShape(new ResultItem[]{new ResultItem(1), new ResultItem(1)}, 1);
		item.shapes[1] = new ResultShape(new ResultItem[]{new ResultItem(0), new ResultItem(1)}, 0);
		item.shapes[2] = new ResultShape(new ResultItem[]{new ResultItem(2), new ResultItem(1)}, 1);
		item.targetCoords = new Vector2[][]{new Vector2[]{new Vector2(3, 3), new Vector2(3, 4)}, new Vector2[]{new Vector2(4, 3), new Vector2(5, 3)},  new Vector2[]{new Vector2(4, 4), new Vector2(5, 4)}};
		item.highlightCoords = new Vector3[][]{ new Vector3[]{new Vector3(5, 3, -1), new Vector3(4, 3, -1), new Vector3(3, 3, -1), new Vector3(3, 4, -1), new Vector3(4, 4, -1), new Vector3(5, 4, -1)}, new Vector3[]{  new Vector3(5, 3, -1), new Vector3(4, 3, -1), new Vector3(3, 3, -1), new Vector3(3, 4, -1), new Vector3(4, 4, -1), new Vector3(5, 4, -1)}, new Vector3[]{  new Vector3(5, 3, -1), new Vector3(4, 3, -1), new Vector3(3, 3, -1), new Vector3(3, 4, -1), new Vector3(4, 4, -1), new Vector3(5, 4, -1)}};
		// Lesson 1 carries a fourth key because CheckShowTapText reads descText[3] for this
		// lesson.
		item.descText = new string[]{"tutorial2", "tutorial2", "tutorial4", "tutorial3"};
		item.spriteIndex = new int[]{-1, -1, -1};
		tutorialItems[itemIndex++] = item;

		item = new TutorialItem();

		item.boardCoords = new Vector4(3,2,5,5);
		item.shapes = new ResultShape[GameLogic.patternsCount];
		item.shapes[0] = new ResultShape(new ResultItem[]{new ResultItem(4)}, 2);
		item.shapes[1] = new ResultShape(new ResultItem[]{new ResultItem(0), new ResultItem(1)}, 0);
		item.targetCoords = new Vector2[][]{new Vector2[]{new Vector2(4, 3)}, new Vector2[] {new Vector2(4, 3), new Vector2(4, 4)}, null};
		item.highlightCoords = new Vector3[][]{ new Vector3[]{ new Vector3(3, 2, 1), new Vector3(3, 3, 1), new Vector3(3, 4, 2), new Vector3(4, 2, 1), new Vector3(4, 3, 0), new Vector3(4, 4, -1)}, new Vector3[]{  new Vector3(3, 2, -1), new Vector3(3, 3, -1), new Vector3(3, 4, -1), new Vector3(4, 2, -1), new Vector3(4, 3, -1), new Vector3(4, 4, -1)}, null};
		item.descText = new string[]{"tutorial5", "tutorial4", "tutorial3"};
		item.spriteIndex = new int[]{-1, -1, -1};
		tutorialItems[itemIndex++] = item;
	}

	/// <summary>
	/// Picks the sets whose previews AddTutorialSquare reorients and CheckShowMoveAnimation keeps
	/// hidden: lesson 1 set 2 and lesson 2 set 1.
	/// </summary>
	public bool CanRotateSet(int index, int setIndex) {
		return ((index == 1 && setIndex == 2) || (index == 2 && setIndex == 1));
	}

	public void Setup(SquareSymbol[,] table, Color emptyColor) {
		hasRotated = false;
		this.table = table;
		this.emptyColor = emptyColor;
	}

	/// <summary>
	/// Counts each board item whose Row and Col match any target cell, breaking on the first match
	/// so an item counts once. It passes only when every item matched, even if some targets stay
	/// uncovered, and an empty list passes because 0 equals 0. Targets (3,3),(3,4) with items at
	/// (3,3) and (5,5) give 1 of 2, so false.
	/// </summary>
	public bool CheckPatternRelease(ArrayList boardCorrectItems, int setIndex) {
		Vector2[] targetCoords = GetCurrentResultShapeTarget(setIndex);

		int correctItemCount = 0;
		foreach(SquareSymbol symbol in boardCorrectItems) {
			foreach(Vector2 pos in targetCoords) {
				if((int)pos.x == symbol.Row && (int)pos.y == symbol.Col) {
					correctItemCount++;
					break;
				}
			}
		}

		if(correctItemCount == boardCorrectItems.Count) {
			return true;
		}

		return false;
	}

	Vector2[] GetCurrentResultShapeTarget(int setIndex) {
		return tutorialItems[index].targetCoords[setIndex];
	}

	Vector3[] GetCurrentResultShapeHighlight(int setIndex) {
		return tutorialItems[index].highlightCoords[setIndex];
	}

	/// <summary>
	/// The key is also passed as GetLocalizedValue's fallback value.
	/// </summary>
	string GetCurrentResultDesc(int setIndex) {
		return Singleton<LocalizationManager>.Instance.GetLocalizedValue(tutorialItems[index].descText[setIndex], tutorialItems[index].descText[setIndex]);
	}

	/// <summary>
	/// True when the set being handled is the one the hand demonstrates; the hand is hidden in that
	/// case.
	/// </summary>
	public bool CheckCurrentSetIndex(int setIndex) {
		if(setIndex == currentSetIndex) {

			StopMoveAnimation();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Averages the world x and y of the set's target squares to get the hand's end point, e.g.
	/// squares at x 1.0 and 2.0 give 1.5. z stays the hand's own, so its depth does not change.
	/// </summary>
	public void CheckShowMoveAnimation(int setIndex, Transform setTransform) {
		tutorialHand.SetActive(true);
		currentSetIndex = setIndex;

		Vector2[] targetPos = GetCurrentResultShapeTarget(setIndex);

		Vector3 center = Vector3.zero;
		foreach(Vector2 pos in targetPos) {
			SquareSymbol symbol = table[(int)pos.x, (int)pos.y];
			center.x += symbol.transform.position.x;
			center.y += symbol.transform.position.y;
		}

		center.x /= targetPos.Length;
		center.y /= targetPos.Length;
		center.z = tutorialHand.transform.position.z;

		Vector3 startPos = Vector3.zero;
		startPos.x = setTransform.position.x;
		startPos.y = setTransform.position.y;
		startPos.z = tutorialHand.transform.position.z;

		handMoveStartPos = startPos;
		handMoveEndPos = center;

		// When CanRotate is true, the hand sits on the piece and pulses between its start scale
		// and 0.8 instead of moving.
		if(CanRotate) {
			tutorialHand.transform.localScale = startHandScale;
			tutorialHand.transform.position = startPos;
			ShowScaleAnimation(startPos, new Vector3(0.8f, 0.8f, 0.8f));
		} else {
			ShowMoveAnimation(startPos, center);
		}

		// Only slots 0 to setIndex are touched. For a CanRotateSet set all those previews are
		// hidden; otherwise only the current set's previews show, so earlier sets' copies
		// disappear.
		for(int i=0; i < spawnedResultItems.Length && i <= setIndex; i++) {
			if(spawnedResultItems[i] != null) {
				foreach(GameObject symbol in spawnedResultItems[i]) {
					if(CanRotateSet(index, setIndex)) {
						symbol.SetActive(false);
					} else {
						symbol.SetActive(i == setIndex);
					}
				}
			}
		}
	}

	public void ResetLayerItems() {
		if(resetLayerItems != null) {
			foreach(SquareSymbol symbol in resetLayerItems) {
				symbol.DrawingLayer = LAYER_DEFAULT_PIECE;
			}
		}
	}

	/// <summary>
	/// Resets the layers of squares from earlier calls first, so only this set's highlight cells
	/// stay lifted.
	/// </summary>
	public void ShowOverlay(int setIndex, ArrayList resultObjects, System.Action<SquareSymbol, int> addNewSquareAction) {
		Vector3[] highlightPos = GetCurrentResultShapeHighlight(setIndex);
		ResetLayerItems();

		string text = GetCurrentResultDesc(setIndex);

		if(!tutorialTextPanel.gameObject.activeInHierarchy) {
			tutorialTextPanel.gameObject.SetActive(true);
		}

		// The help text hides when localization returns null.
		if(text != null) {
			helpText.gameObject.SetActive(true);
			helpText.text = text;
		} else {
			helpText.gameObject.SetActive(false);
		}

		closeTutButton.gameObject.SetActive(true);

		tutorialOverlay.gameObject.SetActive(true);

		Vector2[] targetPos = GetCurrentResultShapeTarget(setIndex);

		if(resetLayerItems == null) {
			// Capacity only; the list is allocated once and reused by later calls.
			resetLayerItems = new ArrayList(targetPos.Length + resultObjects.Count);
		} 

		foreach(Vector3 pos in highlightPos) {
			SquareSymbol symbol = table[(int)pos.x, (int)pos.y];
			resetLayerItems.Add(symbol);

			symbol.DrawingLayer = LAYER_BOARD_PIECE;		
			// Each highlight cell's z goes to the caller's callback as an int, e.g. (4, 3, 0)
			// passes 0.
			addNewSquareAction.Invoke(symbol, (int)pos.z);
		}
	}

	/// <summary>
	/// Puts each result object on the moving-piece layer; each must carry a SquareSymbol.
	/// </summary>
	public void HighlightResult(ArrayList resultObjects) {
		foreach(GameObject result in resultObjects) {
			SquareSymbol newSymbol = result.GetComponent<SquareSymbol>();
			newSymbol.DrawingLayer = LAYER_MOVING_PIECE;
   		}
	}

	public void IncrementSetIndex() {
		// Clearing HasRotate lets CanRotate become true again for the next set.
		HasRotate = false;
		setIndex++;
	}

	public void FinishTutorial() {
		// Pushing setIndex past every set keeps CanRotate and ShowGoldSquare false afterwards. The
		// second lesson counts sets up to 3, so noSteps alone would still be its turning step.
		setIndex = noSteps + 1;
	}

	/// <summary>
	/// True only for lesson 2, set 1.
	/// </summary>
	public bool ShowGoldSquare()
	{
		return (index == 2  && setIndex == 1);
	}

	/// <summary>
	/// Advances to the next lesson and restarts its set count. After the last lesson it cancels the
	/// tutorial, which resets index to 0, and returns false.
	/// </summary>
	public bool MoveToNext() {
		if(index < noSteps - 1) {
			index++;
			setIndex = 0;
			return true;
		} 
		
		CancelTutorial();
		return false;
	}

	public void CancelTutorial() {
		hasRotated = false;

		// Ids start at -1, so a tween that never started is not cancelled.
		if(handAnimId > 0) {
			LeanTween.cancel(handAnimId);
		}	

		if(handScaleAnimId > 0) {
			LeanTween.cancel(handScaleAnimId);
		}	

		tutorialHand.gameObject.SetActive(false);

		if(resetLayerItems != null) {
			foreach(SquareSymbol symbol in resetLayerItems) {
				symbol.DrawingLayer = LAYER_DEFAULT_PIECE;
			}	
		}

		if(tutorialTextPanel.gameObject.activeInHierarchy) {
			tutorialTextPanel.gameObject.SetActive(false);
		}

		index = 0;

		tutorialOverlay.gameObject.SetActive(false);

		closeTutButton.gameObject.SetActive(false);

		tapText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Replays the path stored by CheckShowMoveAnimation, reactivating the hand if
	/// StopMoveAnimation hid it.
	/// </summary>
	public void ShowMoveAnimation() {
		if(!tutorialHand.gameObject.activeInHierarchy) {
			tutorialHand.gameObject.SetActive(true);
		}
		ShowMoveAnimation(handMoveStartPos, handMoveEndPos);
	}

	public void ShowMoveAnimation(Vector3 startPosition, Vector3 endPosition) {
		// The scale is reset because ShowScaleAnimation may have left the hand at 0.8.
		tutorialHand.transform.localScale = startHandScale;
		tutorialHand.transform.position = startPosition;

		if(handAnimId > 0) {
			LeanTween.cancel(handAnimId);
		}
		// Each completed 2-second move restarts from startPosition, so the hand loops until its id
		// is cancelled.
		handAnimId = LeanTween.move(tutorialHand, endPosition, 2.0f).setOnComplete(()=> {
			ShowMoveAnimation(startPosition, endPosition);
		}).uniqueId;
	}

	/// <summary>
	/// Each 0.5-second tween, on completion, compares the exact scale to startHandScale and heads
	/// for the other end, so the pulse loops until handScaleAnimId is cancelled.
	/// </summary>
	public void ShowScaleAnimation(Vector3 startPosition, Vector3 targetScale) {
		if(handScaleAnimId > 0) {
			LeanTween.cancel(handScaleAnimId);
		}
		handScaleAnimId = LeanTween.scale(tutorialHand, targetScale, 0.5f).setOnComplete(()=> {
			if(tutorialHand.transform.localScale == startHandScale) {
				ShowScaleAnimation(startPosition, new Vector3(0.8f, 0.8f, 0.8f));
			} else {
				ShowScaleAnimation(startPosition, startHandScale);
			}
		}).uniqueId;
	}

	public void StopMoveAnimation() {
		if(handAnimId > 0) {
			LeanTween.cancel(handAnimId);
		}	

		if(handScaleAnimId > 0) {
			LeanTween.cancel(handScaleAnimId);
		}	
		
		tutorialHand.gameObject.SetActive(false);
	}

	/// <summary>
	/// Parents the copy to the hand so it follows the hand's moves, and disables its collider so it
	/// takes no Collider2D hits.
	/// </summary>
	public void AddTutorialSquare(int setIndex, GameObject spawnedSquare, Vector3 relativePosition, int colorIndex, Sprite removeItemsIconSprite, Color[] patternsColor, Vector3 scaleResultItems, int maxX, int maxY) {
		if(spawnedResultItems[setIndex] == null) {
			spawnedResultItems[setIndex] = new ArrayList();
		}
		spawnedResultItems[setIndex].Add(spawnedSquare);

		spawnedSquare.transform.localScale = scaleResultItems;
		spawnedSquare.transform.SetParent(tutorialHand.transform);
		spawnedSquare.gameObject.SetActive(true);

		Collider2D collider = spawnedSquare.GetComponent<Collider2D>();
		collider.enabled = false;

		// The three subtractions map (x, y) to (-y, -x): with x 1 and y 2 they give x 1, then y
		// -1, then x -2. maxX and maxY change the same way.
		if(CanRotateSet(index, setIndex)) {
			relativePosition.x = relativePosition.y - relativePosition.x;
			relativePosition.y = relativePosition.x - relativePosition.y;
			relativePosition.x = relativePosition.y - relativePosition.x;

			maxX = maxY - maxX;
			maxY = maxX - maxY;
			maxX = maxY - maxX;

			// In lesson 2 both signs flip back, so the net result there is a plain swap of x and
			// y.
			if(index > 1) {

				relativePosition.y *= -1;
				relativePosition.x *= -1;

				maxX *= -1;
				maxY *= -1;
			}
		}
		
		// Cells sit 0.52 units apart, shifted by half of 0.52 times max to center them on the
		// hand; relative x 1 with maxX 2 lands on the hand's x.
		Vector3 newPosition = new Vector3(
			tutorialHand.transform.position.x + relativePosition.x * 0.52f - 0.52f * maxX / 2.0f,
			tutorialHand.transform.position.y + relativePosition.y * 0.52f - 0.52f * maxY / 2.0f,
			-3.0f);

		spawnedSquare.transform.position = newPosition;

		SquareSymbol symbol = spawnedSquare.GetComponent<SquareSymbol>();
		symbol.ColorIndex = colorIndex;

		symbol.IconObject.transform.rotation = Quaternion.identity;

		// Previews use the sample layer and 0.4 alpha in both branches.
		symbol.DrawingLayer = LAYER_MOVING_PIECE_SAMPLE;
		// The clear item's colour index marks a removal piece. It is drawn in the empty colour with
		// the remove icon instead of a pattern colour.
		if(symbol.ColorIndex == GameController.CLEAR_ITEM_COLOR_INDEX) {

			Color symbolColor = emptyColor;
			symbolColor.a = 0.4f;
			symbol.Color = symbolColor;
			symbol.SpriteIcon = removeItemsIconSprite;
		} else {
			Color symbolColor = patternsColor[symbol.ColorIndex];
			symbolColor.a = 0.4f;
			symbol.Color = symbolColor;
			symbol.SpriteIcon = null;
		}

		// Left inactive; CheckShowMoveAnimation activates the current set's previews.
		spawnedSquare.SetActive(false);
	}

	/// <summary>
	/// When CanRotate is true, shows the tap text once at the given x, keeping its y and z.
	/// Otherwise the help text switches to descText[3] in lesson 1 and descText[2] in the others,
	/// which is the key tutorial3 in every lesson.
	/// </summary>
	public void CheckShowTapText(Vector3 position) {
		if(CanRotate) {
			if(!tapText.gameObject.activeInHierarchy) {
				Vector3 pos = tapText.transform.position;
				pos.x = position.x;
				tapText.transform.position = pos;
				tapText.gameObject.SetActive(true);
			}
		} else {
			helpText.text = GetCurrentResultDesc(index == 1 ? 3 : 2);
			if(tapText.gameObject.activeInHierarchy) {
				tapText.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Data for one lesson, filled in Awake.
	/// </summary>
	class TutorialItem {
		public string[] descText;
		public Vector2[][] targetCoords;
		public Vector3[][] highlightCoords;
		public ResultShape[] shapes;
		public Vector4 boardCoords;
		public int[] spriteIndex;
	}
}
