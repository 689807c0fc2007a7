// Stand-in for UnityEngine.GameObject: a named object in the scene with a Transform and components.
// A placeholder object (isPlaceholder) stands in for scene or prefab content that is not here: its
// GetComponent<T> adds a missing T (a 2D collider asked for is a BoxCollider2D, the prefab's box; one
// of the game's own scripts only while it carries none: a unit or map object is the script it has),
// and its Transform's Find/GetChild make missing children.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool selfActive = true;
		internal bool asset;
		internal bool keepOnLoad;

		/// <summary>Not Unity's: marks a blank stand-in for content that is not here (see the top).</summary>
		public bool isPlaceholder;

		public GameObject(string name) : this(name, Engine.creatingAssets) { }

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			this.asset = asset;
			Transform t = new Transform();
			t.go = this;
			components.Add(t);
			if (!asset)
				Engine.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return selfActive; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (!t.go.selfActive)
						return false;
				return true;
			}
		}

		/// <summary>Unity 4's obsolete flag: reads activeInHierarchy, sets like SetActive.</summary>
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (selfActive == value)
				return;
			bool was = activeInHierarchy;
			selfActive = value;
			if (was != activeInHierarchy)
				Engine.ActiveChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			return Engine.AddComponent(this, type, 0);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			if (isPlaceholder && !destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform)
				&& (IsEngineType(type) || !components.Exists(c => c is MonoBehaviour && !IsEngineType(c.GetType()))))
				return AddComponent(type == typeof(Collider2D) ? typeof(BoxCollider2D) : type);
			return null;
		}

		// A type of the engine or its plug-ins, not of the game.
		internal static bool IsEngineType(Type type)
		{
			return type.Assembly == typeof(GameObject).Assembly;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (c is T)
					list.Add((T)(object)c);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			Collect(transform, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !t.go.activeInHierarchy)
				return;
			foreach (Component c in t.go.components)
				if (c is T)
					list.Add((T)(object)c);
			for (int i = 0; i < t.children.Count; i++)
				Collect(t.children[i], includeInactive, list);
		}

		/// <summary>Calls the named method (public or not) on every MonoBehaviour of an active object.</summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			if (activeInHierarchy && !destroyed)
				foreach (Component c in components.ToArray())
					if (c is MonoBehaviour && !c.destroyed)
						received |= Engine.Call(c, methodName, value == null ? null : new object[] { value });
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver on " + name + "!");
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }

		/// <summary>The active object at a path ("Name" anywhere, "A/B" a child B of an A, "/A/B"
		/// from a root A). A path with nothing there gives a placeholder (making the parents); a
		/// path whose object is there but inactive gives null, as in Unity.</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			bool rooted = name.StartsWith("/");
			GameObject found = Engine.FindPath(parts, parts.Length, rooted, false);
			if (found != null)
				return found;
			if (Engine.FindPath(parts, parts.Length, rooted, true) != null)
				return null;
			return MakePath(parts, parts.Length, rooted);
		}

		static GameObject MakePath(string[] parts, int count, bool rooted)
		{
			GameObject go = Engine.FindPath(parts, count, rooted, true);
			if (go != null)
				return go;
			GameObject parent = count > 1 ? MakePath(parts, count - 1, rooted) : null;
			go = new GameObject(parts[count - 1], false);
			go.isPlaceholder = true;
			if (parent != null)
				go.transform.Attach(parent.transform);
			return go;
		}
	}
}
