// Stand-in for UnityEngine's objects: GameObject, Component, Transform, MonoBehaviour, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal bool destroyed;

		public virtual string name { get; set; }

		static bool Dead (Object o) => (object)o == null || o.destroyed;
		public static bool operator == (Object a, Object b) => (object)a == (object)b || Dead(a) && Dead(b);
		public static bool operator != (Object a, Object b) => !(a == b);
		public override bool Equals (object o) => o is Object other ? this == other : base.Equals(o);
		public override int GetHashCode () => base.GetHashCode();

		public static T Instantiate<T> (T original, Transform parent) where T : Object => Instantiate(original, parent, true);

		/// <summary>
		/// The rotation is ignored here, while Unity applies it to the copy as well.
		/// </summary>
		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T copy = Instantiate(original, parent, true);
			GameObjectOf(copy).transform.position = position;
			return copy;
		}

		/// <summary>
		/// worldPositionStays is ignored here, whereas Unity uses it to choose between keeping the
		/// world position and keeping the local one under the new parent.
		/// </summary>
		public static T Instantiate<T> (T original, Transform parent, bool worldPositionStays) where T : Object
		{
			GameObject source = GameObjectOf(original);
			GameObject copy = source.Copy(parent);
			copy.name = source.name + "(Clone)";
			if (original is GameObject) return copy as T;
			return (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
		}

		static GameObject GameObjectOf (Object o) => o as GameObject ?? ((Component)o).gameObject;

		/// <summary>
		/// Unity delays destruction until after the current frame and also accepts a component.
		/// Here the object is removed at once, and an argument that is not a GameObject throws an
		/// invalid cast.
		/// </summary>
		public static void Destroy (Object obj)
		{
			GameObject go = (GameObject)obj;
			go.transform.SetParent(null);
			go.Remove();
		}

		public static T FindObjectOfType<T> () where T : Object
		{
			return scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
		}
	}

	public static class Resources
	{
		public static T[] FindObjectsOfTypeAll<T> () where T : Object
		{
			return Object.scene.SelectMany(g => g.components).OfType<T>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public RectTransform transform { get; }
		public string tag = "Untagged";
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject (string name, params Type[] components)
		{
			this.name = name;
			transform = (RectTransform)Attach(new RectTransform());
			foreach (Type t in components) AddComponent(t);
			scene.Add(this);
		}

		/// <summary>
		/// Only the flag changes. Unity also stops the object's coroutines and calls OnEnable or
		/// OnDisable.
		/// </summary>
		public void SetActive (bool value) => activeSelf = value;

		public T AddComponent<T> () where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent (Type type) => Attach((Component)Activator.CreateInstance(type));

		Component Attach (Component c)
		{
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T> () => components.OfType<T>().FirstOrDefault();

		public T GetComponentInChildren<T> (bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInChildren<T> (bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T> (GameObject go, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			found.AddRange(go.components.OfType<T>());
			foreach (Transform child in go.transform.children) Collect(child.gameObject, includeInactive, found);
		}

		internal GameObject Copy (Transform parent)
		{
			var copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
			copy.transform.localScale = transform.localScale;
			copy.transform.position = transform.position;
			foreach (Component c in components.Skip(1)) copy.Attach(c.Clone());
			foreach (Transform child in transform.children.ToArray()) child.gameObject.Copy(copy.transform);
			copy.transform.SetParent(parent);
			return copy;
		}

		internal void Remove ()
		{
			destroyed = true;
			scene.Remove(this);
			foreach (Transform child in transform.children) child.gameObject.Remove();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T> () => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T> (bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T> (bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

		/// <summary>
		/// This is a shallow copy: unlike Unity's Instantiate, references to objects inside the
		/// copied hierarchy are not remapped to the copies.
		/// </summary>
		internal Component Clone () => (Component)MemberwiseClone();
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public Vector3 localScale = Vector3.one;
		public Vector3 position;

		public int childCount => children.Count;
		public Transform GetChild (int index) => children[index];

		public void SetParent (Transform newParent)
		{
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}
	}

	public class RectTransform : Transform { }

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine (IEnumerator routine)
		{
			var coroutine = new Coroutine(routine);
			Host.coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine (IEnumerator routine) => Host.coroutines.RemoveAll(c => c.routine == routine);

		public static void print (object message) => Debug.Log(message);
	}

	public sealed class Coroutine
	{
		internal readonly IEnumerator routine;
		internal bool done;

		internal Coroutine (IEnumerator routine) => this.routine = routine;

		internal bool Ready => !done && !(routine.Current is YieldInstruction y && y.keepWaiting);

		internal void Step ()
		{
			try
			{
				done = !routine.MoveNext();
			} catch (Exception e)
			{
				done = true;
				Debug.LogException(e);
			}
		}
	}

	public class YieldInstruction
	{
		internal virtual bool keepWaiting => false;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		readonly DateTime end;
		/// <summary>
		/// The wait counts real time through DateTime.Now, while Unity counts scaled game time.
		/// </summary>
		public WaitForSeconds (float seconds) => end = DateTime.Now.AddSeconds(seconds);
		internal override bool keepWaiting => DateTime.Now < end;
	}

	public sealed class WaitUntil : YieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil (Func<bool> predicate) => this.predicate = predicate;
		internal override bool keepWaiting => !predicate();
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute (string header) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }
}
