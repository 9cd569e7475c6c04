using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts, from the plain strings file Resources/strings.txt: one "key=text" a line. A
/// numeric text puts its number where the text has {0}. Creates itself when first asked for.
/// </summary>
public class LocalizationManager : Singleton<LocalizationManager>
{
	Dictionary<string, string> values;

	Dictionary<string, string> Values {
		get {
			if (values == null) {
				values = new Dictionary<string, string> ();
				TextAsset strings = Resources.Load<TextAsset> ("strings");
				if (strings != null) {
					foreach (string line in strings.text.Split ('\n')) {
						int separator = line.IndexOf ('=');
						if (separator > 0) {
							values [line.Substring (0, separator).Trim ()] = line.Substring (separator + 1).Trim ();
						}
					}
				}
			}
			return values;
		}
	}

	public string GetLocalizedValue(string key, string fallback)
	{
		string value;
		if (key != null && Values.TryGetValue (key, out value)) {
			return value;
		}
		return fallback;
	}

	public string GetLocalizedIntValue(string key, int value, string fallback)
	{
		string format = GetLocalizedValue (key, null);
		if (format == null) {
			return fallback;
		}
		return string.Format (format, value);
	}
}
