/*
 * Runs an ingredient roulette whose outcome is passed in to Spin rather than picked by the wheel.
 * Init wires the close and spin buttons to the OnClose and OnSpinStarted events and lays out the
 * spin price. Spin plays two chained rotations with a fading loop sound and, half a second after
 * the wheel settles, raises OnSpinFinished with the ingredient and its sprite. Prepare resets the
 * wheel and buttons before another spin.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class RouletteWindow : UIWindowBase
{
	#region Members
	[SerializeField]
	tk2dUIItem closeButton;
	[SerializeField]
	tk2dUIItem spinButton;
	[SerializeField]
	tk2dTextMesh spinPriceText;
	[SerializeField]
	tk2dSprite spinPriceSprite;
	[SerializeField]
	tk2dSprite wheelSprite;
	[SerializeField]
	tk2dSprite[] ingredientSprites;

	/// <summary>
	/// The first tween is the long decelerating spin and the second the bounce onto the slot;
	/// Prepare checks both.
	/// </summary>
	Tweener spinTweener;
	Tweener spinTweener2;
	#endregion

	#region Events & handlers
	public event Action<Constants.Gameplay.IngredientTypes, tk2dSprite> OnSpinFinished;
	void DispatchOnSpinFinished(Constants.Gameplay.IngredientTypes targetType, tk2dSprite targetSprite)
	{
		if(OnSpinFinished != null)
		{
			OnSpinFinished.Invoke(targetType, targetSprite);
		}
	}

	public event Action OnSpinStarted;
	void DispatchOnSpinStarted()
	{
		if(OnSpinStarted != null)
		{
			OnSpinStarted.Invoke();
		}
	}

	public event Action OnClose;
	void DispatchOnClose()
	{
		if(OnClose != null)
		{
			OnClose.Invoke();
		}
	}
	#endregion

	#region Public methods
	public void Init()
	{
		base.Init(0);

		this.closeButton.OnClick += DispatchOnClose;

		this.spinButton.OnClick += DispatchOnSpinStarted;
		this.spinPriceText.text = MainManager.Instance.WrapBigInteger(MainManager.Instance.DynamicBalanceData.IngredientSpinPrice);
		this.spinPriceText.transform.localPosition = new Vector3(this.spinPriceSprite.GetBounds().extents.x, this.spinPriceText.transform.localPosition.y, this.spinPriceText.transform.localPosition.z);
		// Places the price text half the icon's width right of centre, then puts the icon just
		// left of the text's estimated left edge.
		this.spinPriceSprite.transform.localPosition = new Vector3(this.spinPriceText.transform.localPosition.x - this.spinPriceText.GetEstimatedMeshBoundsForString(this.spinPriceText.text).extents.x - this.spinPriceSprite.GetBounds().extents.x, this.spinPriceSprite.transform.localPosition.y, this.spinPriceSprite.transform.localPosition.z);
	}

	public void Prepare(bool tutorialMode)
	{
		// Jumps a still-running spin stage to its end before the wheel rotation is reset.
		if(this.spinTweener != null && this.spinTweener.IsPlaying())
		{
			this.spinTweener.Complete();
		}
		else if(this.spinTweener2 != null && this.spinTweener2.IsPlaying())
		{
			this.spinTweener2.Complete();
		}

		// In tutorial mode the close button stays hidden so the wheel cannot be dismissed.
		this.closeButton.gameObject.SetActive(!tutorialMode);
		this.spinButton.gameObject.SetActive(true);

		this.wheelSprite.transform.localRotation = Quaternion.AngleAxis(0, Vector3.forward);
	}

	public void Spin(Constants.Gameplay.IngredientTypes targetType)
	{
		this.closeButton.gameObject.SetActive(false);
		this.spinButton.gameObject.SetActive(false);

		float targetAngle = 0;
		tk2dSprite targetSprite = null;
		// Each ingredient maps to a slot angle and to its sprite in ingredientSprites; any other
		// type leaves angle 0 and a null sprite.
		switch(targetType)
		{
			case Constants.Gameplay.IngredientTypes.Bat: 				targetAngle = -90; 	targetSprite = this.ingredientSprites[0];break;
			case Constants.Gameplay.IngredientTypes.Skull: 				targetAngle = -360; targetSprite = this.ingredientSprites[1]; break;
			case Constants.Gameplay.IngredientTypes.Beetle: 			targetAngle = -270; targetSprite = this.ingredientSprites[2]; break;
			case Constants.Gameplay.IngredientTypes.Tuft: 				targetAngle = -180; targetSprite = this.ingredientSprites[3]; break;
		}
		// This is the integer Range, so the landing offset inside the slot is -40 to 39 degrees.
		targetAngle += UnityEngine.Random.Range(-40, 40);

		// Each pass adds one backward turn and removes 0.3 to 0.9 from a budget of 1, so the wheel
		// makes 2 to 4 full extra turns.
		float loopAngle = 1;
		while(loopAngle > 0)
		{
			loopAngle -= UnityEngine.Random.Range(0.3f, 0.9f);
			targetAngle -= 360;
		}

		MainManager.Instance.GlobalSound.PlaySoundLoop(SoundManager.Sounds.RouletteSpin, false, 1);
		// The rotation is added to the current angle, which Prepare set to 0. It runs at 160
		// degrees per second with an ease-out and with time scale ignored.
		this.spinTweener = this.wheelSprite.transform.DORotate(Vector3.forward * targetAngle, 160.0f, RotateMode.LocalAxisAdd).SetSpeedBased(true).SetEase(Ease.OutQuad).SetUpdate(UpdateType.Normal, true);
		this.spinTweener.OnUpdate(() => 
		{
			// Volume falls 1.25 times faster than progress, reaching 0 at 80% of the spin.
			MainManager.Instance.GlobalSound.ChangePlayingSoundLoopVolume(SoundManager.Sounds.RouletteSpin, Mathf.Clamp(1 - this.spinTweener.ElapsedPercentage() * 1.25f, 0, 1));
		});
		this.spinTweener.OnComplete(() => 
		{
			// Snaps to the nearest multiple of 90 degrees. For example, Bat with an offset of +10
			// and 3 turns gives -1160; -1160/90 rounds to -13, and -1170 % 360 is -90, the Bat
			// slot.
			this.spinTweener2 = this.wheelSprite.transform.DORotate(Vector3.forward * ((Mathf.RoundToInt(targetAngle / 90)*90)%360), 0.5f, RotateMode.Fast).SetEase(Ease.OutBounce).SetUpdate(UpdateType.Normal, true);
			this.spinTweener2.OnUpdate(() => 
			{
				MainManager.Instance.GlobalSound.ChangePlayingSoundLoopVolume(SoundManager.Sounds.RouletteSpin, 1 - this.spinTweener2.ElapsedPercentage());
			});
			this.spinTweener2.OnComplete(() => 
			{
				MainManager.Instance.GlobalSound.StopSoundLoop(SoundManager.Sounds.RouletteSpin);

				// Waits 0.5 s with time scale ignored before reporting the result.
				DOVirtual.DelayedCall(0.5f, () => 
				{					
					DispatchOnSpinFinished(targetType, targetSprite);
				}, true);
			});
		});
	}
	#endregion
}
