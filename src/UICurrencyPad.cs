/*
 * Shows an amount beside a currency icon; the text comes in already formatted, and the
 * background's bounds give the pad's size for placing it on screen.
 */
using UnityEngine;

public class UICurrencyPad : MonoBehaviour
{
	[SerializeField] private tk2dSlicedSprite backgroundSprite;
	[SerializeField] private tk2dSprite currencySprite;
	[SerializeField] private tk2dTextMesh amountText;

	public void SetText(string text)
	{
		amountText.text = text;
	}

	// Where currency flying into this pad ends its flight.
	public Vector3 GetSpritePosition()
	{
		return currencySprite.transform.position;
	}

	public Bounds GetBounds()
	{
		return backgroundSprite.GetBounds();
	}
}
