// The frame loop Unity runs itself (not a Unity member; the host steps it): plain stand-in.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class FrameLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> doomed = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> timed = new List<KeyValuePair<Object, float>>();

		// Exceptions thrown by messages and coroutines; as in Unity they are logged and the frame goes on.
		public static readonly List<Exception> Errors = new List<Exception>();

		// One frame: time, scene loads, Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destruction.
		public static void Step(float deltaTime)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = deltaTime;
			Time.unscaledTime += deltaTime;
			Time.deltaTime = Math.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
			Time.time += Time.deltaTime;
			SceneManager.CompleteLoads();
			for (int i = 0; i < behaviours.Count; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (b.started || !b.awoken || !b.isActiveAndEnabled) continue;
				b.started = true;
				b.Send("Start");
			}
			// Only Update and LateUpdate are sent each frame here; Unity's own loop also sends
			// FixedUpdate and OnGUI, which no script receives in this stub.
			Send("Update");
			RunCoroutines(false);
			Send("LateUpdate");
			RunCoroutines(true);
			foreach (KeyValuePair<Object, float> entry in timed.ToArray())
			{
				if (Time.time < entry.Value) continue;
				timed.Remove(entry);
				Object.Destroy(entry.Key);
			}
			while (doomed.Count > 0)
			{
				Object[] batch = doomed.ToArray();
				doomed.Clear();
				foreach (Object obj in batch) TearDown(obj);
			}
			coroutines.RemoveAll(c => c.finished);
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.awoken && !b.destroyed && b.gameObject.activeInHierarchy) b.Send("OnApplicationPause", paused);
			}
		}

		// For tests: every object is destroyed without messages, time and scene start over, and no purchase is marked.
		public static void Reset()
		{
			foreach (GameObject go in objects) MarkDestroyed(go, false);
			foreach (Coroutine c in coroutines) c.finished = true;
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			doomed.Clear();
			timed.Clear();
			Errors.Clear();
			VoxelBusters.NativePlugins.Billing._purchasedIDs.Clear();
			Time.timeScale = 1f;
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.levelLoadTime = 0f;
			Time.frameCount = 0;
			SceneManager.Reset();
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.started && b.isActiveAndEnabled) b.Send(message);
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.owner.destroyed) c.finished = true;
				if (c.Ready(endOfFrame)) c.Advance();
			}
		}

		internal static bool Guard(Action action)
		{
			try
			{
				action();
				return true;
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				Errors.Add(e);
				Console.Error.WriteLine(e);
				return false;
			}
		}

		internal static void DestroyLater(Object obj, float delay)
		{
			timed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void MarkDestroyed(Object obj, bool queue)
		{
			obj.destroyed = true;
			if (obj is GameObject go)
			{
				foreach (Component c in go.components) c.destroyed = true;
				foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject, false);
			}
			if (queue && (obj is GameObject || obj is Component)) doomed.Add(obj);
		}

		// Sends OnDisable/OnDestroy and takes the object out of the hierarchy and the loop.
		internal static void TearDown(Object obj)
		{
			if (obj is GameObject go)
			{
				TearDownTree(go, go.inScene && go.activeInHierarchy);
				go.transform.parentTransform?.children.Remove(go.transform);
				go.transform.parentTransform = null;
			}
			else if (obj is Component c && c.owner != null)
			{
				TearDownComponent(c, c.owner.inScene && c.owner.activeInHierarchy);
				c.owner.components.Remove(c);
			}
		}

		static void TearDownTree(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToArray()) TearDownComponent(c, active);
			foreach (Transform child in go.transform.children.ToArray()) TearDownTree(child.gameObject, active && child.gameObject.activeSelf);
			objects.Remove(go);
		}

		static void TearDownComponent(Component c, bool active)
		{
			if (!(c is MonoBehaviour mb)) return;
			if (mb.awoken && mb.owner.inScene)
			{
				if (active && mb.enabledFlag) mb.Send("OnDisable");
				mb.Send("OnDestroy");
			}
			mb.awoken = false;
			mb.StopAllCoroutines();
			behaviours.Remove(mb);
		}

		// Brings a copy built outside the scene (Instantiate) into it: registers it, then Awake/OnEnable where active.
		internal static void Enter(GameObject root)
		{
			List<KeyValuePair<GameObject, bool>> tree = root.Snapshot();
			foreach (KeyValuePair<GameObject, bool> entry in tree)
			{
				entry.Key.inScene = true;
				objects.Add(entry.Key);
				foreach (Component c in entry.Key.components)
				{
					if (c is MonoBehaviour mb) behaviours.Add(mb);
				}
			}
			foreach (KeyValuePair<GameObject, bool> entry in tree)
			{
				if (!entry.Key.activeInHierarchy || entry.Key.destroyed) continue;
				foreach (Component c in entry.Key.components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.destroyed) mb.Activate();
				}
			}
		}
	}
}
