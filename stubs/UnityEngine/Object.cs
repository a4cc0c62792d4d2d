// UnityEngine.Object: plain stand-in (names, null after Destroy, Instantiate as a copy of serialized fields, DontDestroyOnLoad).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }

		// As in Unity, a destroyed object equals null.
		public static bool operator ==(Object a, Object b)
		{
			if ((object)a == null) return !b;
			if ((object)b == null) return !a;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other == null ? !this : ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Destruction takes effect at once for == null; OnDisable/OnDestroy and removal run at the end of the frame.
		public static void Destroy(Object obj, float t = 0f)
		{
			if (!obj) return;
			if (t > 0f) FrameLoop.DestroyLater(obj, t);
			else FrameLoop.MarkDestroyed(obj, true);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Marks the root even when a child object is given; Unity instead warns that this only
			// works for root GameObjects and leaves the child as it is.
			if (go != null) go.transform.Root.gameObject.dontDestroyOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static Object Instantiate(Object original) { return Clone(original, null); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent); }

		static Object Clone(Object original, Transform parent)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				// Any other object is a shallow MemberwiseClone, so its lists and arrays stay
				// shared with the original; Unity copies the object's serialized data instead.
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(source, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
			}
			root.name = source.name + "(Clone)";
			Transform t = root.transform;
			if (parent != null) t.SetParent(parent, false);
			else
			{
				t.localPosition = source.transform.position;
				t.localRotation = source.transform.rotation;
			}
			FrameLoop.Enter(root);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name, false);
			go.activeSelf = source.activeSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.owner = go;
				if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
			{
				if (child.destroyed) continue;
				Transform childCopy = CopyTree(child.gameObject, map).transform;
				childCopy.parentTransform = go.transform;
				go.transform.children.Add(childCopy);
			}
			return go;
		}

		// Unity copies serialized fields (public or [SerializeField], not [NonSerialized]); auto-property values are copied too.
		static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
		{
			for (Type type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(ft)) continue;
					bool autoProperty = f.Name.StartsWith("<");
					if (!f.IsPublic && !autoProperty && !f.IsDefined(typeof(SerializeField))) continue;
					object value = f.GetValue(source);
					if (value == null || ft.IsValueType || value is string) { }
					else if (value is Object o) value = map.TryGetValue(o, out Object m) ? m : o;
					else if (autoProperty) continue;
					else if (value is Array array)
					{
						Array copy = (Array)array.Clone();
						for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
						value = copy;
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						IList copy = (IList)Activator.CreateInstance(ft);
						foreach (object item in (IList)value) copy.Add(Remap(item, map));
						value = copy;
					}
					else if (ft.IsGenericType || !ft.IsSerializable) continue;
					f.SetValue(target, value);
				}
			}
		}

		static object Remap(object item, Dictionary<Object, Object> map)
		{
			return item is Object o && map.TryGetValue(o, out Object m) ? m : item;
		}
	}
}
