using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// The tutorial layer over the top overlay's fade: lifts the transforms the step is about in front of
// the fade (so they stay visible and touchable), points an arrow at them and shows the step's text.
// Game time is stopped while a tutorial is shown, so every tween here runs in real time.
public class TutorialOverlay : MonoBehaviour
{
	[SerializeField] private Transform arrow;
	[SerializeField] private tk2dSprite arrowSprite;
	[SerializeField] private Transform secondArrow;
	[SerializeField] private tk2dSprite tapHandSprite;
	[SerializeField] private Transform textContainer;
	[SerializeField] private tk2dSlicedSprite textBackground;
	[SerializeField] private tk2dTextMesh text;
	[SerializeField] private tk2dUIItem skipButton;

	private Dictionary<Transform, float> highlightedTransformsZDictionary = new Dictionary<Transform, float>();

	public event Action OnSkip;

	private void DispatchOnSkip()
	{
		if (OnSkip != null)
		{
			OnSkip();
		}
	}

	public void Init()
	{
		skipButton.OnClick += DispatchOnSkip;
		ResetData();
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	// The skip button slides in from the right edge unless shown instantly.
	public void ShowSkip(bool instant)
	{
		DOTween.Kill(skipButton.transform);
		skipButton.gameObject.SetActive(true);
		float targetX = MainManager.Instance.GlobalCameraRect.xMax - skipButton.GetComponent<Collider>().bounds.extents.x - Constants.UI.UIScreenOffset;
		if (instant)
		{
			skipButton.transform.position = new Vector3(targetX, skipButton.transform.position.y, skipButton.transform.position.z);
		}
		else
		{
			skipButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax + skipButton.GetComponent<Collider>().bounds.size.x, skipButton.transform.position.y, skipButton.transform.position.z);
			skipButton.transform.DOMoveX(targetX, 0.25f).SetEase(Ease.OutQuad).SetUpdate(true);
		}
	}

	public void HideSkip()
	{
		DOTween.Kill(skipButton.transform);
		skipButton.gameObject.SetActive(false);
	}

	// Puts the lifted transforms back at their own depth and clears the arrows and text.
	public void ResetData()
	{
		foreach (var pair in highlightedTransformsZDictionary)
		{
			if (pair.Key != null)
			{
				pair.Key.position = new Vector3(pair.Key.position.x, pair.Key.position.y, pair.Value);
			}
		}
		highlightedTransformsZDictionary.Clear();
		DOTween.Kill(arrowSprite.transform);
		DOTween.Kill(tapHandSprite.transform);
		arrow.gameObject.SetActive(false);
		secondArrow.gameObject.SetActive(false);
		tapHandSprite.gameObject.SetActive(false);
		textContainer.gameObject.SetActive(false);
	}

	// Positions are relative to the first highlighted transform (to the overlay when there is none).
	// The arrow is shown when a target or an offset is given; a tap hand when tapHandPosition (world)
	// is not zero. The text is the step's own entry ("Tutorial" + type), filled with textParams.
	public void SetData(Constants.Gameplay.TutorialTypes type, List<Transform> highlightedTransforms = null, Vector3 arrowLocalPosition = default(Vector3), Vector3? secondArrowLocalPosition = null, float arrowAngle = 0f, bool flipArrow = false, Vector3 textLocalPosition = default(Vector3), TextAnchor textAnchor = TextAnchor.MiddleCenter, Vector3 tapHandPosition = default(Vector3), string[] textParams = null)
	{
		ResetData();
		Vector3 origin = transform.position;
		if (highlightedTransforms != null && highlightedTransforms.Count > 0)
		{
			origin = highlightedTransforms[0].position;
			foreach (Transform target in highlightedTransforms)
			{
				if (!highlightedTransformsZDictionary.ContainsKey(target))
				{
					highlightedTransformsZDictionary.Add(target, target.position.z);
					target.position = new Vector3(target.position.x, target.position.y, transform.position.z - 1f);
				}
			}
		}

		if ((highlightedTransforms != null && highlightedTransforms.Count > 0) || arrowLocalPosition != Vector3.zero)
		{
			PlaceArrow(arrow, origin + arrowLocalPosition, arrowAngle, flipArrow);
			arrowSprite.transform.localPosition = Vector3.zero;
			arrowSprite.transform.DOLocalMoveY(-0.25f, 0.4f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
		}
		if (secondArrowLocalPosition.HasValue)
		{
			PlaceArrow(secondArrow, origin + secondArrowLocalPosition.Value, arrowAngle, flipArrow);
		}
		if (tapHandPosition != Vector3.zero)
		{
			tapHandSprite.gameObject.SetActive(true);
			tapHandSprite.transform.position = new Vector3(tapHandPosition.x, tapHandPosition.y, transform.position.z - 2f);
			tapHandSprite.transform.localScale = Vector3.one;
			tapHandSprite.transform.DOScale(Vector3.one * 0.85f, 0.3f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
		}

		// The Wait step only holds the screen; it has no text.
		if (type != Constants.Gameplay.TutorialTypes.Wait)
		{
			string message = MainManager.Instance.GlobalLocalization.GetStringEntry("Tutorial" + type);
			if (textParams != null && textParams.Length > 0)
			{
				message = string.Format(message, (object[])textParams);
			}
			textContainer.gameObject.SetActive(true);
			text.anchor = textAnchor;
			text.text = message;
			text.Commit();
			Bounds textBounds = text.GetEstimatedMeshBoundsForString(message);
			textBackground.dimensions = new Vector2((textBounds.size.x + 2f * Constants.UI.UIScreenOffset) * 100f, (textBounds.size.y + 2f * Constants.UI.UIScreenOffset) * 100f);
			textBackground.transform.localPosition = new Vector3(textBounds.center.x, textBounds.center.y, textBackground.transform.localPosition.z);
			textContainer.position = new Vector3(origin.x + textLocalPosition.x, origin.y + textLocalPosition.y, transform.position.z - 1f);
		}
	}

	private void PlaceArrow(Transform target, Vector3 position, float angle, bool flip)
	{
		target.gameObject.SetActive(true);
		target.position = new Vector3(position.x, position.y, transform.position.z - 2f);
		target.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		target.localScale = new Vector3(flip ? -1f : 1f, 1f, 1f);
	}
}
