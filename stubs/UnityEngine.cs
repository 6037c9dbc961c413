// Stand-in for the Unity engine, written from the calls that src/, the game's classes and the start
// make. Engine is the host's part: it holds the scene, runs the frames and loads scenes by name.
// There is no physics (WeightedObject is the game's own) and no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class SerializeField : Attribute { }

	public static class Engine
	{
		public static List<GameObject> objects = new List<GameObject>();
		public static List<IEnumerator> routines = new List<IEnumerator>();
		public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static string activeScene, pendingScene;
		private static bool inFrame;

		public static void Step()
		{
			inFrame = true;
			foreach (MonoBehaviour b in Wake().Where(b => b.enabled))
			{
				// An object switched off by an earlier Update this frame is skipped.
				if (b.gameObject.activeInHierarchy)
				{
					Call(b, "Update");
				}
			}
			foreach (IEnumerator routine in routines.ToList())
			{
				if (!routine.MoveNext())
				{
					routines.Remove(routine);
				}
			}
			Time.time += Time.deltaTime;
			inFrame = false;
			if (pendingScene != null)
			{
				Load();
			}
		}

		public static void Load()
		{
			objects.Clear();
			routines.Clear();
			activeScene = pendingScene;
			pendingScene = null;
			scenes[activeScene]();
			Wake();
		}

		// Awake, then Start, for what has not had them yet: a new scene's objects, clones.
		private static List<MonoBehaviour> Wake()
		{
			List<MonoBehaviour> behaviours = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour b in behaviours.Where(b => !b.awoken))
			{
				b.awoken = true;
				Call(b, "Awake");
			}
			foreach (MonoBehaviour b in behaviours.Where(b => !b.started && b.enabled))
			{
				b.started = true;
				Call(b, "Start");
			}
			return behaviours;
		}

		internal static void RequestLoad(string name)
		{
			// As in Unity, a load asked for during a frame happens once the frame is over.
			pendingScene = name;
			if (!inFrame)
			{
				Load();
			}
		}

		private static void Call(MonoBehaviour b, string method)
		{
			b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(b, null);
		}
	}

	public class Object
	{
		public string name;

		// Without these, == would compare the bool conversion of both sides.
		public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
		/// <summary>
		/// Unity's == also treats a destroyed object as equal to null; this stub compares
		/// references only.
		/// </summary>
		public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !ReferenceEquals(a, b);
		public override bool Equals(object other) => ReferenceEquals(this, other);
		public override int GetHashCode() => base.GetHashCode();

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
		{
			// The rotation argument is ignored here, and Clone keeps the original name, where
			// Unity adds "(Clone)" to it.
			GameObject copy = Clone(original, parent);
			copy.transform.position = position;
			return copy;
		}

		private static GameObject Clone(GameObject original, Transform parent)
		{
			GameObject copy = new GameObject(original.name) { tag = original.tag };
			copy.SetActive(original.activeSelf);
			copy.transform.parent = parent;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components)
			{
				// MemberwiseClone is shallow, so reference fields such as lists stay shared
				// between copy and original, except Animator parameters; Unity copies serialized
				// fields into the clone.
				Component clone = (Component)c.MemberwiseClone();
				clone.gameObject = copy;
				if (clone is MonoBehaviour b)
				{
					b.awoken = b.started = false;
				}
				if (clone is Animator a)
				{
					a.parameters = new Dictionary<string, object>(a.parameters);
				}
				copy.components.Add(clone);
			}
			foreach (Transform child in original.transform)
			{
				Clone(child.gameObject, copy.transform);
			}
			return copy;
		}

		public static T[] FindObjectsOfType<T>() => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public Transform transform;
		public List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			Engine.objects.Add(this);
		}

		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) => activeSelf = value;
		public bool CompareTag(string other) => tag == other;
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;

		public bool CompareTag(string tag) => gameObject.CompareTag(tag);
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component
	{
		public bool enabled = true;
		internal bool awoken, started;

		// The routine runs to its first yield at once, then resumes once a frame after the Updates.
		public void StartCoroutine(IEnumerator routine)
		{
			// Whatever the routine yields is ignored, so a routine always resumes on the next
			// frame; Unity waits as the yielded instruction asks.
			if (routine.MoveNext())
			{
				Engine.routines.Add(routine);
			}
		}
	}

	public class WaitForEndOfFrame { }

	public class Transform : Component, IEnumerable
	{
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);
		private Transform parentTransform;
		private List<Transform> children = new List<Transform>();

		// Parents move their children; their scale and rotation are left out.
		public Vector3 position
		{
			get => parent ? parent.position + localPosition : localPosition;
			set => localPosition = parent ? value - parent.position : value;
		}

		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 keep = position;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = keep;
			}
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public bool IsChildOf(Transform other) => this == other || (parent && parent.IsChildOf(other));
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Vector3
	{
		public float x, y, z;
		public static Vector3 zero => new Vector3(0f, 0f, 0f);

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);

		// A plain follow: each frame closes the share deltaTime / smoothTime of the gap.
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
		{
			currentVelocity = (target - current) * (1f / smoothTime);
			return current + currentVelocity * Math.Min(Time.deltaTime, smoothTime);
		}
	}

	public struct Quaternion
	{
		public static Quaternion identity => new Quaternion();
	}

	public struct Bounds
	{
		public Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 min => center - size * 0.5f;
		public Vector3 max => center + size * 0.5f;
		public bool Intersects(Bounds other) => min.x < other.max.x && other.min.x < max.x && min.y < other.max.y && other.min.y < max.y;
	}

	public class Collider2D : Component
	{
		public Vector2 size = new Vector2(1f, 1f);

		/// <summary>
		/// Any collider offset is ignored: the box is always centred on the transform.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, new Vector3(size.x * Math.Abs(transform.localScale.x), size.y * Math.Abs(transform.localScale.y), 0f));
	}

	public class BoxCollider2D : Collider2D { }

	public struct Color
	{
		public float r, g, b, a;
		public static Color white => new Color { r = 1f, g = 1f, b = 1f, a = 1f };
	}

	public class SpriteRenderer : Component
	{
		public Color color = Color.white;
		public int sortingOrder;
	}

	public class Animator : Component
	{
		// What is set shows here; a trigger counts how often it fired.
		public Dictionary<string, object> parameters = new Dictionary<string, object>();

		public void SetBool(string name, bool value) => parameters[name] = value;
		public void SetFloat(string name, float value) => parameters[name] = value;
		public void SetTrigger(string name) => parameters[name] = (parameters.TryGetValue(name, out object n) ? (int)n : 0) + 1;
	}

	public class AudioClip : Object { }

	public class AudioSource : Component
	{
		public static List<string> played = new List<string>();

		public void PlayOneShot(AudioClip clip) => played.Add(clip.name);
	}

	public class Camera : Component
	{
		public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();
	}

	public class AnimationCurve
	{
		private float startTime, startValue, endTime, endValue;

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve { startTime = timeStart, startValue = valueStart, endTime = timeEnd, endValue = valueEnd };

		public float Evaluate(float time) => startValue + (endValue - startValue) * Math.Clamp((time - startTime) / (endTime - startTime), 0f, 1f);
	}

	public static class Time
	{
		public static float time;
		/// <summary>
		/// Fixed at 1/60 s, so every frame has the same length; in Unity deltaTime changes from
		/// frame to frame.
		/// </summary>
		public static float deltaTime = 1f / 60f;
	}

	public static class Input
	{
		// The host sets these for each frame.
		public static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static HashSet<string> buttonsDown = new HashSet<string>();

		/// <summary>
		/// The value comes back exactly as set; Unity's GetAxis smooths key input over several
		/// frames.
		/// </summary>
		public static float GetAxis(string name) => axes.TryGetValue(name, out float value) ? value : 0f;
		public static float GetAxisRaw(string name) => GetAxis(name);
		public static bool GetButtonDown(string name) => buttonsDown.Contains(name);
	}

	public static class Random
	{
		/// <summary>
		/// A fixed seed makes every run repeat the same numbers; Unity seeds differently on each
		/// run.
		/// </summary>
		private static System.Random random = new System.Random(1);

		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
		public static int Range(int min, int max) => random.Next(min, max);

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = random.NextDouble() * 2 * Math.PI, radius = Math.Sqrt(random.NextDouble());
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}
	}

	public static class Mathf
	{
		public static float Abs(float f) => Math.Abs(f);
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
	}

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static bool quit;

		/// <summary>
		/// Only a flag is set; Unity's Quit closes the player.
		/// </summary>
		public static void Quit() => quit = true;
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		public static void LoadScene(string name) => Engine.RequestLoad(name);
		public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
	}
}

namespace UnityEngine.Tilemaps
{
	public class TilemapCollider2D : Collider2D { }
}
