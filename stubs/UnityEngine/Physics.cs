// UnityEngine colliders, Camera, Ray, LayerMask and Physics/Physics2D queries: plain stand-in; colliders hold their shape and report world bounds, queries hit nothing.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		internal static Vector3 WorldScale(Transform t)
		{
			Vector3 s = Vector3.one;
			for (; t != null; t = t.parent) s = Vector3.Scale(s, t.localScale);
			return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		/// <summary>
		/// Ignores rotation: Unity's bounds grow to enclose a rotated box, while here the size is
		/// only scaled by the world scale.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, WorldScale(transform))); } }
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
		protected virtual Vector2 worldSize { get { return Vector2.zero; } }
		public Bounds bounds { get { return new Bounds(transform.TransformPoint(offset), worldSize); } }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1f, 1f);
		protected override Vector2 worldSize { get { return Vector3.Scale(size, Collider.WorldScale(transform)); } }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		protected override Vector2 worldSize
		{
			get { Vector3 s = Collider.WorldScale(transform); float d = 2f * radius * Mathf.Max(s.x, s.y); return new Vector2(d, d); }
		}
	}

	// Queries hit nothing, so a ray carries nothing.
	public struct Ray
	{
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default(RaycastHit); return false; }
		public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }
	}

	public static class Physics2D
	{
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return new Collider2D[0]; }
		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB) { return new Collider2D[0]; }
		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask) { return 0; }
		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask) { return 0; }
	}

	// Unity's built-in layers plus the game's: LEnemies is layer 8 (Constants.Layers.ENEMIES); LHorse takes the next user layer.
	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "LEnemies", "LHorse" };
		public static int NameToLayer(string layerName) { return System.Array.IndexOf(names, layerName); }

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}

	// An orthographic camera looking along +z, its view filling the Screen.
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;

		/// <summary>
		/// Ignores the camera's rotation and projection mode, both of which Unity applies.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unitsPerPixel = 2f * orthographicSize / Screen.height;
			Vector3 p = transform.position;
			return new Vector3(p.x + (position.x - Screen.width / 2f) * unitsPerPixel, p.y + (position.y - Screen.height / 2f) * unitsPerPixel, p.z + position.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray();
		}
	}
}
