// UnityEngine.SceneManagement: plain stand-in. Scenes are not written: a load creates nothing, it records the index and, as Unity does, destroys the objects not kept by DontDestroyOnLoad.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in FrameLoop.objects)
			{
				if (!go.destroyed && !go.dontDestroyOnLoad && go.transform.parentTransform == null) roots.Add(go);
			}
			return roots.ToArray();
		}
	}

	public static class SceneManager
	{
		static readonly List<KeyValuePair<int, AsyncOperation>> pending = new List<KeyValuePair<int, AsyncOperation>>();
		static Scene active;

		public static Scene GetActiveScene() { return active; }

		// Completes on the next frame step.
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			AsyncOperation op = new AsyncOperation();
			pending.Add(new KeyValuePair<int, AsyncOperation>(sceneBuildIndex, op));
			return op;
		}

		internal static void CompleteLoads()
		{
			foreach (KeyValuePair<int, AsyncOperation> load in pending.ToArray())
			{
				if (!load.Value.allowSceneActivation) continue;
				pending.Remove(load);
				foreach (GameObject go in active.GetRootGameObjects()) Object.Destroy(go);
				active.buildIndex = load.Key;
				Time.levelLoadTime = Time.time;
				load.Value.isDone = true;
			}
		}

		internal static void Reset()
		{
			pending.Clear();
			active = new Scene();
		}
	}
}
