// Stand-in for the Unity engine's rendering, audio, animation and 2D physics parts that the game
// calls (Camera, sprites, renderers, materials, meshes, textures, AudioSource, Animator,
// BoxCollider2D, Physics2D). Nothing is drawn: the renderer is not rebuilt; the host draws the
// camera's view as characters from the sprites' places.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main {
			get {
				foreach (Object c in FindObjectsOfType(typeof(Camera))) {
					if (((Camera)c).enabled && ((Camera)c).tag == "MainCamera")
						return (Camera)c;
				}
				return null;
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>For an orthographic camera: the screen point's place in the world; z is the distance in front.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float x = (position.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect;
			float y = (position.y / Screen.height - 0.5f) * 2f * orthographicSize;
			return transform.position + transform.rotation * new Vector3(x, y, position.z);
		}
	}

	public class Sprite : Object { }

	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }
		byte[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGB24, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			pixels = new byte[width * height * 3];
		}

		/// <summary>Reads the frame: blank, as no renderer draws it.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { Array.Clear(pixels, 0, pixels.Length); }

		public void Apply() { }

		public byte[] EncodeToJPG() { return EncodeToJPG(75); }

		public byte[] EncodeToJPG(int quality)
		{
			using (MemoryStream stream = new MemoryStream()) {
				new ImageWriter().WriteJpg(pixels, width, height, ColorComponents.RedGreenBlue, stream, quality);
				return stream.ToArray();
			}
		}
	}

	public enum TextureFormat
	{
		RGB24 = 3,
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }

		public TextAsset(string text) { this.text = text; }
	}

	/// <summary>Keeps the values set on it.</summary>
	public class Material : Object
	{
		Dictionary<string, object> values = new Dictionary<string, object>();

		public void SetColor(string name, Color value) { values[name] = value; }
		public void SetFloat(string name, float value) { values[name] = value; }
		public void SetVector(string name, Vector4 value) { values[name] = value; }
	}

	public class Renderer : Component
	{
		[SerializeField] int m_SortingOrder;
		Material m_Material;

		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

		/// <summary>This renderer's own material.</summary>
		public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class MeshRenderer : Renderer { }

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Vector3[] normals = new Vector3[0];
		public Bounds bounds;

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
			normals = new Vector3[0];
		}
	}

	public class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}

	public class AudioClip : Object
	{
		/// <summary>Seconds, from the WAV file's data size and byte rate.</summary>
		public float length { get; private set; }

		internal AudioClip(string file)
		{
			byte[] data = File.ReadAllBytes(file);
			int byteRate = data.Length >= 44 ? BitConverter.ToInt32(data, 28) : 0;
			length = byteRate > 0 ? (data.Length - 44) / (float)byteRate : 0f;
		}
	}

	/// <summary>
	/// The speaker's stand-in: what is played, paused and stopped is written to the log.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		bool playing;
		float startTime;

		public bool isPlaying { get { return playing && clip != null && (loop || Time.time < startTime + clip.length); } }

		public void Play()
		{
			playing = true;
			startTime = Time.time;
			Debug.Write((loop ? "music: " : "sound: ") + (clip != null ? clip.name : "(no clip)"));
		}

		public void Pause()
		{
			playing = false;
			Debug.Write("paused: " + (clip != null ? clip.name : "(no clip)"));
		}

		public void Stop()
		{
			playing = false;
			Debug.Write("stopped: " + (clip != null ? clip.name : "(no clip)"));
		}
	}

	/// <summary>
	/// No animation clips exist: the scene gives the animator, per trigger, the message that the
	/// clip's animation event sends and when. A new trigger replaces the pending event; nothing
	/// happens on an inactive object.
	/// </summary>
	public class Animator : Behaviour
	{
		Dictionary<string, KeyValuePair<string, float>> events = new Dictionary<string, KeyValuePair<string, float>>();

		/// <summary>The scene's part: the event of the clip that the trigger plays.</summary>
		public void AddEvent(string trigger, string functionName, float time)
		{
			events[trigger] = new KeyValuePair<string, float>(functionName, time);
		}

		public void SetTrigger(string name)
		{
			if (!isActiveAndEnabled)
				return;
			PlayerLoop.Cancel(this);
			KeyValuePair<string, float> e;
			if (events.TryGetValue(name, out e))
				PlayerLoop.After(e.Value, () => gameObject.SendMessage(e.Key), this);
		}

		void OnDisable() { PlayerLoop.Cancel(this); }
	}

	public class Collider2D : Behaviour { }

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
	}

	public static class Physics2D
	{
		public static Collider2D OverlapPoint(Vector2 point)
		{
			Collider2D[] all = OverlapPointAll(point);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// Enabled boxes on active objects, centred on the object's world position and sized by its
		/// lossyScale; nearest (lowest z) first.
		/// </summary>
		public static Collider2D[] OverlapPointAll(Vector2 point)
		{
			List<BoxCollider2D> hits = new List<BoxCollider2D>();
			foreach (Object o in Object.FindObjectsOfType(typeof(BoxCollider2D))) {
				BoxCollider2D box = (BoxCollider2D)o;
				if (!box.enabled)
					continue;
				Vector3 centre = box.transform.position;
				Vector3 scale = box.transform.lossyScale;
				if (Math.Abs(point.x - centre.x) <= Math.Abs(box.size.x * scale.x) / 2f && Math.Abs(point.y - centre.y) <= Math.Abs(box.size.y * scale.y) / 2f)
					hits.Add(box);
			}
			hits.Sort((a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
			return hits.ToArray();
		}
	}
}
