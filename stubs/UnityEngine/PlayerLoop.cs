// Stand-in for the Unity engine's player loop and its services (Time, Input, Screen, Application,
// PlayerPrefs, Debug, Resources). The host (example/) drives it: it sets the input for a frame,
// runs frames with PlayerLoop.Frame, sends the application messages and reads the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// One frame: pending Starts, Updates, timers (animation events), coroutines, end-of-frame
	/// coroutines, destroys. Time moves by a fixed step of 1/60 s.
	/// </summary>
	public static class PlayerLoop
	{
		public const float timeStep = 1f / 60f;

		internal static List<GameObject> gameObjects = new List<GameObject>();
		internal static List<Component> components = new List<Component>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Object> toDestroy = new List<Object>();
		static List<Timer> timers = new List<Timer>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static bool inFrame, atEndOfFrame;

		class Timer
		{
			public float due;
			public Action action;
			public Behaviour owner;
		}

		public static void Frame()
		{
			inFrame = true;
			Time.frameCount++;
			Time.time = Time.frameCount * timeStep;
			Input.BeginFrame();
			Component[] snapshot = components.ToArray();
			foreach (Component c in snapshot) {
				Behaviour b = c as Behaviour;
				if (b != null && b.awoken && !b.started && b.isActiveAndEnabled) {
					b.started = true;
					Send(b, "Start");
				}
			}
			foreach (Component c in snapshot) {
				Behaviour b = c as Behaviour;
				if (b != null && b.started && b.isActiveAndEnabled)
					Send(b, "Update");
			}
			foreach (Timer timer in timers.ToArray()) {
				if (timer.due <= Time.time + 1e-4f && timers.Remove(timer) && (timer.owner == null || timer.owner.isActiveAndEnabled))
					timer.action();
			}
			foreach (Coroutine c in coroutines.ToArray()) {
				if (!c.atEndOfFrame && c.resumeFrame <= Time.frameCount && c.resumeTime <= Time.time + 1e-4f)
					Step(c);
			}
			atEndOfFrame = true;
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.atEndOfFrame && c.resumeFrame <= Time.frameCount)
					Step(c);
			}
			atEndOfFrame = false;
			foreach (Object obj in toDestroy.ToArray())
				DestroyNow(obj);
			toDestroy.Clear();
			coroutines.RemoveAll(c => c.done);
			Input.EndFrame();
			inFrame = false;
		}

		/// <summary>Runs the action after the given seconds, unless its owner is no longer active then.</summary>
		internal static void After(float seconds, Action action, Behaviour owner)
		{
			timers.Add(new Timer { due = Time.time + seconds, action = action, owner = owner });
		}

		internal static void Cancel(Behaviour owner)
		{
			timers.RemoveAll(t => t.owner == owner);
		}

		/// <summary>Sends a message such as OnApplicationPause(true) to every active behaviour.</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (Component c in components.ToArray()) {
				if (c is Behaviour && ((Behaviour)c).isActiveAndEnabled)
					Send(c, message, args);
			}
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			MethodInfo found;
			if (methods.TryGetValue((type, name), out found))
				return found;
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && !m.IsGenericMethod) {
						found = m;
						break;
					}
				}
			}
			methods[(type, name)] = found;
			return found;
		}

		/// <summary>Calls the message if the component has it; an exception is logged, as Unity does.</summary>
		internal static bool Send(Component c, string message, params object[] args)
		{
			MethodInfo m = FindMethod(c.GetType(), message);
			if (m == null)
				return false;
			try {
				m.Invoke(c, m.GetParameters().Length == args.Length ? args : new object[0]);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		/// <summary>Awake (once) and OnEnable for a component whose object is active in the hierarchy.</summary>
		internal static void Enable(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || b.m_Destroyed)
				return;
			if (!b.awoken) {
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.enabled && b.gameObject.activeInHierarchy)
				Send(b, "OnEnable");
		}

		/// <summary>The object has just become active in the hierarchy: its components and active children wake.</summary>
		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) {
				if (go.activeInHierarchy)
					Enable(c);
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.gameObject.activeInHierarchy)
					Activate(child.gameObject);
			}
		}

		/// <summary>The object has just left the hierarchy's active part: OnDisable, and its coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) {
				Behaviour b = c as Behaviour;
				if (b != null && b.awoken && b.enabled)
					Send(b, "OnDisable");
			}
			foreach (Coroutine c in coroutines) {
				if (c.owner.gameObject == go)
					c.done = true;
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.gameObject.activeSelf)
					Deactivate(child.gameObject);
			}
		}

		internal static void Step(Coroutine c)
		{
			if (c.done)
				return;
			if (!c.owner || !c.owner.gameObject.activeInHierarchy) {
				c.done = true;
				return;
			}
			try {
				if (!c.routine.MoveNext()) {
					c.done = true;
					return;
				}
			} catch (Exception e) {
				Debug.LogException(e);
				c.done = true;
				return;
			}
			object yielded = c.routine.Current;
			c.atEndOfFrame = yielded is WaitForEndOfFrame;
			c.resumeFrame = c.atEndOfFrame && inFrame && !atEndOfFrame ? Time.frameCount : Time.frameCount + 1;
			c.resumeTime = yielded is WaitForSeconds ? Time.time + ((WaitForSeconds)yielded).seconds : 0f;
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
				return;
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null) {
				if (go.activeInHierarchy)
					Deactivate(go);
				go.transform.SetParent(null, false);
				DestroyTree(go);
			} else if (component != null) {
				Behaviour b = component as Behaviour;
				if (b != null && b.isActiveAndEnabled && b.awoken)
					Send(b, "OnDisable");
				DestroyComponent(component);
			} else {
				obj.m_Destroyed = true;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray())
				DestroyTree(child.gameObject);
			foreach (Component c in go.components.ToArray())
				DestroyComponent(c);
			go.m_Destroyed = true;
			gameObjects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null && b.awoken)
				Send(b, "OnDestroy");
			foreach (Coroutine co in coroutines) {
				if (co.owner == c)
					co.done = true;
			}
			c.gameObject.components.Remove(c);
			components.Remove(c);
			c.m_Destroyed = true;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get { return PlayerLoop.timeStep; } }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
	}

	/// <summary>
	/// Keys and the pointer, as the host sets them for the next frame.
	/// </summary>
	public static class Input
	{
		static HashSet<KeyCode> pending = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static bool pointerDown;

		public static Vector3 mousePosition { get; private set; }

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

		public static bool GetMouseButton(int button) { return button == 0 && pointerDown; }

		/// <summary>The host presses a key: it is down during the next frame.</summary>
		public static void PressKey(KeyCode key) { pending.Add(key); }

		/// <summary>The host puts the pointer (a finger) down at a screen position, or lifts it.</summary>
		public static void SetPointer(bool isDown, Vector2 screenPosition)
		{
			pointerDown = isDown;
			mousePosition = screenPosition;
		}

		internal static void BeginFrame()
		{
			down = pending;
			pending = new HashSet<KeyCode>();
		}

		internal static void EndFrame() { down.Clear(); }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 320;
	}

	public static class Application
	{
		/// <summary>The host's data folder (--data).</summary>
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "fourblocks");
		public static string productName { get { return "4Blocks"; } }
		public static string identifier { get { return "com.example.fourblocks"; } }

		/// <summary>Set by Quit: the host stops.</summary>
		public static bool quitRequested { get; private set; }

		public static void Quit()
		{
			quitRequested = true;
			Debug.Write("app: quit");
		}

		public static void OpenURL(string url) { Debug.Write("url: " + url); }
	}

	/// <summary>
	/// Kept in memory and written to a file under Application.persistentDataPath by Save; the host
	/// saves when the application quits, as Unity does.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, int> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		static Dictionary<string, int> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, int>();
					if (File.Exists(FilePath)) {
						foreach (string line in File.ReadAllLines(FilePath)) {
							int eq = line.LastIndexOf('=');
							int v;
							if (eq > 0 && int.TryParse(line.Substring(eq + 1), out v))
								values[line.Substring(0, eq)] = v;
						}
					}
				}
				return values;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			int v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value) { Values[key] = value; }

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> pair in Values)
				lines.Add(pair.Key + "=" + pair.Value);
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, lines);
		}
	}

	/// <summary>
	/// The engine's log, which the host prints: messages, warnings, errors, and what the device
	/// stand-ins report (sounds played, URLs opened, intents started).
	/// </summary>
	public static class Debug
	{
		static List<string> lines = new List<string>();

		public static void Log(object message) { Write("log: " + message); }
		public static void LogWarning(object message) { Write("warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write("error: " + message); }
		public static void LogException(Exception exception) { Write("error: " + exception); }

		internal static void Write(string line) { lines.Add(line); }

		/// <summary>The host takes what was logged since it last asked.</summary>
		public static List<string> TakeLog()
		{
			List<string> taken = lines;
			lines = new List<string>();
			return taken;
		}
	}

	/// <summary>
	/// Loads the files under Resources/ in the build output by path without extension; null when
	/// missing. The same path gives the same asset.
	/// </summary>
	public static class Resources
	{
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, null); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			string key = path + ":" + type;
			Object asset;
			if (loaded.TryGetValue(key, out asset))
				return asset;
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string file = null;
			if (Directory.Exists(folder)) {
				foreach (string f in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
					file = f;
			}
			if (file != null) {
				string ext = Path.GetExtension(file).ToLowerInvariant();
				if (ext == ".wav")
					asset = new AudioClip(file);
				else if (ext == ".txt")
					asset = new TextAsset(File.ReadAllText(file));
				else if (type == typeof(Sprite))
					asset = new Sprite();
				else
					asset = new Texture2D(1, 1);
				asset.name = Path.GetFileName(path);
			}
			if (asset != null && type != null && !type.IsInstanceOfType(asset))
				asset = null;
			loaded[key] = asset;
			return asset;
		}

		public static void UnloadUnusedAssets() { }
	}
}
