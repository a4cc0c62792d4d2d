// UnityEngine.MonoBehaviour: plain stand-in (messages found by name on the script's type, coroutines run by FrameLoop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		internal bool awoken, started;

		// Searches the script's own classes, private members included, as Unity does.
		static MethodInfo FindMessage(Type type, string message, int parameters)
		{
			(Type, string) key = (type, message);
			MethodInfo found;
			if (messages.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == message && m.GetParameters().Length == parameters) { found = m; break; }
				}
			}
			return messages[key] = found;
		}

		internal void Send(string message, params object[] args)
		{
			MethodInfo m = FindMessage(GetType(), message, args.Length);
			if (m == null) return;
			object result = null;
			FrameLoop.Guard(() => result = m.Invoke(this, args));
			if (result is IEnumerator routine) StartCoroutine(routine);
		}

		internal void Activate()
		{
			if (!awoken)
			{
				awoken = true;
				Send("Awake");
			}
			if (enabledFlag && !destroyed && owner.activeInHierarchy) Send("OnEnable");
		}

		internal void Deactivate()
		{
			if (awoken && enabledFlag) Send("OnDisable");
			StopAllCoroutines();
		}

		internal void EnabledChanged()
		{
			if (!awoken || destroyed || !owner.inScene || !owner.activeInHierarchy) return;
			Send(enabledFlag ? "OnEnable" : "OnDisable");
		}

		// As in Unity, the routine runs at once up to its first yield; an inactive object cannot start one.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (destroyed || !owner.inScene || !owner.activeInHierarchy) return null;
			Coroutine c = new Coroutine(this, routine);
			FrameLoop.coroutines.Add(c);
			c.Advance();
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.finished = true;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in FrameLoop.coroutines)
			{
				if (c.owner == this) c.finished = true;
			}
		}
	}
}
