/*
 * While animate is set, rocks the object around Y: angle = sin(time × timeFactor) × multiplier.
 */
using UnityEngine;

public class SinusWiggle : MonoBehaviour {

	public bool animate;
	public float multiplier=5f;
	public float timeFactor = .5f;
	
	void Update () {
		if (animate) {
			transform.eulerAngles = new Vector3 (0, Mathf.Sin (Time.time * timeFactor) * multiplier, 0);
		}
	}
}
