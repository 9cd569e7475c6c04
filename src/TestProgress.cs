/*
 * Test driver that sweeps a BuildCircleMesh's angles; progress rises 30 per second, wraps past
 * 380, and drives the start, end or both angles.
 */
using UnityEngine;
using UnityEngine.UI;


public class TestProgress : MonoBehaviour {

	public BuildCircleMesh circle;
	float prog=0;
	public bool startAngleInsteadOfEndAngle = false;
	public bool bothAngles = false;
	
	// Update is called once per frame
	void Update () {
		prog += Time.deltaTime * 30;
		if (prog > 380f) {
			prog = 0;
		}
		if (startAngleInsteadOfEndAngle) {
			circle.startAngle = prog;
		} else if (bothAngles) {
			float f = prog;
			if (f > 180) {
				// Mirrors past 180: prog 200 gives f 160, so start 160 and end 200.
				f = 360-prog;
			}
			circle.startAngle = f;
			circle.endAngle = 360-f;
		} else {
			circle.endAngle = prog;
		}
	}
}
