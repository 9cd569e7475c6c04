/*
 * Generic base that gives each MonoBehaviour type T one shared instance, found in the scene or
 * created on demand on a persistent GameObject.
 */
using UnityEngine;

/// <summary>
/// Singleton.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static readonly object _lock = new object();
    private static T _instance;
    /// <summary>
    /// Set by OnDestroy of any instance; from then on Instance returns null for this T.
    /// </summary>
    private static bool applicationIsQuitting = false;

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static T Instance {
        get {
            if (applicationIsQuitting) {
                return null;
            }
            lock (_lock) {
                if (_instance == null) {
                    _instance = (T)FindObjectOfType (typeof(T));

                    // When several objects of T exist, the first one found is kept and returned
                    // without creating another.
                    if (FindObjectsOfType (typeof(T)).Length > 1) {
                        return _instance;
                    }

                    // Only when none exists is a new GameObject made, named after the type and
                    // kept across scene loads.
                    if (_instance == null) {
                        GameObject singleton = new GameObject ();
                        _instance = singleton.AddComponent <T> ();
                        singleton.name = "(singleton) " + typeof(T).ToString ();
                        DontDestroyOnLoad (singleton);
                    }
                }

                return _instance;
            }
        }
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    public void OnDestroy()
    {
        applicationIsQuitting = true;
    }
}
