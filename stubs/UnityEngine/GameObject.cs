// UnityEngine.GameObject: plain stand-in (components, active state with OnEnable/OnDisable, tag, layer).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;
		internal bool dontDestroyOnLoad;
		readonly Transform ownTransform;

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			FrameLoop.objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		// Objects made outside the scene (prefab assets, copies being built) run no messages until they enter it.
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			this.inScene = inScene;
			ownTransform = new Transform();
			ownTransform.owner = this;
			this.components.Add(ownTransform);
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get; internal set; } = true;
		public bool activeInHierarchy { get { return activeSelf && (ownTransform.parentTransform == null || ownTransform.parentTransform.gameObject.activeInHierarchy); } }

		/// <summary>
		/// Compares the strings only, so any tag text is accepted; Unity reports an error when the
		/// tag is not defined in the project.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.owner = this;
			components.Add(c);
			if (c is MonoBehaviour mb && inScene)
			{
				FrameLoop.behaviours.Add(mb);
				if (activeInHierarchy) mb.Activate();
			}
			return c;
		}

		public void SetActive(bool value)
		{
			if (activeSelf == value) return;
			List<KeyValuePair<GameObject, bool>> before = Snapshot();
			activeSelf = value;
			ApplyActivation(before);
		}

		internal List<KeyValuePair<GameObject, bool>> Snapshot()
		{
			List<KeyValuePair<GameObject, bool>> list = new List<KeyValuePair<GameObject, bool>>();
			AddSnapshot(list);
			return list;
		}

		void AddSnapshot(List<KeyValuePair<GameObject, bool>> list)
		{
			list.Add(new KeyValuePair<GameObject, bool>(this, activeInHierarchy));
			foreach (Transform child in ownTransform.children) child.gameObject.AddSnapshot(list);
		}

		// Sends Awake/OnEnable or OnDisable to the behaviours whose object changed activeInHierarchy.
		internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before)
		{
			foreach (KeyValuePair<GameObject, bool> entry in before)
			{
				GameObject go = entry.Key;
				bool now = go.activeInHierarchy;
				if (now == entry.Value || !go.inScene || go.destroyed) continue;
				foreach (Component c in go.components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || c.destroyed) continue;
					if (now) mb.Activate();
					else mb.Deactivate();
				}
			}
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed) return t;
			}
			return default(T);
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> result = new List<T>();
			GetComponentsInChildren(includeInactive, result);
			return result.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			result.Clear();
			Collect(includeInactive, result);
		}

		void Collect<T>(bool includeInactive, List<T> result)
		{
			if (destroyed || (!includeInactive && !activeInHierarchy)) return;
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed) result.Add(t);
			}
			foreach (Transform child in ownTransform.children) child.gameObject.Collect(includeInactive, result);
		}
	}
}
