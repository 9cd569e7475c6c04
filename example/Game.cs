using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace FourBlocks.Example
{
	/// <summary>
	/// The game as a player meets it: the scene loaded, frames run, typed commands turned into
	/// touches, clicks and keys, and the screen printed. Holds none of the game's logic.
	/// </summary>
	public class Game
	{
		/// <summary>Frames that an action runs for its effects to settle.</summary>
		const int settleFrames = 120;
		const int dragSteps = 12;
		const int holdFrames = 30;

		Scene scene;
		Vector2 finger;
		bool paused;

		public bool Stopped { get; private set; }

		public Game (string dataDir, int seed, int width = 1080, int height = 1920)
		{
			Application.persistentDataPath = Path.GetFullPath (dataDir);
			Directory.CreateDirectory (Application.persistentDataPath);
			UnityEngine.Random.InitState (seed);
			Screen.width = width;
			Screen.height = height;
		}

		/// <summary>Loads the scene and runs it until the launch settles.</summary>
		public string Start ()
		{
			scene = new Scene ();
			Frames (settleFrames);
			return UIController.APP_NAME + " started" + Environment.NewLine + Log ();
		}

		/// <summary>Runs one command and tells what it printed and what the log caught.</summary>
		public string Run (string line)
		{
			string[] words = line.Trim ().Split ((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || Stopped)
				return "";
			string output = "";
			int[] n = Numbers (words);
			if (n == null && Array.IndexOf (new[] { "tap", "down", "move", "drag" }, words [0]) >= 0)
				return "unknown command: " + line.Trim () + Environment.NewLine;
			switch (words [0] + "/" + (words.Length - 1)) {
			case "show/0":
				output = Show ();
				break;
			case "tap/2":
				Touch (n [0], n [1], true);
				Frames (1);
				Touch (n [0], n [1], false);
				Frames (settleFrames);
				break;
			case "down/2":
				Touch (n [0], n [1], true);
				Frames (holdFrames);
				break;
			case "move/2":
				Move (n [0], n [1]);
				break;
			case "up/0":
				Input.SetPointer (false, finger);
				Frames (settleFrames);
				break;
			case "drag/4":
				Touch (n [0], n [1], true);
				Frames (1);
				Move (n [2], n [3]);
				Input.SetPointer (false, finger);
				Frames (settleFrames);
				break;
			case "click/1":
				output = Click (words [1]);
				break;
			case "back/0":
				Input.PressKey (KeyCode.Escape);
				Frames (settleFrames);
				break;
			case "wait/1":
				float seconds;
				if (!float.TryParse (words [1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					return "wait takes seconds" + Environment.NewLine;
				Frames ((int)Math.Round (seconds / PlayerLoop.timeStep));
				break;
			case "music/1":
			case "sound/1":
				if (words [1] != "on" && words [1] != "off")
					return words [0] + " takes on or off" + Environment.NewLine;
				if (words [0] == "music")
					AudioManager.SetMusic (words [1] == "on");
				else
					AudioManager.SetSound (words [1] == "on");
				Frames (1);
				break;
			case "pause/0":
				Pause ();
				break;
			case "resume/0":
				if (paused) {
					paused = false;
					PlayerLoop.Broadcast ("OnApplicationPause", false);
					PlayerLoop.Broadcast ("OnApplicationFocus", true);
				}
				Frames (settleFrames);
				break;
			case "quit/0":
				Quit ();
				break;
			default:
				return "unknown command: " + line.Trim () + Environment.NewLine;
			}
			if (Application.quitRequested && !Stopped)
				Quit ();
			return output + Log ();
		}

		/// <summary>The command's numbers; null when one is not a number.</summary>
		static int[] Numbers (string[] words)
		{
			int[] numbers = new int[words.Length - 1];
			for (int i = 1; i < words.Length; i++) {
				if (!int.TryParse (words [i], out numbers [i - 1]))
					return null;
			}
			return numbers;
		}

		/// <summary>The app goes to the background: it loses focus and pauses.</summary>
		void Pause ()
		{
			if (!paused) {
				paused = true;
				PlayerLoop.Broadcast ("OnApplicationFocus", false);
				PlayerLoop.Broadcast ("OnApplicationPause", true);
				PlayerPrefs.Save ();
			}
		}

		/// <summary>The app goes to the background, then quits; the preferences are written.</summary>
		void Quit ()
		{
			Pause ();
			PlayerLoop.Broadcast ("OnApplicationQuit");
			PlayerPrefs.Save ();
			Stopped = true;
		}

		void Frames (int count)
		{
			for (int i = 0; i < count && !Application.quitRequested; i++)
				PlayerLoop.Frame ();
		}

		string Log ()
		{
			StringBuilder text = new StringBuilder ();
			foreach (string line in Debug.TakeLog ())
				text.AppendLine ("  " + line);
			return text.ToString ();
		}

		string Click (string name)
		{
			foreach (KeyValuePair<string, Button> button in VisibleButtons ()) {
				if (button.Key == name) {
					button.Value.Click ();
					Frames (settleFrames);
					return "";
				}
			}
			return "no visible button " + name + Environment.NewLine;
		}

		/// <summary>Store items go by their index: Theme0.., Pack0...</summary>
		List<KeyValuePair<string, Button>> VisibleButtons ()
		{
			List<KeyValuePair<string, Button>> buttons = new List<KeyValuePair<string, Button>> ();
			foreach (Button button in scene.Canvas.GetComponentsInChildren<Button> (false)) {
				string name = button.name;
				if (button.GetComponent<ThemeGameObject> () != null)
					name = "Theme" + button.GetComponent<ThemeGameObject> ().Index;
				else if (button.GetComponent<ShopThemeIabContainer> () != null)
					name = "Pack" + button.GetComponent<ShopThemeIabContainer> ().Index;
				buttons.Add (new KeyValuePair<string, Button> (name, button));
			}
			return buttons;
		}

		void Touch (int col, int row, bool down)
		{
			finger = ScreenPoint (col, row);
			Input.SetPointer (down, finger);
		}

		/// <summary>The finger moves there over several frames, then holds so the piece follows.</summary>
		void Move (int col, int row)
		{
			Vector2 from = finger, to = ScreenPoint (col, row);
			for (int i = 1; i <= dragSteps; i++) {
				finger = from + (to - from) * ((float)i / dragSteps);
				Input.SetPointer (true, finger);
				Frames (1);
			}
			Frames (holdFrames);
		}

		// The picture: half a board step a character, its edges on the board squares' centres.
		float Step { get { return (GameController.squareWidth + GameController.squarePadding) / 2f; } }

		void Grid (out float left, out float top, out int cols, out int rows)
		{
			Camera camera = scene.Camera;
			Vector3 centre = camera.transform.position;
			float halfHeight = camera.orthographicSize, halfWidth = halfHeight * camera.aspect;
			float anchorX = scene.Board.transform.position.x - Step * (GameController.NO_SQUARES - 1);
			float anchorY = scene.Board.transform.position.y - Step * (GameController.NO_SQUARES - 1);
			left = anchorX + Step * (float)Math.Ceiling ((centre.x - halfWidth - anchorX) / Step - 1e-4);
			top = anchorY + Step * (float)Math.Floor ((centre.y + halfHeight - anchorY) / Step + 1e-4);
			cols = (int)Math.Floor ((centre.x + halfWidth - left) / Step + 1e-4);
			rows = (int)Math.Floor ((top - (centre.y - halfHeight)) / Step + 1e-4);
		}

		Vector2 ScreenPoint (int col, int row)
		{
			float left, top;
			int cols, rows;
			Grid (out left, out top, out cols, out rows);
			Camera camera = scene.Camera;
			float halfHeight = camera.orthographicSize, halfWidth = halfHeight * camera.aspect;
			float x = left + (col + 0.5f) * Step - (camera.transform.position.x - halfWidth);
			float y = top - (row + 0.5f) * Step - (camera.transform.position.y - halfHeight);
			return new Vector2 (x / (2 * halfWidth) * Screen.width, y / (2 * halfHeight) * Screen.height);
		}

		string Show ()
		{
			StringBuilder text = new StringBuilder ();
			List<string> panels = new List<string> ();
			foreach (GameObject panel in scene.Panels) {
				if (panel.activeInHierarchy)
					panels.Add (panel.name);
			}
			List<string> buttons = new List<string> ();
			foreach (KeyValuePair<string, Button> button in VisibleButtons ())
				buttons.Add (button.Key);
			List<string> texts = new List<string> ();
			foreach (Text label in scene.Canvas.GetComponentsInChildren<Text> (false)) {
				if (label.text != "")
					texts.Add (label.name + "=" + label.text);
			}
			text.AppendLine ("panels: " + string.Join (", ", panels));
			text.AppendLine ("buttons: " + string.Join (", ", buttons));
			text.AppendLine ("texts: " + string.Join (", ", texts));
			text.Append (Picture ());
			return text.ToString ();
		}

		/// <summary>
		/// A letter per piece colour (lower case when see-through), '.' an empty board square, '$' a
		/// coin, 'x' the clear item, 'h' the tutorial hand; the topmost sprite wins.
		/// </summary>
		string Picture ()
		{
			float left, top;
			int cols, rows;
			Grid (out left, out top, out cols, out rows);
			List<SpriteRenderer> sprites = new List<SpriteRenderer> ();
			foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType (typeof (SpriteRenderer))) {
				SpriteRenderer s = (SpriteRenderer)o;
				if (s.sprite == scene.Square || s.sprite == scene.Coin || s.sprite == scene.Clear || s.sprite == scene.Hand)
					sprites.Add (s);
			}
			StringBuilder text = new StringBuilder ();
			StringBuilder tens = new StringBuilder ("    "), units = new StringBuilder ("    ");
			for (int c = 0; c < cols; c++) {
				tens.Append (c >= 10 ? (char)('0' + c / 10) : ' ');
				units.Append ((char)('0' + c % 10));
			}
			text.AppendLine (tens.ToString ()).AppendLine (units.ToString ());
			for (int r = 0; r < rows; r++) {
				text.Append (r.ToString ().PadLeft (2)).Append (" |");
				for (int c = 0; c < cols; c++) {
					float x = left + (c + 0.5f) * Step, y = top - (r + 0.5f) * Step;
					SpriteRenderer best = null;
					foreach (SpriteRenderer s in sprites) {
						Vector3 p = s.transform.position, size = s.transform.lossyScale;
						if (Math.Abs (x - p.x) > Math.Abs (size.x) / 2 || Math.Abs (y - p.y) > Math.Abs (size.y) / 2)
							continue;
						if (best == null || s.sortingOrder > best.sortingOrder || s.sortingOrder == best.sortingOrder && p.z < best.transform.position.z)
							best = s;
					}
					text.Append (best == null ? ' ' : Character (best));
				}
				text.AppendLine ("|");
			}
			return text.ToString ();
		}

		char Character (SpriteRenderer s)
		{
			if (s.sprite == scene.Coin)
				return '$';
			if (s.sprite == scene.Clear)
				return 'x';
			if (s.sprite == scene.Hand)
				return 'h';
			for (int i = 0; i < Scene.PieceColors.Length; i++) {
				Color c = Scene.PieceColors [i];
				if (Math.Abs (c.r - s.color.r) < 0.01f && Math.Abs (c.g - s.color.g) < 0.01f && Math.Abs (c.b - s.color.b) < 0.01f)
					return s.color.a < 0.9f ? "rgby" [i] : "RGBY" [i];
			}
			return '.';
		}
	}
}
