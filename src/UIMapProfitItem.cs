/*
 * Shows an amount under a parent element, either as up to three repeated icons centred side by
 * side, or as one icon followed by formatted text for larger amounts. Work is skipped when the
 * amount is unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using ScottGarland;

public class UIMapProfitItem : MonoBehaviour {
	[SerializeField]
	private tk2dSprite background;

	[SerializeField]
	private List<tk2dSprite> spritesList;

	[SerializeField]
	private tk2dTextMesh amountText;

	private BigInteger _amount;

	private bool _positionSet;

	public void SetPosition(Bounds parentBounds) {
		if (!_positionSet) {
			_positionSet = true;
			// Runs only once; aligns the item's bottom edge with the parent's bottom edge.
			transform.localPosition = new Vector3(0, -parentBounds.extents.y + background.GetBounds().extents.y, transform.localPosition.z);
			amountText.transform.localPosition = new Vector3(spritesList[0].GetBounds().extents.x, amountText.transform.localPosition.y, amountText.transform.localPosition.z);
		}
	}

	public void SetData(BigInteger amount) {
		if (_amount != amount) {
			var intAmount = Utils.ConvertBigIntegerToInt(amount);
			// Amounts above 3 switch to text mode; only the first icon stays visible.
			if (intAmount > 3) {
				for (int i = 1; i < spritesList.Count; ++i) {
					spritesList[i].gameObject.SetActive(false);
				}
				spritesList[0].gameObject.SetActive(true);
				amountText.gameObject.SetActive(true);
				amountText.text = MainManager.Instance.WrapBigInteger(amount);
				// Places the icon just left of the text: text centre x minus half the text width
				// minus half the icon width.
				spritesList[0].transform.localPosition = new Vector3(amountText.transform.localPosition.x - amountText.GetEstimatedMeshBoundsForString(amountText.text).extents.x - spritesList[0].GetBounds().extents.x, spritesList[0].transform.localPosition.y, spritesList[0].transform.localPosition.z);
			} else {
				for (int i = 0; i < spritesList.Count; ++i) {
					spritesList[i].gameObject.SetActive(i < intAmount);
					if (i < intAmount) {
						// Centres the visible icons around x = 0; e.g. with 3 icons of width w the
						// offsets are -w, 0 and w.
						spritesList[i].transform.localPosition = new Vector3((-(((float)intAmount - 1) * 0.5f) + i) * spritesList[i].GetBounds().size.x, spritesList[i].transform.localPosition.y, spritesList[i].transform.localPosition.z);
					}
				}
				amountText.gameObject.SetActive(false);
			}

			_amount = amount;
		}
	}
}
