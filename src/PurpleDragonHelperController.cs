using DG.Tweening;
using UnityEngine;

// The first dragon: it flies in from its icon on the dragons bar to its place and starts shooting
// once there; on leaving it flies off to the given place and only then hides.
public class PurpleDragonHelperController : DragonHelperController
{
	private const float FLIGHT_TIME = 1f;
	
	
	public void Activate(Vector3 startPosition, Vector3 dragonNativeLocalPosition)
	{
		transform.DOKill();
		IsActive = true;
		gameObject.SetActive(true);
		// The start is a world position (the icon), the end a local one (the reserved place).
		transform.position = startPosition;
		readyToShoot = false;
		transform.DOLocalMove(dragonNativeLocalPosition, FLIGHT_TIME).SetEase(Ease.OutSine).OnComplete(() => readyToShoot = true);
	}
	
	
	public void Deactivate(Vector3 exitLocalPosition)
	{
		transform.DOKill();
		IsActive = false;
		readyToShoot = false;
		transform.DOLocalMove(exitLocalPosition, FLIGHT_TIME).SetEase(Ease.InSine).OnComplete(() => gameObject.SetActive(false));
	}
}
