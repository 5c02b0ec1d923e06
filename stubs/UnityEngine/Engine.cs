// Stand-in for the Unity engine (not Unity): objects, transforms, input, time and the frame loop, with the few members
// the host (the example, the tests) uses to register level 0, step frames and press keys: the Engine class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool dead;

		public static implicit operator bool (Object o) { return (object)o != null && !o.dead; }

		/// <summary>
		/// Only a GameObject can be copied here, since a component fails the cast, and the copy
		/// keeps the prefab's name; Unity also copies components and adds (Clone) to the name.
		/// </summary>
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			GameObject g = Engine.Copy((GameObject)original);
			g.transform.position = position;
			g.transform.rotation = rotation;
			return g;
		}

		/// <summary>
		/// Removes the object and its children at once and takes only a GameObject; Unity destroys
		/// after the current Update loop and also destroys a single component.
		/// </summary>
		public static void Destroy (Object o) {
			foreach (GameObject g in Engine.Tree((GameObject)o)) {
				g.dead = true;
				Engine.scene.Remove(g);
				foreach (Component c in g.components) c.dead = true;
			}
		}

		public static void DontDestroyOnLoad (Object o) { Engine.kept.Add((GameObject)o); }

		public static T[] FindObjectsOfType<T> () where T : Component {
			List<T> l = new List<T>();
			foreach (GameObject g in Engine.scene) if (g.activeInHierarchy) foreach (Component c in g.components) if (c is T) l.Add((T)c);
			return l.ToArray();
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public bool activeSelf = true;
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool asset;

		public GameObject (string name) {
			this.name = name;
			Engine.scene.Add(this);
			transform = AddComponent<Transform>();
		}

		public bool activeInHierarchy { get { return activeSelf && !dead && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive (bool value) { activeSelf = value; }

		public T AddComponent<T> () where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			if (!asset && c is MonoBehaviour) Engine.Call(c as MonoBehaviour, "Awake");
			return c;
		}

		public T GetComponent<T> () where T : Component {
			foreach (Component c in components) if (c is T) return (T)c;
			return null;
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }

		public T GetComponent<T> () where T : Component { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		internal List<Routine> routines = new List<Routine>();

		public void StartCoroutine (IEnumerator routine) {
			Routine r = new Routine { e = routine };
			routines.Add(r);
			r.Step();
		}

		public void StopAllCoroutines () {
			foreach (Routine r in routines) r.done = true;
			routines.Clear();
		}
	}

	public class WaitForSeconds {
		public float seconds;

		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	class Routine {
		public IEnumerator e;
		public bool done;
		public float until;
		public int frame;

		public void Step () {
			frame = Engine.frames;
			if (!e.MoveNext()) done = true;
			else until = Time.time + (e.Current is WaitForSeconds ? ((WaitForSeconds)e.Current).seconds : 0);
		}
	}

	public class Transform : Component {
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		internal List<Transform> children = new List<Transform>();
		Transform p;

		public Transform parent {
			get { return p; }
			set {
				Vector3 pos = position;
				Quaternion rot = rotation;
				Attach(value);
				position = pos;
				rotation = rot;
			}
		}

		internal void Attach (Transform t) {
			if (p != null) p.children.Remove(this);
			p = t;
			if (t != null) t.children.Add(this);
		}

		public Vector3 position {
			get { return p == null ? localPosition : p.TransformPoint(localPosition); }
			set { localPosition = p == null ? value : p.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return p == null ? localRotation : p.rotation * localRotation; }
			set { localRotation = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		/// <summary>
		/// No scale here: points are only rotated and moved, while Unity's TransformPoint also
		/// scales them.
		/// </summary>
		public Vector3 TransformPoint (Vector3 v) { return position + rotation * v; }
		public Vector3 InverseTransformPoint (Vector3 v) { return InverseTransformDirection(v - position); }
		public Vector3 InverseTransformDirection (Vector3 v) { return Quaternion.Inverse(rotation) * v; }
		public void Translate (Vector3 v) { position += rotation * v; }
	}

	public enum KeyCode { None, Space, A, D, R, S, F1 }

	public static class Input {
		public static bool GetKeyDown (KeyCode key) { return Engine.down.Contains(key); }
		public static bool GetKeyUp (KeyCode key) { return Engine.up.Contains(key); }
		/// <summary>
		/// An unknown button name gives false here, where Unity throws an ArgumentException.
		/// </summary>
		public static bool GetButtonDown (string button) { return Engine.buttons.ContainsKey(button) && GetKeyDown(Engine.buttons[button]); }
		public static bool GetButtonUp (string button) { return Engine.buttons.ContainsKey(button) && GetKeyUp(Engine.buttons[button]); }
	}

	public static class Time {
		public static float time, timeSinceLevelLoad, realtimeSinceStartup, deltaTime = 0.02f, fixedDeltaTime = 0.02f;
	}

	public static class Debug {
		public static void Log (object message) { Console.Error.WriteLine(message); }
	}

	public static class Application {
		/// <summary>
		/// The level number is ignored: level 0 is always rebuilt, after the current Step ends.
		/// </summary>
		public static void LoadLevel (int level) { Engine.loading = true; }
	}

	public class RangeAttribute : Attribute {
		public RangeAttribute (float min, float max) { }
	}

	public class HideInInspector : Attribute { }

	// The host's side: what Unity's player does with a scene.
	public static class Engine {
		public static Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>();
		internal static List<GameObject> scene = new List<GameObject>(), kept = new List<GameObject>();
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		public static int frames;
		internal static bool loading;
		static Action level;
		static float levelStart;

		// registers the builder of level 0 and builds it in an empty scene
		public static void Begin (Action level) {
			Engine.level = level;
			frames = 0;
			AudioListener.volume = 0;
			kept.Clear();
			down.Clear();
			up.Clear();
			Load();
		}

		public static void Press (KeyCode key) { down.Add(key); }
		public static void Release (KeyCode key) { up.Add(key); }

		// takes a prefab out of the scene
		public static GameObject Asset (GameObject g) {
			foreach (GameObject o in Tree(g)) {
				o.asset = true;
				scene.Remove(o);
			}
			return g;
		}

		// one frame of 0.02 s
		public static void Step () {
			Time.time = Time.realtimeSinceStartup = frames * Time.fixedDeltaTime;
			Time.timeSinceLevelLoad = Time.time - levelStart;
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) {
				if (b.started || !b.enabled) continue;
				b.started = true;
				Call(b, "Start");
			}
			Each("FixedUpdate");
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) if (!rb.isKinematic) rb.Step();
			Each("Update");
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) {
				foreach (Routine r in b.routines.ToArray()) if (!r.done && r.frame < frames && Time.time >= r.until - 0.001f) r.Step();
				b.routines.RemoveAll(r => r.done);
			}
			down.Clear();
			up.Clear();
			frames++;
			if (loading) Load();
		}

		static void Load () {
			foreach (GameObject g in scene.ToArray()) if (g.transform.parent == null && !kept.Contains(g)) Object.Destroy(g);
			levelStart = frames * Time.fixedDeltaTime;
			level();
			if (loading) foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) Call(b, "OnLevelWasLoaded", 0);
			loading = false;
		}

		static void Each (string message) {
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) if (b.started && b.enabled) Call(b, message);
		}

		internal static void Call (MonoBehaviour b, string message, params object[] args) {
			MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (b && m != null) m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		internal static List<GameObject> Tree (GameObject g) {
			List<GameObject> l = new List<GameObject> { g };
			foreach (Transform t in g.transform.children) l.AddRange(Tree(t.gameObject));
			return l;
		}

		// Instantiate: a copy of the prefab's objects and components, its public fields pointing into the copy
		internal static GameObject Copy (GameObject prefab) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> made = new List<Component>();
			foreach (GameObject s in Tree(prefab)) {
				GameObject g = new GameObject(s.name) { tag = s.tag, activeSelf = s.activeSelf };
				map[s] = g;
				map[s.transform] = g.transform;
				foreach (Component c in s.components) {
					if (c == s.transform) continue;
					Component n = (Component)Activator.CreateInstance(c.GetType());
					n.gameObject = g;
					g.components.Add(n);
					map[c] = n;
					made.Add(n);
				}
			}
			foreach (KeyValuePair<Object, Object> p in map) {
				if (!(p.Key is Component)) continue;
				// Only public fields are copied, and a field of another reference type, such as an
				// AnimationCurve, is shared with the prefab; Unity also copies private fields
				// marked SerializeField and gives the copy its own serialized values.
				foreach (FieldInfo f in p.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) f.SetValue(p.Value, Remap(f.GetValue(p.Key), map));
				Transform t = p.Key as Transform;
				if (t != null && t.parent != null && t != prefab.transform) ((Transform)p.Value).Attach((Transform)map[t.parent]);
			}
			foreach (Component c in made) if (c is MonoBehaviour) Call(c as MonoBehaviour, "Awake");
			return (GameObject)map[prefab];
		}

		static object Remap (object v, Dictionary<Object, Object> map) {
			Array a = v as Array;
			if (a != null && typeof(Object).IsAssignableFrom(a.GetType().GetElementType())) {
				a = (Array)a.Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			Object o = v as Object;
			return o != null && map.ContainsKey(o) ? map[o] : v;
		}
	}
}
