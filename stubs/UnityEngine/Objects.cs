// Plain stand-in for the game engine (UnityEngine), written for this project from what its scripts
// call: objects, components, transforms and scripts, with the engine's rules for them. It draws
// nothing, plays no sound and simulates no physics; Engine.cs is the host side that runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
#pragma warning disable 660, 661
	public class Object
	{
		string objectName;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		// Takes effect at the end of the frame.
		public static void Destroy(Object obj)
		{
			if (obj != null) Engine.pendingDestroys.Add(obj);
		}

		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject;
			if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject copy = Engine.Clone(source);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}
	}
#pragma warning restore 660, 661

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool inScene;

		public string tag = "Untagged";
		public int layer;
		public bool isStatic;
		public bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			inScene = !Engine.buildingAsset;
			transform = (Transform)Attach(typeof(Transform));
			if (inScene) Engine.scene.Add(this);
		}

		public Transform transform { get; private set; }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		internal bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		// The types that [RequireComponent] names come first; Awake runs here on an active object.
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(required.type) == null) AddComponent(required.type);
			Component component = Attach(type);
			if (inScene && activeInHierarchy) Engine.Send(component, "Awake");
			return component;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className) { return AddComponent(Engine.FindType(className)); }

		// Public array, List, string and GUIStyle fields of a script start empty, never null.
		internal Component Attach(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour)
			{
				foreach (var field in type.GetFields())
				{
					Type t = field.FieldType;
					if (field.IsStatic || field.GetValue(component) != null) continue;
					if (t.IsArray) field.SetValue(component, Array.CreateInstance(t.GetElementType(), 0));
					else if (t == typeof(string)) field.SetValue(component, string.Empty);
					else if (t == typeof(GUIStyle) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
						field.SetValue(component, Activator.CreateInstance(t));
				}
			}
			return component;
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }

		// This object's components and those of all below it.
		public T[] GetComponentsInChildren<T>()
		{
			List<T> found = new List<T>(components.OfType<T>());
			foreach (Transform child in transform.children)
				found.AddRange(child.gameObject.GetComponentsInChildren<T>());
			return found.ToArray();
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null); }

		// Calls the method on each script here that has it, of any access.
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (Component component in components.ToArray())
				if (component is MonoBehaviour && component != null)
					received |= Engine.Send(component, methodName, value);
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			return Engine.scene.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.scene.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Transform : Component
	{
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 scale = Vector3.one;
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return scale; } set { scale = value; } }

		// Setting the parent keeps the world position and rotation.
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				SetParent(value);
				position = p;
				rotation = r;
			}
		}

		internal void SetParent(Transform value)
		{
			if ((object)parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = value;
			if ((object)value != null) value.children.Add(this);
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPos + localRot * Vector3.Scale(scale, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			if (parentTransform != null) point = parentTransform.InverseTransformPoint(point);
			Vector3 p = Quaternion.Inverse(localRot) * (point - localPos);
			return new Vector3(p.x / scale.x, p.y / scale.y, p.z / scale.z);
		}

		// Along this transform's own axes.
		public void Translate(float x, float y, float z) { position += rotation * new Vector3(x, y, z); }

		public void Rotate(float x, float y, float z) { localRot = localRot * Quaternion.Euler(x, y, z); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine) { Engine.StartCoroutine(this, routine); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type type;

		public RequireComponent(Type type) { this.type = type; }
	}

	// Waits that many seconds of scaled game time.
	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
