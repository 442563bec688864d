// Stand-in for the Unity engine, written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NV = System.Numerics.Vector3;
using NQ = System.Numerics.Quaternion;

namespace UnityEngine;

public record struct Vector2 (float x, float y);
public record struct Color (float r, float g, float b, float a = 1);

public record struct Vector3 (float x, float y, float z) {
	internal NV N => new(x, y, z);
	static Vector3 V (NV v) => new(v.X, v.Y, v.Z);
	public static Vector3 zero => default;
	public static Vector3 forward => new(0, 0, 1);
	public static Vector3 up => new(0, 1, 0);
	public static Vector3 left => new(-1, 0, 0);
	public float magnitude => N.Length();
	public Vector3 normalized => magnitude < 1e-5f ? zero : this * (1 / magnitude);
	public static Vector3 operator + (Vector3 a, Vector3 b) => V(a.N + b.N);
	public static Vector3 operator - (Vector3 a, Vector3 b) => V(a.N - b.N);
	public static Vector3 operator - (Vector3 a) => V(-a.N);
	public static Vector3 operator * (Vector3 a, float f) => V(a.N * f);
	public static Vector3 operator * (Quaternion q, Vector3 v) => V(NV.Transform(v.N, q.q));
	public static Vector3 Lerp (Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
	public static Vector3 Slerp (Vector3 a, Vector3 b, float t) => a.magnitude == 0 ? b * t : Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(a, b), t) * a * Mathf.Lerp(1, b.magnitude / a.magnitude, t);

	public static Vector3 RotateTowards (Vector3 a, Vector3 b, float radians, float length) {
		var r = Quaternion.FromToRotation(a, b);
		return Quaternion.Slerp(Quaternion.identity, r, radians / Quaternion.Angle(Quaternion.identity, r) / Mathf.Deg2Rad) * a.normalized * (a.magnitude + Math.Clamp(b.magnitude - a.magnitude, -length, length));
	}

	public override string ToString () => $"({x:0.0}, {y:0.0}, {z:0.0})";
}

public record struct Quaternion (NQ q) {
	public static Quaternion identity => new(NQ.Identity);
	public static Quaternion operator * (Quaternion a, Quaternion b) => new(a.q * b.q);
	public static Quaternion Slerp (Quaternion a, Quaternion b, float t) => new(NQ.Slerp(a.q, b.q, Math.Clamp(t, 0, 1)));
	public static float Angle (Quaternion a, Quaternion b) => MathF.Acos(MathF.Min(MathF.Abs(NQ.Dot(a.q, b.q)), 1)) * 2 / Mathf.Deg2Rad;
	public static Quaternion FromToRotation (Vector3 a, Vector3 b) => new(NQ.Normalize(new(NV.Cross(a.normalized.N, b.normalized.N), 1 + NV.Dot(a.normalized.N, b.normalized.N))));

	public static Quaternion LookRotation (Vector3 forward, Vector3 up) => new(NQ.CreateFromRotationMatrix(System.Numerics.Matrix4x4.CreateWorld(NV.Zero, -forward.N, up.N)));
}

public static class Mathf {
	public const float PI = MathF.PI, Deg2Rad = PI / 180;
	public static float Log10 (float f) => MathF.Log10(f);
	public static float Min (float a, float b) => MathF.Min(a, b);
	public static float Max (float a, float b) => MathF.Max(a, b);
	public static float Round (float f) => MathF.Round(f);
	public static float Lerp (float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
}

public static class Random {
	public static float Range (float min, float max) => min + (max - min) * System.Random.Shared.NextSingle();
	/// <summary>
	/// The direction comes from a normalized cube sample and the radius is uniform, so points crowd
	/// toward the centre, unlike Unity's even spread through the sphere.
	/// </summary>
	public static Vector3 insideUnitSphere => new Vector3(Range(-1, 1), Range(-1, 1), Range(-1, 1)).normalized * Range(0, 1);
}

public class Object {
	/// <summary>
	/// Removal is immediate here, whereas Unity destroys at the end of the frame. Objects that are
	/// neither components nor game objects are left alone.
	/// </summary>
	public static void Destroy (Object o) {
		if (o is Component c) {
			c.gameObject.components.Remove(c);
		} else if (o is GameObject g) {
			var gone = g.transform.GetComponentsInChildren<Transform>();
			GameObject.scene.RemoveAll(d => gone.Contains(d.transform));
		}
	}

	// A clone of an inactive prefab is active.
	public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
		// Unity's clone instead keeps the original's active state.
		var o = (GameObject)original;
		var g = new GameObject(o.name) { layer = o.layer };
		(g.transform.position, g.transform.rotation) = (position, rotation);
		foreach (var c in o.components.Where(c => c is not Transform)) {
			// These are shallow copies, so lists and arrays stay shared with the original, whereas
			// Unity copies them.
			var copy = (Component)c.MemberwiseClone();
			copy.gameObject = g;
			g.components.Add(copy);
		}
		foreach (var c in o.transform.children) {
			((GameObject)Instantiate(c.gameObject, position + rotation * c.localPosition, rotation * c.localRotation)).transform.parent = g.transform;
		}
		return g;
	}

	/// <summary>
	/// Filtering on activeSelf means a child of an inactive parent is still found, whereas Unity
	/// skips objects that are inactive in the hierarchy.
	/// </summary>
	public static T[] FindObjectsOfType<T> () => GameObject.scene.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<T>()).ToArray();
}

public class GameObject : Object {
	internal static List<GameObject> scene = new();
	internal List<Component> components = new();
	public Transform transform;
	public int layer;
	public string name;
	public bool activeSelf = true;

	public GameObject (string name) {
		this.name = name;
		transform = AddComponent<Transform>();
		scene.Add(this);
	}

	public void SetActive (bool value) => activeSelf = value;

	public T AddComponent<T> () where T : Component, new() {
		var c = new T { gameObject = this };
		components.Add(c);
		return c;
	}
}

public class Component : Object {
	public GameObject gameObject;
	public string name => gameObject.name;
	public Transform transform => gameObject.transform;
	public T GetComponent<T> () => (T)(object)gameObject.components.Find(c => c is T);
	public T[] GetComponentsInChildren<T> () => gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
}

public class Behaviour : Component { public bool enabled = true; }

public class MonoBehaviour : Behaviour {
	internal bool started;
	internal Vector3 last;
	internal (string method, float time)? invoked;
	/// <summary>
	/// Only one call is kept per behaviour: a second Invoke replaces the first, whereas Unity keeps
	/// both.
	/// </summary>
	public void Invoke (string method, float seconds) => invoked = (method, Time.timeSinceLevelLoad + seconds);

	internal void Call (string method, params object[] args) {
		if (enabled && gameObject.components.Contains(this) && GameObject.scene.Contains(gameObject)) {
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
		}
	}
}

public class Transform : Component {
	public Vector3 localPosition, localScale = new(1, 1, 1);
	public Quaternion localRotation = Quaternion.identity;
	internal List<Transform> children = new();
	Transform p;
	Quaternion turn => p?.rotation ?? Quaternion.identity;
	Quaternion back => new(NQ.Inverse(turn.q));

	public Transform parent { get => p; set => SetParent(value); }
	/// <summary>
	/// Parent scale is never applied, and localScale is unused.
	/// </summary>
	public Vector3 position { get => (p?.position ?? default) + turn * localPosition; set => localPosition = back * (value - (p?.position ?? default)); }
	public Quaternion rotation { get => turn * localRotation; set => localRotation = back * value; }

	public void SetParent (Transform parent) {
		var (pos, rot) = (position, rotation);
		p?.children.Remove(this);
		p = parent;
		p?.children.Add(this);
		(position, rotation) = (pos, rot);
	}

	/// <summary>
	/// Only direct children are matched, by exact name. Unity's Find also takes slash-separated
	/// paths.
	/// </summary>
	public Transform Find (string name) => children.Find(c => c.name == name);
	public void Translate (float x, float y, float z) => position += rotation * new Vector3(x, y, z);
	public void Rotate (Vector3 e) {
		e *= Mathf.Deg2Rad;
		localRotation *= new Quaternion(NQ.CreateFromYawPitchRoll(e.y, e.x, e.z));
	}
	public void Rotate (float x, float y, float z) => Rotate(new Vector3(x, y, z));
	public Vector3 TransformDirection (Vector3 v) => rotation * v;
	public void LookAt (Transform target, Vector3 up) => rotation = Quaternion.LookRotation(target.position - position, up);
}

public static class Application {
	public static Action[] levels;
	public static int loadedLevel, next = -1;
	public static bool quit;

	public static void LoadLevel (int level) => next = level;
	public static void Quit () => quit = true;

	/// <summary>
	/// OnTriggerStay comes from movement here. Each behaviour's path since the last frame is
	/// raycast, and the nearest mesh collider crossed is passed in, whereas Unity reports overlaps
	/// with trigger colliders.
	/// </summary>
	public static void Frame () {
		Time.timeSinceLevelLoad += Time.deltaTime;
		var all = Object.FindObjectsOfType<MonoBehaviour>();
		foreach (var b in all) {
			if (!b.started) {
				(b.started, b.last) = (true, b.transform.position);
				b.Call("Start");
			}
			b.Call("Update");
		}
		Array.ForEach(all, b => b.Call("LateUpdate"));
		foreach (var b in all) {
			var (from, d) = (b.last, b.transform.position - b.last);
			b.last = b.transform.position;
			if (d.magnitude > 0 && Physics.Raycast(from, d, out var hit, d.magnitude)) {
				b.Call("OnTriggerStay", hit.collider);
			}
			if (b.invoked is (string method, float time) && time <= Time.timeSinceLevelLoad) {
				b.invoked = null;
				b.Call(method);
			}
		}
		Input.down.Clear();
		if (next >= 0) {
			GameObject.scene.Clear();
			(Time.timeSinceLevelLoad, loadedLevel, next) = (0, next, -1);
			levels[loadedLevel]();
		}
	}
}

public static class Time { public static float deltaTime = 1 / 60f, timeSinceLevelLoad; }
public static class Cursor { public static bool visible = true; }
public static class RenderSettings { public static Color fogColor; }
public enum KeyCode { P, Return, KeypadEnter, Escape }

public static class Input {
	public static Dictionary<string, float> axes = new();
	public static HashSet<KeyCode> down = new();
	/// <summary>
	/// Unknown axes read 0, with no smoothing. Unity throws for an axis that is not set up.
	/// </summary>
	public static float GetAxis (string axis) => axes.GetValueOrDefault(axis);
	public static bool GetButton (string axis) => GetAxis(axis) != 0;
	public static bool GetKeyDown (KeyCode key) => down.Contains(key);
}

public static class PlayerPrefs {
	static Dictionary<string, object> prefs = new();
	public static int GetInt (string key) => (int)prefs.GetValueOrDefault(key, 0);
	public static float GetFloat (string key) => (float)prefs.GetValueOrDefault(key, 0f);
	public static string GetString (string key) => (string)prefs.GetValueOrDefault(key, "");
	public static void SetFloat (string key, float value) => prefs[key] = value;
	public static void SetString (string key, string value) => prefs[key] = value;
	public static bool HasKey (string key) => prefs.ContainsKey(key);
	public static void DeleteAll () => prefs.Clear();
}

public class Camera : Behaviour { public Color backgroundColor; public float fieldOfView; }
public class AudioClip : Object { }
public class Material : Object { }

// Nothing is drawn.
public class Animator : Behaviour { public void SetFloat (string name, float value) { } }

public class AudioSource : Behaviour {
	public float volume, pitch;
	public AudioClip clip;
	public bool isPlaying;
	public void Play () => isPlaying = true;
	public void Pause () => isPlaying = false;
}

// Forces only set velocities.
public class Rigidbody : Component {
	public bool useGravity;
	public Vector3 velocity;
	/// <summary>
	/// Radius, falloff and mass are ignored: every body gets the full force as velocity.
	/// </summary>
	public void AddExplosionForce (float force, Vector3 at, float radius) => velocity += (transform.position - at).normalized * force;
	public void AddTorque (Vector3 torque) { }
}

public class Mesh : Object {
	public Vector3[] vertices;
	public int[] triangles;
	public Vector2[] uv, uv2;
	public Color[] colors;
	internal NV[] corners, box;
}

public class MeshFilter : Component { public Mesh sharedMesh; }
public class MeshRenderer : Component { public Material material; }
public class Collider : Component { }
public class MeshCollider : Collider { public Mesh sharedMesh; }
public struct RaycastHit { public float distance; public Collider collider; }

public record struct LayerMask (int value) {
	public static implicit operator LayerMask (int value) => new(value);
	public static implicit operator int (LayerMask mask) => mask.value;
}

public static class Physics {
	// Both faces of a triangle count; colliders are taken unturned.
	public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hit, float max, int layerMask = -1) {
		hit = default;
		// Nudged off exact faces and edges.
		var d = direction.normalized.N + new NV(1e-7f);
		foreach (var g in GameObject.scene.Where(g => (layerMask >> g.layer & 1) != 0 && g.activeSelf)) {
			if (g.transform.GetComponent<MeshCollider>() is { sharedMesh: Mesh m } c) {
				var t = m.corners ??= m.triangles.Select(i => m.vertices[i].N).ToArray();
				m.box ??= new[] { t.Aggregate(NV.Min), t.Aggregate(NV.Max) };
				NV o = (origin - g.transform.position).N, a = (m.box[0] - o) / d, b = (m.box[1] - o) / d, near = NV.Min(a, b), far = NV.Max(a, b);
				if (MathF.Max(MathF.Max(MathF.Max(near.X, near.Y), near.Z), 0) > MathF.Min(MathF.Min(MathF.Min(far.X, far.Y), far.Z), max)) {
					continue;
				}
				for (int i = 0; i < t.Length; i += 3) {
					NV e1 = t[i + 1] - t[i], e2 = t[i + 2] - t[i], p = NV.Cross(d, e2), s = o - t[i], q = NV.Cross(s, e1);
					float det = NV.Dot(e1, p), u = NV.Dot(s, p) / det, w = NV.Dot(d, q) / det, k = NV.Dot(e2, q) / det;
					if (u > -1e-4f && w > -1e-4f && u + w < 1.0001f && k > 0 && k < max) {
						(max, hit) = (k, new RaycastHit { distance = k, collider = c });
					}
				}
			}
		}
		return hit.collider != null;
	}
}
