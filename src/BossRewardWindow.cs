/*
 * Runs a treasure-chest reward popup for a boss, which yields an optional unlockable, or a ghost,
 * which yields coins and skulls. A SetData overload picks the type and appends the items to show
 * to activeItemsList. ShowContainer raises and opens the chest, fans the items out, and enables
 * the OK button only when that sequence ends. A click raises OnGetBossReward or OnGetGhostReward
 * by type, HideOKButton plays the closing animation before its callback, and HideContainer empties
 * the item list.
 */
using UnityEngine;
using Constants;
using System;
using System.Collections.Generic;
using ScottGarland;
using DG.Tweening;
using CurrencyTypes = Constants.Gameplay.CurrencyTypes;
using UnlockableTypes = Constants.Gameplay.UnlockableTypes;

public class BossRewardWindow : UIWindowBase
{
	#region Public Types & Constants

	public enum Types
	{
		Boss = 0,
		Ghost
	}

	#endregion

	#region Public Events

	/// <summary>
	/// The position is the unlockable item's world position, moved one unit lower in z.
	/// </summary>
	public delegate void OnGetBossRewardHandler(UnlockableTypes? unlockable, Vector3 unlockableSpritePosition);
	public event OnGetBossRewardHandler OnGetBossReward;

	/// <summary>
	/// Passes the coin amount and position, then the skull amount and position, with both positions
	/// one unit lower in z.
	/// </summary>
	public event Action<BigInteger, Vector3, BigInteger, Vector3> OnGetGhostReward;


	#endregion

	#region Exposed Attributes

	[SerializeField] private tk2dSprite backgroundSprite;
	[SerializeField] private tk2dSprite treasureSprite;
	[SerializeField] private RewardWindowItem currencyItem;
	[SerializeField] private RewardWindowItem currencyItem2;
	[SerializeField] private RewardWindowItem ingredientItem;
	[SerializeField] private RewardWindowItem unlockableItem;
	[SerializeField] private tk2dUIItem okButton;
	[SerializeField] private EllipsoidParticleEmitter particlesA;
	[SerializeField] private EllipsoidParticleEmitter particlesB;

	#endregion

	#region Internal Members

	private Types type;
	/// <summary>
	/// Holds every item added by SetData since the last HideContainer, in fan order from left to
	/// right. A second SetData before hiding adds more items.
	/// </summary>
	private List<RewardWindowItem> activeItemsList;

	#endregion

	#region Private & Protected Methods

	private void DispatchOnGetBossReward()
	{
		if (OnGetBossReward != null)
		{
			OnGetBossReward(unlockableItem.UnlockableData, unlockableItem.transform.position - Vector3.forward);
		}
	}

	private void DispatchOnGetGhostReward()
	{
		if (OnGetGhostReward != null)
		{
			OnGetGhostReward(currencyItem.CurrencyData.ObjectB, currencyItem.transform.position - Vector3.forward, currencyItem2.CurrencyData.ObjectB, currencyItem2.transform.position - Vector3.forward);
		}
	}

	#endregion

	#region Public & Override Methods

	public void Init()
	{
		base.Init();
		_container.transform.localScale = new Vector3(1f, 1f, 1f);
		BoxCollider b = okButton.GetComponent<BoxCollider>();
		// Stretches the OK button's collider to the camera rectangle's width and height, so a tap
		// almost anywhere collects the reward.
		b.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, b.size.y);
		// Capacity matches the four item fields.
		activeItemsList = new List<RewardWindowItem>(4);
		currencyItem.gameObject.SetActive(false);
		currencyItem2.gameObject.SetActive(false);
		ingredientItem.gameObject.SetActive(false);
		unlockableItem.gameObject.SetActive(false);
		// Emission stays off until the chest opens in ShowContainer.
		particlesA.emit = particlesB.emit = false;
		okButton.OnClick += HandleOkButtonOnClick;
	}

	private void HandleOkButtonOnClick()
	{
		switch (type)
		{
			case Types.Boss:
			DispatchOnGetBossReward();
			break;

			case Types.Ghost:
			DispatchOnGetGhostReward();
			break;
		}
	}

	public void SetData(BigInteger coinsAmount, BigInteger skullsAmount)
	{
		type = Types.Ghost;
		currencyItem.SetCurrency(CurrencyTypes.Coins, coinsAmount);
		activeItemsList.Add(currencyItem);
		currencyItem2.SetCurrency(CurrencyTypes.Skulls, skullsAmount);
		activeItemsList.Add(currencyItem2);
	}

	/// <summary>
	/// When there is no unlockable, the item is cleared but not added, so ShowContainer fans out
	/// nothing.
	/// </summary>
	public void SetData(UnlockableTypes? unlockable)
	{
		type = Types.Boss;
		if (unlockable != null)
		{
			unlockableItem.SetUnlockable(unlockable.Value);
			activeItemsList.Add(unlockableItem);
		}
		else
		{
			unlockableItem.SetUnlockable(null);
		}
	}

	public void HideOKButton(Action onComplete)
	{
		okButton.enabled = false;
		// The particles property hands back an array that must be assigned back for the tenfold
		// energy cut to take effect.
		Particle[] ps = particlesA.particles;
		for (int i = 0; i < ps.Length; i++)
		{
			ps[i].energy *= 0.1f;
		}
		particlesA.particles = ps;
		particlesA.emit = false;
		ps = particlesB.particles;
		for (int i = 0; i < ps.Length; i++)
		{
			ps[i].energy *= 0.1f;
		}
		particlesB.particles = ps;
		particlesB.emit = false;
		// Over 0.25 s, ignoring time scale, the chest drops below the screen and the background
		// fades out. The items then shrink in 0.1 s under a shared tween id, and onComplete runs
		// without waiting for that shrink.
		var sequence = DOTween.Sequence().SetUpdate(true);
		sequence.Insert(0f, treasureSprite.transform.DOMoveY(MainManager.Instance.GlobalCameraRect.yMin - treasureSprite.GetBounds().extents.y - treasureSprite.GetBounds().center.y, 0.25f, false).SetEase(Ease.InQuad));
		sequence.Insert(0f, DOTween.ToAlpha(() => backgroundSprite.color, (newColor) => backgroundSprite.color = newColor, 0f, 0.25f).SetEase(Ease.InQuad));
		sequence.OnComplete(()=>
		{
			foreach(RewardWindowItem i in activeItemsList)
			{
				i.transform.DOScale(new Vector3(0f, 0f, i.transform.localScale.z), 0.1f).SetEase(Ease.InQuad).SetId("bossrewItemTween");
			}
			onComplete();
		});
	}

	public override void ShowContainer()
	{
		// Stops any item shrink still running from HideOKButton before the items are reset to full
		// scale.
		DOTween.Kill("bossrewItemTween");
		okButton.enabled = false;
		treasureSprite.SetSprite("chestClosed");
		backgroundSprite.color = new Color(backgroundSprite.color.r, backgroundSprite.color.g, backgroundSprite.color.b, 0f);
		// Subtracting half the height and the bounds centre offset from yMin leaves the chest's
		// top edge at the screen bottom.
		treasureSprite.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - treasureSprite.GetBounds().extents.y - treasureSprite.GetBounds().center.y, treasureSprite.transform.position.z);
		var globalPos = new Vector2(0f, MainManager.Instance.GlobalCameraRect.yMax * 0.25f);
		for(int i=0; i<activeItemsList.Count; i++)
		{
			activeItemsList[i].gameObject.SetActive(false);
			activeItemsList[i].transform.localScale = new Vector3(1f, 1f, activeItemsList[i].transform.localScale.z);
			activeItemsList[i].transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin * 0.5f, treasureSprite.transform.position.z - 2f);
			// Places items on an arc of radius 3 around a point a quarter of yMax up, with angle
			// 90 - cur*180/n degrees. With 2 items, cur is -0.5 and 0.5, giving 135 and 45
			// degrees, about (-2.12, 2.12) and (2.12, 2.12). A single item sits straight above.
			float cur = -(activeItemsList.Count - 1)/2f + i;
			activeItemsList[i].TargetPosition = new Vector3(globalPos.x + Mathf.Cos((90f - cur * (180f/activeItemsList.Count)) * Mathf.Deg2Rad) * 3f, globalPos.y + Mathf.Sin((90f - cur * (180f/activeItemsList.Count)) * Mathf.Deg2Rad) * 3f, activeItemsList[i].transform.position.z);
		}
		var sequence = DOTween.Sequence().SetUpdate(true);
		// For 1.25 s the chest rises and shakes. At 1.25 s the background fades in, the chest
		// opens, particles burst, and the items appear and move out over 0.25 s.
		sequence.Insert(0f, treasureSprite.transform.DOMoveY(MainManager.Instance.GlobalCameraRect.yMin * 0.5f, 1.25f, false).SetEase(Ease.InQuad));
		sequence.Insert(0f, treasureSprite.transform.DOShakeScale(1.25f, new Vector3(0.1f, 0.1f, 0f), 30, 90f, false).SetEase(Ease.InExpo));
		sequence.Insert(0f, treasureSprite.transform.DOShakeRotation(1.25f, Vector3.forward * 10f, 15, 90f, false).SetEase(Ease.InExpo));
		sequence.Insert(1.25f, DOTween.ToAlpha(() => backgroundSprite.color, (newColor) => backgroundSprite.color = newColor, 1f, 0.25f).SetEase(Ease.InQuad));
		sequence.InsertCallback(1.25f, ()=>
		{
			treasureSprite.SetSprite("chestOpen");
			particlesA.emit = true;
			particlesA.Emit();
			particlesB.emit = true;
			particlesB.Emit();
			for(int i=0; i<activeItemsList.Count; i++)
			{
				activeItemsList[i].gameObject.SetActive(true);
			}
		});
		for(int i=0; i<activeItemsList.Count; i++)
		{
			var item = activeItemsList[i];
			sequence.Insert(1.25f, item.transform.DOMove(item.TargetPosition, 0.25f, false).SetEase(Ease.OutQuad));
		}
		sequence.OnComplete(()=>
		{
			// The button is enabled only once the whole reveal has finished.
			okButton.enabled = true;
		});
	}

	/// <summary>
	/// Does not call the base hide. It empties the item list so the next SetData starts fresh, then
	/// runs the callback if one was given.
	/// </summary>
	public override void HideContainer(Action callback)
	{
		activeItemsList.Clear();
		if (callback != null)
		{
			callback();
		}
	}

	#endregion
}
