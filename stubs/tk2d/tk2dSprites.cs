// 2D Toolkit sprites, sprite collections and tk2dSystem: plain stand-in; sprites hold their state and report bounds from a blank placeholder size.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { MiddleCenter, UpperCenter }

	[SerializeField] private tk2dSpriteCollectionData collection;
	[SerializeField] private int _spriteId;
	[SerializeField] private Vector3 _scale = Vector3.one;

	public event Action<tk2dBaseSprite> SpriteChanged;

	public tk2dSpriteCollectionData Collection { get { return collection; } }
	public int spriteId { get { return _spriteId; } }
	public tk2dSpriteDefinition CurrentSprite { get { return collection == null ? null : collection.GetDefinition(_spriteId); } }
	public Color color { get; set; } = Color.white;
	public Vector3 scale { get { return _scale; } set { _scale = value; } }
	public bool FlipX { get { return _scale.x < 0f; } set { _scale.x = Mathf.Abs(_scale.x) * (value ? -1f : 1f); } }

	public void SetSprite(int newSpriteId)
	{
		SetSprite(collection, newSpriteId);
	}

	public bool SetSprite(string spriteName)
	{
		return SetSprite(collection, spriteName);
	}

	// The placeholder collections know every name: an unknown one gets a blank definition.
	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		if (newCollection == null)
		{
			newCollection = tk2dSpriteCollectionData.Blank;
		}
		SetSprite(newCollection, newCollection.GetSpriteIdByName(spriteName));
		return true;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection == null ? tk2dSpriteCollectionData.Blank : newCollection;
		_spriteId = newSpriteId;
		// As in tk2d, the sprite's renderer draws with the material of the sprite's definition.
		Renderer spriteRenderer = GetComponent<Renderer>();
		if (spriteRenderer != null)
		{
			spriteRenderer.sharedMaterial = CurrentSprite.material;
		}
		if (SpriteChanged != null)
		{
			SpriteChanged(this);
		}
	}

	// Size in local units before scale; the blank placeholder sprite is 1x1.
	protected virtual Vector2 Size { get { return new Vector2(1f, 1f); } }
	protected virtual string Pivot { get { return Anchor.MiddleCenter.ToString(); } }

	// Local-space bounds: the placeholder size times scale, placed by the anchor around the pivot.
	public Bounds GetBounds()
	{
		return AnchoredBounds(Pivot, Size, _scale);
	}

	public Bounds GetUntrimmedBounds()
	{
		return GetBounds();
	}

	internal static Bounds AnchoredBounds(string anchor, Vector2 size, Vector3 scale)
	{
		float cx = anchor.EndsWith("Left") ? size.x / 2f : anchor.EndsWith("Right") ? -size.x / 2f : 0f;
		float cy = anchor.StartsWith("Lower") ? size.y / 2f : anchor.StartsWith("Upper") ? -size.y / 2f : 0f;
		return new Bounds(new Vector3(cx * scale.x, cy * scale.y, 0f), new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dClippedSprite : tk2dBaseSprite
{
}

// dimensions are in pixels, 100 to a unit.
public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions { get; set; } = new Vector2(50f, 50f);
	public Anchor anchor { get; set; } = Anchor.MiddleCenter;
	public float borderLeft { get; set; } = 0.2f;
	public float borderRight { get; set; } = 0.2f;

	protected override Vector2 Size { get { return dimensions * 0.01f; } }
	protected override string Pivot { get { return anchor.ToString(); } }
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions { get; set; } = new Vector2(50f, 50f);
	public Anchor anchor { get; set; } = Anchor.MiddleCenter;

	protected override Vector2 Size { get { return dimensions * 0.01f; } }
	protected override string Pivot { get { return anchor.ToString(); } }
}

public class tk2dSpriteDefinition
{
	public string name;
	public Material material;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	private static tk2dSpriteCollectionData blank;
	private readonly List<tk2dSpriteDefinition> definitions = new List<tk2dSpriteDefinition>();
	private Material material;

	// Used by sprites that were given a name before any collection.
	internal static tk2dSpriteCollectionData Blank
	{
		get
		{
			if (blank == null)
			{
				blank = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("Blank");
			}
			return blank;
		}
	}

	public tk2dSpriteDefinition FirstValidDefinition { get { return GetDefinition(0); } }

	public int GetSpriteIdByName(string spriteName)
	{
		int id = definitions.FindIndex(d => d.name == spriteName);
		if (id < 0)
		{
			id = definitions.Count;
			GetDefinition(id).name = spriteName;
		}
		return id;
	}

	internal tk2dSpriteDefinition GetDefinition(int id)
	{
		if (material == null)
		{
			material = new Material((Shader)null);
		}
		while (definitions.Count <= id)
		{
			definitions.Add(new tk2dSpriteDefinition { name = "", material = material });
		}
		return definitions[id];
	}
}

public static class tk2dSystem
{
	public static string CurrentPlatform { get; set; }

	// A blank placeholder asset named as asked: an asset, not a scene object, so scene loads keep it.
	public static T LoadResourceByName<T>(string name) where T : Component
	{
		return new GameObject(name, false).AddComponent<T>();
	}
}
