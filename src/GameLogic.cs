using UnityEngine;

/// <summary>
/// Deals the pieces' shapes. Offsets are (x = column, y = row) from (0, 0), and a shape's items
/// take its colours in this order.
/// </summary>
public class GameLogic : MonoBehaviour {

	public const int patternsCount = 3;

	/// <summary>
	/// The tutorial's shapes fix these: 0 the vertical domino with its first item on top, 1 the
	/// horizontal domino, 2 the single square. The tutorial's clears come out only in this order.
	/// </summary>
	static readonly Vector3[][] patterns = {
		new Vector3[] { new Vector3 (0, 1), new Vector3 (0, 0) },
		new Vector3[] { new Vector3 (0, 0), new Vector3 (1, 0) },
		new Vector3[] { new Vector3 (0, 0) },
	};

	public Vector3[] GetPattern(out int patternIndex)
	{
		return GetPattern (out patternIndex, Random.Range (0, patterns.Length));
	}

	public Vector3[] GetPattern(out int patternIndex, int index)
	{
		patternIndex = index;
		return (Vector3[])patterns [index].Clone ();
	}
}
