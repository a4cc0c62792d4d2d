using DG.Tweening;
using UnityEngine;

// A pointing hand that taps toward a spot, for the optional hints that need no overlay.
public class DemoTutorial : MonoBehaviour
{
	[SerializeField] private tk2dSprite handSprite;

	// The hand points along the angle (degrees) and keeps nudging toward the position, which is local:
	// a hint placed at its button is shown at zero, one with no parent at a world position.
	public void Show(Vector3 localPosition, float angle)
	{
		DOTween.Kill(handSprite.transform);
		gameObject.SetActive(true);
		transform.localPosition = localPosition;
		transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		handSprite.transform.localPosition = Vector3.zero;
		handSprite.transform.DOLocalMoveY(0.25f, 0.4f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
	}

	public void Hide()
	{
		DOTween.Kill(handSprite.transform);
		gameObject.SetActive(false);
	}
}
