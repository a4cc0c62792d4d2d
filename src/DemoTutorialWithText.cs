/*
 * Show places the hand and the text at the given world x and y, keeping each one's own depth. It
 * then starts an endless yo-yo nudge along the direction the hand points, and Hide stops that
 * nudge. isShown turns repeated non-instant calls into no-ops. Each fade tween is tagged with this
 * object, so a later Show or Hide kills a running fade before starting its own.
 */
using DG.Tweening;
using UnityEngine;

// The demo's pointing hand with a line of text beside it; it fades in and out unless forced.
public class DemoTutorialWithText : MonoBehaviour
{
	[SerializeField] private tk2dSprite handSprite;
	[SerializeField] private tk2dTextMesh text;

	private bool isShown;

	public void Show(Vector3 position, float angle, string message, Vector3 textPosition, bool instant)
	{
		// A forced call goes through even while shown, placing the hand and text again.
		if (isShown && !instant)
		{
			return;
		}
		isShown = true;
		DOTween.Kill(this);
		gameObject.SetActive(true);
		handSprite.transform.position = new Vector3(position.x, position.y, handSprite.transform.position.z);
		handSprite.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		text.transform.position = new Vector3(textPosition.x, textPosition.y, text.transform.position.z);
		text.text = message;
		// Killing first stops a second forced Show from adding another blendable move on top of
		// the running one.
		DOTween.Kill(handSprite.transform);
		handSprite.transform.DOBlendableLocalMoveBy(handSprite.transform.rotation * Vector3.up * 0.25f, 0.4f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
		SetAlpha(instant ? 1f : 0f);
		if (!instant)
		{
			DOTween.To(SetAlpha, 0f, 1f, 0.25f).SetId(this);
		}
	}

	public void Hide(bool instant)
	{
		if (!isShown && !instant)
		{
			return;
		}
		isShown = false;
		DOTween.Kill(this);
		if (instant)
		{
			DOTween.Kill(handSprite.transform);
			gameObject.SetActive(false);
			return;
		}
		// The hand is turned off only when the fade ends. A Show in the meantime kills this tween,
		// so its OnComplete does not run.
		DOTween.To(SetAlpha, 1f, 0f, 0.25f).SetId(this).OnComplete(() =>
		{
			DOTween.Kill(handSprite.transform);
			gameObject.SetActive(false);
		});
	}

	private void SetAlpha(float alpha)
	{
		handSprite.color = new Color(handSprite.color.r, handSprite.color.g, handSprite.color.b, alpha);
		text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
	}
}
