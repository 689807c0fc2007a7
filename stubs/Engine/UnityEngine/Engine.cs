// Stand-in for the Unity player loop (not a Unity type): the static Engine drives frames for the
// Player program and the tests. One Frame(): Start on behaviours not started yet, Update, coroutine
// steps, LateUpdate, FixedUpdate (once per Time.fixedDeltaTime of game time passed), end-of-frame
// coroutines, pending destroys, then a pending scene load. Messages (Awake, Start, Update, OnEnable,
// OnDestroy, ...) are found by name like Unity does, private ones too. It also holds Instantiate,
// Destroy, scene loading and the placeholder filling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		internal static string pendingScene;
		internal static bool creatingAssets;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrameAt = -1;

		/// <summary>How many placeholder objects a room holds per array field.</summary>
		public const int PlaceholderArrayLength = 4;

		/// <summary>The live GameObjects of the scene (not prefabs), in creation order.</summary>
		public static IList<GameObject> Objects
		{
			get { return objects.Where(o => !o.destroyed).ToList(); }
		}

		/// <summary>Destroys everything (DontDestroyOnLoad objects too, with OnDisable/OnDestroy),
		/// and clears pending destroys, the pending scene load, coroutines, input, the open
		/// keyboard, the Resources cache and the clock.</summary>
		public static void Reset()
		{
			pendingScene = null;
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null)
					DestroyNow(g);
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			Resources.cache.Clear();
			Input.Clear();
			TouchScreenKeyboard.current = null;
			Application.isQuitting = false;
			Application.levelName = "";
			Time.Reset();
			lastFrameAt = -1;
		}

		/// <summary>Runs one frame.</summary>
		public static void Frame()
		{
			double now = clock.Elapsed.TotalSeconds;
			Time.Advance(lastFrameAt < 0 ? 1f / 60f : (float)(now - lastFrameAt));
			lastFrameAt = now;
			Input.NextFrame();

			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (!mb.started && mb.awoken && Runs(mb))
					{
						any = mb.started = true;
						Call(mb, "Start", null);
					}
				if (!any)
					break;
			}
			Send("Update");
			StepCoroutines(false);
			Send("LateUpdate");
			while (Time.NextFixedStep())
				Send("FixedUpdate");
			StepCoroutines(true);

			try
			{
				foreach (KeyValuePair<Object, float> d in pendingDestroys.ToArray())
					if (d.Value <= Time.time)
					{
						pendingDestroys.Remove(d);
						DestroyNow(d.Key);
					}
				if (pendingScene != null)
					LoadScene();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			objects.RemoveAll(o => o.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		/// <summary>Runs frames in real time, about 60 a second, for the given seconds (stops early
		/// once Application.Quit was called).</summary>
		public static void Run(float seconds)
		{
			RunUntil(() => false, seconds);
		}

		/// <summary>Runs frames in real time until cond holds (true) or the timeout passes (false).</summary>
		public static bool RunUntil(Func<bool> cond, float timeoutSeconds)
		{
			Stopwatch sw = Stopwatch.StartNew();
			for (int n = 1; ; n++)
			{
				if (cond())
					return true;
				if (sw.Elapsed.TotalSeconds >= timeoutSeconds || Application.isQuitting)
					return false;
				Frame();
				// Until the next frame is due, or the end: a sleep rounded up, so no frames come in a burst.
				double wait = Math.Min(n / 60.0, timeoutSeconds) - sw.Elapsed.TotalSeconds;
				if (wait > 0)
					Thread.Sleep((int)Math.Ceiling(wait * 1000));
				else if (wait < -0.25)
					n = (int)(sw.Elapsed.TotalSeconds * 60);
			}
		}

		static void Send(string method)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.awoken && mb.started && Runs(mb))
					Call(mb, method, null);
		}

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabled && mb.go.activeInHierarchy;
		}

		// ---- messages ----

		static MethodInfo Method(Type type, string name, int argc)
		{
			string key = type.FullName + ":" + name + ":" + argc;
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
				return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition)
					{
						int n = m.GetParameters().Length;
						if (n == argc)
						{
							found = m;
							break;
						}
						if (n == 0 && found == null)
							found = m;
					}
			methods[key] = found;
			return found;
		}

		/// <summary>Calls the named method if the object has it; false when it has none. An
		/// exception is printed and the loop goes on; a returned IEnumerator runs as a coroutine.</summary>
		internal static bool Call(Component c, string name, object[] args)
		{
			MethodInfo m = Method(c.GetType(), name, args == null ? 0 : args.Length);
			if (m == null)
				return false;
			object r = Invoke(c, m, args);
			if (r is IEnumerator && c is MonoBehaviour)
				StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
			return true;
		}

		static object Invoke(Component c, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// ---- components and activation ----

		internal static Component AddComponent(GameObject g, Type type, int depth, bool fill = false)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
				throw new ArgumentException("Cannot add a " + type.Name + " component");
			Component c = NewComponent(type);
			c.go = g;
			g.components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !g.asset)
				behaviours.Add(mb);
			if (fill || g.isPlaceholder)
				FillPlaceholders(c, depth);
			if (mb != null && !g.asset && g.activeInHierarchy)
				Wake(mb);
			return c;
		}

		/// <summary>A new component; when its constructor throws, the error is printed and the
		/// component is made without it, as Unity keeps a component whose initializer failed.</summary>
		static Component NewComponent(Type type)
		{
			try
			{
				return (Component)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			}
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake", null);
			}
			if (mb.enabled && !mb.destroyed && mb.go.activeInHierarchy)
				Call(mb, "OnEnable", null);
		}

		static IEnumerable<GameObject> Tree(GameObject g)
		{
			yield return g;
			for (int i = 0; i < g.transform.children.Count; i++)
				foreach (GameObject c in Tree(g.transform.children[i].go))
					yield return c;
		}

		/// <summary>g's activeInHierarchy turned on or off: Awake/OnEnable or OnDisable (and the end
		/// of the coroutines) on the behaviours beneath it that follow it.</summary>
		internal static void ActiveChanged(GameObject g, bool nowActive)
		{
			if (g.asset)
				return;
			foreach (GameObject o in Tree(g).ToArray())
			{
				if (o.activeInHierarchy != nowActive)
					continue;
				foreach (Component c in o.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed)
						continue;
					if (nowActive)
						Wake(mb);
					else
					{
						StopCoroutines(mb);
						if (mb.awoken && mb.enabled)
							Call(mb, "OnDisable", null);
					}
				}
			}
		}

		// ---- destroying ----

		internal static void QueueDestroy(Object obj, float t)
		{
			if (!Object.IsNull(obj))
				pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
				return;
			GameObject g = obj as GameObject;
			if (g == null)
			{
				Component c = obj as Component;
				if (c is Transform)
				{
					Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
					return;
				}
				if (c != null)
				{
					EndBehaviour(c as MonoBehaviour);
					c.go.components.Remove(c);
				}
				obj.destroyed = true;
				return;
			}
			GameObject[] tree = Tree(g).ToArray();
			foreach (GameObject o in tree)
				foreach (Component c in o.components.ToArray())
					EndBehaviour(c as MonoBehaviour);
			g.transform.Attach(null);
			foreach (GameObject o in tree)
			{
				o.destroyed = true;
				foreach (Component c in o.components)
					c.destroyed = true;
			}
		}

		static void EndBehaviour(MonoBehaviour mb)
		{
			if (mb == null || mb.destroyed || !mb.awoken || mb.go.asset)
				return;
			StopCoroutines(mb);
			if (mb.enabled && mb.go.activeInHierarchy)
				Call(mb, "OnDisable", null);
			Call(mb, "OnDestroy", null);
			mb.destroyed = true;
		}

		// ---- finding ----

		/// <summary>The first scene object whose last `count` path parts match (rooted: the first
		/// part is a root); active ones only unless includeInactive.</summary>
		internal static GameObject FindPath(string[] parts, int count, bool rooted, bool includeInactive)
		{
			foreach (GameObject g in objects)
			{
				if (g.destroyed || g.name != parts[count - 1] || (!includeInactive && !g.activeInHierarchy))
					continue;
				Transform t = g.transform;
				int i = count - 2;
				for (; i >= 0; i--)
				{
					t = t.parent;
					if (t == null || t.name != parts[i])
						break;
				}
				if (i < 0 && (!rooted || t.parent == null))
					return g;
			}
			return null;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				return null;
			if (owner.destroyed || !owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner == (object)owner)
					c.done = true;
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || (c.waitOn is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && c.lastFrame == Time.frameCount))
					continue;
				object w = c.waitOn;
				if (w is WaitForSeconds && Time.time < c.resumeAt)
					continue;
				if (w is WWW && !((WWW)w).isDone)
					continue;
				if (w is Coroutine && !((Coroutine)w).done)
					continue;
				Step(c);
			}
		}

		static void Step(Coroutine c)
		{
			c.lastFrame = Time.frameCount;
			bool more = false;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			if (!more || c.done)
			{
				c.done = true;
				return;
			}
			object w = c.routine.Current;
			if (w is IEnumerator)
				w = StartCoroutine(c.owner, (IEnumerator)w);
			if (w is WaitForSeconds)
				c.resumeAt = Time.time + ((WaitForSeconds)w).seconds;
			c.waitOn = w;
		}

		// ---- scenes ----

		static void LoadScene()
		{
			string scene = pendingScene;
			pendingScene = null;
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad)
					DestroyNow(g);
			pendingDestroys.RemoveAll(d => Object.IsNull(d.Key));
			Application.levelName = scene;
			string typeName = scene.ToLowerInvariant() + "_sceneMaker";
			Type type = FindType(typeName);
			// A real object (GetComponent of another scene's maker is null), its fields filled.
			GameObject maker = new GameObject("SceneMaker", false);
			if (type == null)
				Debug.LogError("Scene '" + scene + "': no scene maker class " + typeName);
			else
				SceneContent.Build(scene, AddComponent(maker, type, 0, true));
		}

		internal static Type FindType(string name)
		{
			List<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
			Assembly entry = Assembly.GetEntryAssembly();
			if (entry != null)
				foreach (AssemblyName r in entry.GetReferencedAssemblies())
					try
					{
						assemblies.Add(Assembly.Load(r));
					}
					catch (Exception)
					{
					}
			foreach (Assembly a in assemblies)
			{
				if (a.IsDynamic)
					continue;
				Type t = a.GetType(name, false);
				if (t != null && typeof(MonoBehaviour).IsAssignableFrom(t))
					return t;
			}
			return null;
		}

		// ---- serialized fields: placeholders and copies ----

		/// <summary>The fields Unity would serialize: public or [SerializeField], not static,
		/// readonly or [NonSerialized], from the type up to Component.</summary>
		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] found;
			if (fields.TryGetValue(type, out found))
				return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
						list.Add(f);
			return fields[type] = list.ToArray();
		}

		static readonly List<Type> filling = new List<Type>();

		// A field of one of the game's own scripts is a link its code makes at run time (a unit's
		// bush, the scene maker's own unit): no placeholder stands in for it; one of the scene
		// maker's type is the scene object's link to the scene's maker.
		static bool IsSceneRef(Type t)
		{
			return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && GameObject.IsEngineType(t));
		}

		/// <summary>Each serialized field of c left null (GameObject, Transform, an engine or plug-in
		/// Component type, or an array or List of those) gets a placeholder child named after it; an
		/// array or List gets four. A type already being filled further up is left null, so cycles
		/// end.</summary>
		static void FillPlaceholders(Component c, int depth)
		{
			if (depth > 8 || filling.Contains(c.GetType()))
				return;
			filling.Add(c.GetType());
			try
			{
				foreach (FieldInfo f in SerializedFields(c.GetType()))
				{
					Type ft = f.FieldType;
					Type et = ft.IsArray ? ft.GetElementType()
						: ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
					object value = f.GetValue(c);
					if (et == null && IsSceneRef(ft) && Object.IsNull(value as Object) && !filling.Contains(ft))
						f.SetValue(c, MakePlaceholder(c.go, f.Name, ft, depth, f));
					else if (Object.IsNull(value as Object) && typeof(MonoBehaviour).IsAssignableFrom(ft) && SceneMaker() is Component maker && ft.IsInstanceOfType(maker))
						f.SetValue(c, maker);	// a scene object's link to the scene's maker
					else if (et != null && value == null && IsSceneRef(et) && !filling.Contains(et))
					{
						IList list = ft.IsArray ? (IList)Array.CreateInstance(et, PlaceholderArrayLength) : (IList)Activator.CreateInstance(ft);
						for (int i = 0; i < PlaceholderArrayLength; i++)
						{
							Object p = MakePlaceholder(c.go, f.Name + i, et, depth, f);
							if (ft.IsArray)
								list[i] = p;
							else
								list.Add(p);
						}
						f.SetValue(c, list);
					}
				}
			}
			finally
			{
				filling.Remove(c.GetType());
			}
		}

		static HashSet<FieldInfo> toggled;

		/// <summary>Whether the game's code calls SetActive on this GameObject field (field.SetActive(x)
		/// or field.gameObject.SetActive(x), x a constant, local or argument) or keeps it in a local,
		/// read from its IL.</summary>
		static bool Toggled(FieldInfo field)
		{
			if (toggled == null)
			{
				toggled = new HashSet<FieldInfo>();
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				if (!a.IsDynamic && Array.Exists(a.GetReferencedAssemblies(), r => r.Name == typeof(Engine).Assembly.GetName().Name))
				foreach (Type t in a.GetTypes())
					foreach (MethodBase m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						byte[] il = m.GetMethodBody() == null ? null : m.GetMethodBody().GetILAsByteArray();
						for (int i = 0; il != null && i + 12 < il.Length; i++)
						{
							FieldInfo f = il[i] == 0x7B ? Resolve(m, il, i + 1, (mod, tok) => mod.ResolveField(tok)) as FieldInfo : null;
							if (f == null || f.FieldType != typeof(GameObject))
								continue;
							int j = i + 5;
							if (il[j] >= 0x0A && il[j] <= 0x0D || il[j] == 0x13)
								toggled.Add(f);	// kept in a local, which may show it
							if (il[j] == 0x6F && Resolve(m, il, j + 1, (mod, tok) => mod.ResolveMethod(tok)) is MethodBase g && g.Name == "get_gameObject")
								j += 5;
							j += il[j] == 0x11 || il[j] == 0x0E ? 2 : il[j] >= 0x02 && il[j] <= 0x09 || il[j] == 0x16 || il[j] == 0x17 ? 1 : 99;
							if (j + 5 <= il.Length && il[j] == 0x6F && Resolve(m, il, j + 1, (mod, tok) => mod.ResolveMethod(tok)) is MethodBase set && set.Name == "SetActive")
								toggled.Add(f);
						}
					}
			}
			return field == null || toggled.Contains(field);
		}

		static MemberInfo Resolve(MethodBase m, byte[] il, int at, Func<Module, int, MemberInfo> resolve)
		{
			try
			{
				return resolve(m.Module, BitConverter.ToInt32(il, at));
			}
			catch (Exception)
			{
				return null;
			}
		}

		static Component SceneMaker()
		{
			foreach (GameObject g in objects)
				if (!g.destroyed && g.name == "SceneMaker" && g.transform.parent == null)
					foreach (Component c in g.components)
						if (c is MonoBehaviour && c.GetType().Name.EndsWith("_sceneMaker"))
							return c;
			return null;
		}

		static Object MakePlaceholder(GameObject parent, string name, Type type, int depth, FieldInfo field)
		{
			// Under a placeholder parent of its own, as a scene's widget sits in its panel or button.
			GameObject holder = new GameObject(name, parent.asset);
			holder.isPlaceholder = true;
			holder.transform.Attach(parent.transform);
			GameObject g = new GameObject(name, parent.asset);
			g.isPlaceholder = true;
			g.transform.Attach(holder.transform);
			// A GameObject field stands for a panel or dialog, which a scene keeps hidden until the code
			// shows it; one the code never shows or hides (a notice board it only moves) is shown.
			if (type == typeof(GameObject))
			{
				g.selfActive = !Toggled(field);
				return g;
			}
			if (type == typeof(Transform))
				return g.transform;
			return AddComponent(g, type, depth + 1);
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (src == null)
			{
				Object o = original.ShallowCopy();
				o.name = original.name + "(Clone)";
				return o;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(src, null, map);
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Key is Component && !(kv.Key is Transform))
					foreach (FieldInfo f in SerializedFields(kv.Key.GetType()))
					{
						object v = CopyValue(f.GetValue(kv.Key), f.FieldType, map, 0);
						if (v != Skip)
							f.SetValue(kv.Value, v);
					}
			copy.name = src.name + "(Clone)";
			// A placeholder used as a prefab stands for a prefab asset, which is active.
			if (src.isPlaceholder)
				copy.selfActive = true;
			copy.transform.position = position ?? src.transform.position;
			copy.transform.rotation = rotation ?? src.transform.rotation;
			if (copy.activeInHierarchy)
				ActiveChanged(copy, true);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name, creatingAssets);
			g.isPlaceholder = src.isPlaceholder;
			g.selfActive = src.selfActive;
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			g.transform.Attach(parent);
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component n = NewComponent(c.GetType());
				n.go = g;
				g.components.Add(n);
				map[c] = n;
				if (n is MonoBehaviour && !g.asset)
					behaviours.Add((MonoBehaviour)n);
			}
			foreach (Transform t in src.transform.children.ToArray())
				if (!t.go.destroyed)
					CopyTree(t.go, g.transform, map);
			return g;
		}

		static readonly object Skip = new object();

		/// <summary>A copy of a serialized value: references into the copied hierarchy go to the
		/// copies, arrays and Lists are copied, [Serializable] classes deeply; others are Skip.</summary>
		static object CopyValue(object v, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (v == null)
				return type.IsValueType ? Skip : null;
			if (v is Object)
			{
				Object copy;
				return map.TryGetValue((Object)v, out copy) ? copy : v;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string)
				return v;
			if (depth > 8 || v is Delegate)
				return Skip;
			if (t.IsArray)
			{
				Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e = CopyValue(a.GetValue(i), t.GetElementType(), map, depth + 1);
					if (e != Skip)
						n.SetValue(e, i);
				}
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
				{
					object ce = CopyValue(e, t.GetGenericArguments()[0], map, depth + 1);
					n.Add(ce == Skip ? null : ce);
				}
				return n;
			}
			if (!t.IsDefined(typeof(SerializableAttribute), false) || (t.Namespace ?? "").StartsWith("System"))
				return Skip;
			object obj = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			foreach (FieldInfo f in SerializedFields(t))
			{
				object e = CopyValue(f.GetValue(v), f.FieldType, map, depth + 1);
				if (e != Skip)
					f.SetValue(obj, e);
			}
			return obj;
		}
	}
}
