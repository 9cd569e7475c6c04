using UnityEngine;

/// <summary>
/// Sits on a slot's collider and tells which of the three pieces a touch there picks.
/// </summary>
public class ResultContainer : MonoBehaviour {
	public int index;
}
