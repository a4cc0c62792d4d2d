// UnityEngine renderers, Material, Shader, Texture2D and Sprite: plain stand-in holding the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
	}

	public class Material : Object
	{
		Dictionary<string, float> floats;
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			if (source.floats != null) floats = new Dictionary<string, float>(source.floats);
		}
		public void SetFloat(string name, float value) { (floats ??= new Dictionary<string, float>())[name] = value; }
	}

	public class Renderer : Component
	{
		Material instance;
		public Material sharedMaterial { get; set; }

		// As in Unity, reading material gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (instance == null || !ReferenceEquals(instance, sharedMaterial))
				{
					instance = sharedMaterial == null ? null : new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
					sharedMaterial = instance;
				}
				return instance;
			}
			set { sharedMaterial = instance = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public enum SpriteMeshType { FullRect }

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		/// <summary>
		/// Keeps only the texture; rect, pivot, pixels per unit, extrusion and mesh type are
		/// ignored, while Unity builds the sprite from them.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return new Sprite { texture = texture };
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}
}
