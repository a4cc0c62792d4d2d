/*
 * Plays a cannon's "Go" animation only while the player runs, by setting animator speed to 1 or 0;
 * InfrequentUpdate tracks the player state only while enabled, and SetEnabled shows or hides the
 * animator.
 */
using UnityEngine;

public class CannonController : MonoBehaviour
{
	public bool IsEnabled { get; private set; }
	
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private tk2dSprite bodySprite;
	
	bool isMoving;
	bool playerIsMoving;
	
	
	public void Init()
	{
		animator.Play("Go", 0, 0);
		animator.speed = isMoving ? 1 : 0;
	}
	
	
	public void InfrequentUpdate(PlayerController.States playerState)
	{
		if(IsEnabled)
		{
			playerIsMoving = playerState == PlayerController.States.Run;
			if(isMoving != playerIsMoving)
			{
				isMoving = playerIsMoving;
				animator.speed = isMoving ? 1 : 0;
			}
		}
	}
	
	
	public void SetEnabled(bool isEnabled)
	{
		IsEnabled = isEnabled;
		animator.gameObject.SetActive(IsEnabled);
		
		if(IsEnabled)
		{		
			// Takes the last player state seen while enabled, since InfrequentUpdate ignores
			// updates while disabled.
			isMoving = playerIsMoving;
			animator.speed = isMoving ? 1 : 0;
		}
	}
	
	
	public Bounds GetBounds()
	{
		return bodySprite.GetBounds();
	}
}
