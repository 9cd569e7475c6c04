// Replacement for the Lean Touch plug-in, written from the game's calls: the LeanTouch component
// turns the pointer into a finger each frame and raises OnFingerDown, OnFingerSet (every frame
// while down), OnFingerUp and OnFingerTap (a short press that hardly moved).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Touch
{
	public class LeanFinger
	{
		public Vector2 StartScreenPosition;
		public Vector2 LastScreenPosition;
		public Vector2 ScreenPosition;
		public float Age;

		public Vector2 ScreenDelta { get { return ScreenPosition - LastScreenPosition; } }
	}

	public class LeanTouch : MonoBehaviour
	{
		public static event Action<LeanFinger> OnFingerDown;
		public static event Action<LeanFinger> OnFingerSet;
		public static event Action<LeanFinger> OnFingerUp;
		public static event Action<LeanFinger> OnFingerTap;

		public static List<LeanFinger> Fingers = new List<LeanFinger>();

		/// <summary>Longest press, in seconds, that still counts as a tap.</summary>
		public float TapThreshold = 0.2f;
		/// <summary>Pixels a tap may move.</summary>
		public float SwipeThreshold = 50f;

		void Update()
		{
			Vector2 position = Input.mousePosition;
			LeanFinger finger = Fingers.Count > 0 ? Fingers[0] : null;
			if (Input.GetMouseButton(0)) {
				if (finger == null) {
					finger = new LeanFinger { StartScreenPosition = position, LastScreenPosition = position, ScreenPosition = position };
					Fingers.Add(finger);
					if (OnFingerDown != null)
						OnFingerDown(finger);
				} else {
					finger.LastScreenPosition = finger.ScreenPosition;
					finger.ScreenPosition = position;
					finger.Age += Time.deltaTime;
				}
				if (OnFingerSet != null)
					OnFingerSet(finger);
			} else if (finger != null) {
				finger.LastScreenPosition = finger.ScreenPosition;
				finger.ScreenPosition = position;
				Fingers.Remove(finger);
				if (OnFingerUp != null)
					OnFingerUp(finger);
				if (finger.Age <= TapThreshold && (position - finger.StartScreenPosition).magnitude < SwipeThreshold && OnFingerTap != null)
					OnFingerTap(finger);
			}
		}
	}

	public static class LeanGesture
	{
		/// <summary>The fingers' average movement on screen in this frame.</summary>
		public static Vector2 GetScreenDelta()
		{
			Vector2 sum = Vector2.zero;
			foreach (LeanFinger finger in LeanTouch.Fingers)
				sum += finger.ScreenDelta;
			return LeanTouch.Fingers.Count > 0 ? sum / LeanTouch.Fingers.Count : Vector2.zero;
		}
	}
}
