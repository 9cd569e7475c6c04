/*
 * Exposes one call that deactivates the GameObject this component is on.
 */
using UnityEngine;

public class ObjectDisable : MonoBehaviour {

	public void DisableGameObject ()
	{
		gameObject.SetActive (false);
	}
}
