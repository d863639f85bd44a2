// A plain stand-in for the Unity engine: only the members that the scripts in src/ call, and the player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

public class Object {
	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
		GameObject o = ((Component)original).gameObject, g = new GameObject(o.name) { tag = o.tag };
		g.transform.position = position;
		g.transform.rotation = rotation;
		foreach(Component c in o.components.Skip(1))
		{
			Component n = g.AddComponent(c.GetType());
			foreach(FieldInfo f in c.GetType().GetFields()) f.SetValue(n, f.GetValue(c));
		}
		return g.GetComponent(original.GetType().Name);
	}

	/// <summary>
	/// Removes the object from the scene at once and takes only a GameObject, unlike Unity, which
	/// destroys after the current Update loop and also accepts a component.
	/// </summary>
	public static void Destroy(Object obj) => Application.scene.Remove((GameObject)obj);
}

public class GameObject : Object {
	public string name, tag = "Untagged";
	public readonly Transform transform;
	internal List<Component> components = new List<Component>();
	internal bool started;

	public GameObject(string pName) {
		name = pName;
		transform = (Transform)AddComponent(typeof(Transform));
		Application.scene.Add(this);
	}

	public Component AddComponent(Type type) {
		Component c = (Component)Activator.CreateInstance(type);
		c.gameObject = this;
		components.Add(c);
		return c;
	}

	public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	public Component GetComponent(string type) => components.Find(c => c.GetType().Name == type);

	/// <summary>
	/// A component without the method is skipped silently, unlike Unity, whose SendMessage logs an
	/// error when no receiver is found.
	/// </summary>
	public void SendMessage(string methodName, object value = null) {
		foreach(Component c in components.ToArray())
			c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, value == null ? null : new[] { value });
	}
}

public class Component : Object {
	public GameObject gameObject { get; internal set; }
	public Transform transform => gameObject.transform;
	public string name => gameObject.name;
	public string tag { get => gameObject.tag; set => gameObject.tag = value; }
	public Renderer renderer => gameObject.GetComponent<Renderer>();
	public AudioSource audio => gameObject.GetComponent<AudioSource>();
	public ParticleSystem particleSystem => gameObject.GetComponent<ParticleSystem>();
	public Component GetComponent(string type) => gameObject.GetComponent(type);
	public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
}

public class Transform : Component {
	public Vector3 position;
	public Quaternion rotation;
	public void Translate(float x, float y, float z) => position = new Vector3(position.x + x, position.y + y, position.z + z);
	public void Translate(Vector3 translation) => Translate(translation.x, translation.y, translation.z);
}

public class MonoBehaviour : Component {
	public static void print(object message) => Console.Error.WriteLine(message);
}

public class Collider : Component {}
public class Material { public Color color; }
public class Renderer : Component { public Material material { get; } = new Material(); }
public class AudioSource : Component { public void Play() => Console.Write("\a"); }
public class ParticleSystem : Component { public Color startColor; }
public class GUIText : Component { public string text; }

public struct RaycastHit { public Collider collider; }

public static class Physics {
	// Colliders are unit cubes; of two as near, the first in the scene; none that the ray starts in.
	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) {
		hitInfo = new RaycastHit();
		float best = float.MaxValue;
		foreach(Collider c in Application.scene.Select(g => g.GetComponent<Collider>()).Where(c => c != null))
		{
			Vector3 p = c.transform.position;
			float near = 0, far = distance;
			if(Slab(origin.x - p.x, direction.x, ref near, ref far) && Slab(origin.y - p.y, direction.y, ref near, ref far)
				&& Slab(origin.z - p.z, direction.z, ref near, ref far) && near > 0 && near < best)
			{
				best = near;
				hitInfo.collider = c;
			}
		}
		return hitInfo.collider != null;
	}

	static bool Slab(float offset, float direction, ref float near, ref float far) {
		if(direction == 0) return Math.Abs(offset) < 0.5f;
		float a = (-0.5f - offset) / direction, b = (0.5f - offset) / direction;
		near = Math.Max(near, Math.Min(a, b));
		far = Math.Min(far, Math.Max(a, b));
		return near <= far;
	}
}

public static class Time { public static float time; }

public static class Input {
	public static HashSet<string> buttons = new HashSet<string>();
	public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
	/// <summary>
	/// Same as GetButton in this stub, unlike Unity, where GetButtonDown is true only in the frame
	/// the button went down.
	/// </summary>
	public static bool GetButtonDown(string buttonName) => GetButton(buttonName);
}

public static class Application {
	public static List<Action> levels = new List<Action>();
	public static List<GameObject> scene = new List<GameObject>();

	public static void LoadLevel(int index) {
		scene.Clear();
		levels[index]();
	}

	// The player loop: the host calls it once a frame.
	public static void Frame(float deltaTime) {
		Time.time += deltaTime;
		GameObject[] live = scene.ToArray();
		foreach(GameObject g in live.Where(g => !g.started))
		{
			g.started = true;
			g.SendMessage("Start");
		}
		// FixedUpdate runs exactly once per frame, before Update, unlike Unity, which runs it on a
		// fixed timestep, zero or more times a frame.
		foreach(string method in new[] { "FixedUpdate", "Update" })
			foreach(GameObject g in live)
				if(scene.Contains(g)) g.SendMessage(method);
		Input.buttons.Clear();
	}
}

public static class Mathf { public static int CeilToInt(float f) => (int)Math.Ceiling(f); }

public struct Quaternion {}

public record struct Color(float r, float g, float b) {
	public static Color red => new(1, 0, 0);
	public static Color green => new(0, 1, 0);
	public static Color blue => new(0, 0, 1);
	public static Color yellow => new(1, 1, 0);
	public static Color white => new(1, 1, 1);
	public static Color magenta => new(1, 0, 1);
}

public record struct Vector3(float x, float y, float z) {
	public static Vector3 up => new(0, 1, 0);
	public static Vector3 right => new(1, 0, 0);
	public static Vector3 zero => new(0, 0, 0);
	public static Vector3 operator -(Vector3 v) => new(-v.x, -v.y, -v.z);
	public override string ToString() => $"({x}, {y}, {z})";
	public Vector3 normalized { get {
		float m = (float)Math.Sqrt(x * x + y * y + z * z);
		return m == 0 ? zero : new(x / m, y / m, z / m);
	} }
}

}
