// Stand-in for the engine's Android bridge (AndroidJavaClass, AndroidJavaObject) and the device
// behind it, for the calls ShareHandler makes only: external storage (a folder under the data
// folder), Intent, Uri.parse, FileProvider.getUriForFile, java.io.File, the activity's
// startActivity (written to the log; an intent whose scheme no app handles throws, as Android
// does) and permission checks (granted).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject
	{
		/// <summary>The schemes that an installed app opens.</summary>
		static readonly string[] handledSchemes = { "http", "https", "market", "content" };

		protected string className;
		string value;
		Dictionary<string, string> extras = new Dictionary<string, string>();
		string action, type;
		AndroidJavaObject data;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			if (this is AndroidJavaClass)
				return;
			if (className == "java.io.File" || className == "android.net.Uri")
				value = (string)args[0];
			else if (className == "android.content.Intent" && args.Length == 2) {
				action = (string)args[0];
				data = (AndroidJavaObject)args[1];
			} else if (className != "android.content.Intent" && className != "android.app.Activity")
				throw NotFound("<init>");
		}

		AndroidJavaException NotFound(string member)
		{
			return new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + member);
		}

		public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }

		public T Call<T>(string methodName, params object[] args)
		{
			switch (className + "." + methodName) {
			case "java.io.File.getPath":
				return (T)(object)value;
			case "android.content.Intent.setAction":
				action = (string)args[0];
				return (T)(object)this;
			case "android.content.Intent.setType":
				type = (string)args[0];
				return (T)(object)this;
			case "android.content.Intent.putExtra":
				// Only the extra's text is kept, for the log line, whereas Android keeps the value
				// itself in the intent.
				extras[(string)args[0]] = args[1].ToString();
				return (T)(object)this;
			case "android.app.Activity.startActivity":
				((AndroidJavaObject)args[0]).Start();
				return default(T);
			}
			throw NotFound(methodName);
		}

		void Start()
		{
			string scheme = data != null ? data.value.Split(':')[0] : null;
			if (scheme != null && Array.IndexOf(handledSchemes, scheme) < 0)
				throw new AndroidJavaException("android.content.ActivityNotFoundException: No Activity found to handle Intent { act=" + action + " dat=" + data.value + " }");
			string line = "intent: " + action;
			if (type != null)
				line += " type=" + type;
			if (data != null)
				line += " " + data.value;
			foreach (KeyValuePair<string, string> extra in extras)
				line += " " + extra.Key + "=" + extra.Value;
			Debug.Write(line);
		}

		public override string ToString() { return value ?? className; }

		protected static AndroidJavaObject Value(string className, string value)
		{
			return new AndroidJavaObject(className, value);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public T GetStatic<T>(string fieldName)
		{
			switch (className + "." + fieldName) {
			case "android.content.Intent.ACTION_SEND":
				return (T)(object)"android.intent.action.SEND";
			case "android.content.Intent.ACTION_VIEW":
				return (T)(object)"android.intent.action.VIEW";
			case "android.content.Intent.EXTRA_STREAM":
				return (T)(object)"android.intent.extra.STREAM";
			case "com.unity3d.player.UnityPlayer.currentActivity":
				return (T)(object)new AndroidJavaObject("android.app.Activity");
			}
			throw new AndroidJavaException("java.lang.NoSuchFieldError: " + className + "." + fieldName);
		}

		public void CallStatic(string methodName, params object[] args) { CallStatic<object>(methodName, args); }

		public T CallStatic<T>(string methodName, params object[] args)
		{
			switch (className + "." + methodName) {
			case "android.os.Environment.getExternalStorageDirectory":
				string external = Path.Combine(Application.persistentDataPath, "external");
				Directory.CreateDirectory(external);
				return (T)(object)Value("java.io.File", external);
			case "android.net.Uri.parse":
				return (T)(object)Value("android.net.Uri", (string)args[0]);
			case "android.support.v4.content.FileProvider.getUriForFile":
				// The URI here is the authority and the bare file name; FileProvider itself puts
				// in the path name that its paths XML sets for the file's folder.
				return (T)(object)Value("android.net.Uri", "content://" + args[1] + "/" + Path.GetFileName(args[2].ToString()));
			case "android.support.v4.content.ContextCompat.checkSelfPermission":
				return (T)(object)0;
			case "android.support.v4.app.ActivityCompat.requestPermissions":
				// Nothing is shown and no result comes back, whereas Android shows the permission
				// dialog and reports the answer to the activity's onRequestPermissionsResult.
				return default(T);
			}
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + methodName);
		}
	}
}
