// 2D Toolkit tk2dTextMesh and tk2dFontData: plain stand-in; the text mesh holds its state and estimates bounds from a placeholder glyph size.
using System.Linq;
using UnityEngine;

public class tk2dFontData : MonoBehaviour
{
	public float lineHeight = 0.4f;
}

public class tk2dTextMesh : MonoBehaviour
{
	// Placeholder glyph size in units at scale 1.
	private const float GlyphWidth = 0.2f, LineHeight = 0.4f;

	public string text { get; set; } = "";
	public Color color { get; set; } = Color.white;
	public tk2dFontData font { get; set; }
	public TextAnchor anchor { get; set; } = TextAnchor.MiddleCenter;
	public Vector3 scale { get; set; } = Vector3.one;
	public int wordWrapWidth { get; set; }
	public float LineSpacing { get; set; }

	public void Commit()
	{
	}

	// Local-space bounds: longest line × glyph width by line count × line height, times scale, placed by the anchor.
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		string[] lines = (str ?? "").Split('\n');
		Vector2 size = new Vector2(lines.Max(l => l.Length) * GlyphWidth, lines.Length * LineHeight);
		return tk2dBaseSprite.AnchoredBounds(anchor.ToString(), size, scale);
	}
}
