/*
 * Immutable bundle of a text string with a position and a colour.
 */
using UnityEngine;

using ScottGarland;

public class TextData
{
	public string Text { get; private set; }
	public Vector3 Position { get; private set; }
	public Color Color { get; private set; }

	public TextData(string text, Vector3 position, Color color)
	{
		Text = text;
		Position = position;
		Color = color;
	}
}
