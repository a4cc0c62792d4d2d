/*
 * Drives the daily-bonus window through three states that callers switch between with the SetData
 * overloads. SetData(int) lays out every day's reward button on a grid and marks each one as past,
 * current or future. SetData(button, mission) flies the chosen button to the centre and, once that
 * move ends, shows the active mission and an OK button. SetData(int, mission) shows only the
 * current day as completed, with a reward button. HideActionButton shrinks the action button away
 * and hides every day button; both button sets are exposed so outside code can hook their clicks.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class DailyMissionWindow : UIWindowBase
{
	#region Members
	[SerializeField]
	tk2dSprite backgroundSprite;
	[SerializeField]
	tk2dTextMesh messageText;
	[SerializeField]
	tk2dTextMesh additionalMessageText;
	[SerializeField]
	ScrollWithText titleScroll;
	[SerializeField]
	tk2dTextMesh titleScrollAdditionalText;
	[SerializeField]
	DailyMissionButton[] dailyMissionButtons;
	[SerializeField]
	tk2dUIItem actionButton;
	[SerializeField]
	tk2dTextMesh actionButtonText;
	#endregion

	#region Properties
	public DailyMissionButton[] DailyMissionButtons
	{
		get
		{
			return this.dailyMissionButtons;
		}
	}

	public tk2dUIItem ActionButton
	{
		get
		{
			return this.actionButton;
		}
	}
	#endregion

	#region Public methods
	public void Init()
	{
		base.Init(0);

		this.titleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.DailyBonus));
	}

	public void SetData(int currentMissionDay)
	{
		// Both message lines belong to the other two states, so they are hidden while the day grid
		// is shown.
		this.messageText.gameObject.SetActive(false);
		this.additionalMessageText.gameObject.SetActive(false);
		this.titleScrollAdditionalText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.DailyBonusPlay7Days) + "\n" + MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.DailyBonusTapOnAChest);

		// Rewards are read by button index, so the rewards array needs at least as many entries as
		// there are buttons.
		Boomlagoon.JSON.JSONArray jsonRewards = MainManager.Instance.DynamicBalanceData.MissionJSON.GetArray("rewards");

		for(int i = 0; i < this.dailyMissionButtons.Length; i++)
		{
			// Stops any running move, such as the fly-to-centre from the other overload, without
			// finishing it, so the position set below is not overwritten by a tween.
			this.dailyMissionButtons[i].transform.DOKill(false);
			// Places buttons in a 3-3-1 grid: columns at x -3, 0 and 3 on rows y 3 and 0.35, and
			// the seventh button centred at y -2.75. Any further index keeps its current position,
			// and z is kept in every case.
			switch(i)
			{
				case 0:
					this.dailyMissionButtons[i].transform.localPosition = new Vector3(-3, 3, this.dailyMissionButtons[i].transform.localPosition.z);
					break;

				case 1:
					this.dailyMissionButtons[i].transform.localPosition = new Vector3(0, 3, this.dailyMissionButtons[i].transform.localPosition.z);
					break;

				case 2:
					this.dailyMissionButtons[i].transform.localPosition = new Vector3(3, 3, this.dailyMissionButtons[i].transform.localPosition.z);
					break;

				case 3:
					this.dailyMissionButtons[i].transform.localPosition = new Vector3(-3, 0.35f, this.dailyMissionButtons[i].transform.localPosition.z);
					break;

				case 4:
					this.dailyMissionButtons[i].transform.localPosition = new Vector3(0, 0.35f, this.dailyMissionButtons[i].transform.localPosition.z);
					break;

				case 5:
					this.dailyMissionButtons[i].transform.localPosition = new Vector3(3, 0.35f, this.dailyMissionButtons[i].transform.localPosition.z);
					break;

				case 6:
					this.dailyMissionButtons[i].transform.localPosition = new Vector3(0, -2.75f, this.dailyMissionButtons[i].transform.localPosition.z);
					break;
			}
			this.dailyMissionButtons[i].gameObject.SetActive(true);
			// Restores the interaction that the other two overloads switch off.
			this.dailyMissionButtons[i].ActivateButton(true);

			// Day numbers are 1-based. The status is the int comparison of the index with the
			// zero-based current day: for day 3, index 0 gives -1, index 2 gives 0 and index 5
			// gives 1. Diamond and skull amounts are parsed from JSON strings into big integers.
			this.dailyMissionButtons[i].SetData(i + 1, i.CompareTo(currentMissionDay - 1), new ScottGarland.BigInteger(jsonRewards[i].Obj.GetString("rewardDiamonds")), jsonRewards[i].Obj.GetBoolean("rewardBlackIngredients"), new ScottGarland.BigInteger(jsonRewards[i].Obj.GetString("rewardSkulls")));
		}

		// The grid state has no action button; it appears only in the two single-button states.
		this.actionButton.gameObject.SetActive(false);
	}

	public void SetData(DailyMissionButton targetButton, MissionData activeMission)
	{
		// Locks every button and leaves only the chosen one visible.
		for(int i = 0; i < dailyMissionButtons.Length; i++)
		{
			this.dailyMissionButtons[i].ActivateButton(false);
			this.dailyMissionButtons[i].gameObject.SetActive(this.dailyMissionButtons[i] == targetButton);
		}

		// Moves the chosen button to the window centre in 0.3 s with time scale ignored, so it
		// still runs while time is paused; the mission text and OK button only appear once the
		// move completes.
		targetButton.transform.DOLocalMove(new Vector3(0, 0, targetButton.transform.localPosition.z), 0.3f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true).OnComplete(() => 
		{
			this.messageText.gameObject.SetActive(true);
			this.messageText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.MissionActive);

			this.additionalMessageText.gameObject.SetActive(true);
			this.additionalMessageText.text = activeMission.GetTargetString();
			
			this.titleScrollAdditionalText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.DailyBonusAdditionalBonus);

			this.actionButton.gameObject.SetActive(true);
			// Undoes the zero scale and disabled state that HideActionButton may have left.
			this.actionButton.transform.DOKill(false);
			this.actionButton.enabled = true;
			this.actionButton.transform.localScale = new Vector3(1, 1, 1);

			this.actionButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK);
		});
	}

	public void SetData(int currentMissionDay, MissionData activeMission)
	{
		this.messageText.gameObject.SetActive(true);
		this.messageText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.MissionCompleted);
		this.additionalMessageText.gameObject.SetActive(false);

		this.titleScrollAdditionalText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.DailyBonusPlay7Days);

		for(int i = 0; i < this.dailyMissionButtons.Length; i++)
		{
			this.dailyMissionButtons[i].transform.DOKill(false);
			// Only the zero-based current day stays visible, centred, with status 0 and the
			// mission's own rewards instead of the JSON ones.
			if(i == currentMissionDay - 1)
			{
				this.dailyMissionButtons[i].gameObject.SetActive(true);
				this.dailyMissionButtons[i].transform.localPosition = new Vector3(0, 0, this.dailyMissionButtons[i].transform.localPosition.z);

				this.dailyMissionButtons[i].SetData(currentMissionDay, 0, activeMission.RewardDiamonds, activeMission.RewardIngredients, activeMission.RewardSkulls);
			}
			else
			{
				this.dailyMissionButtons[i].gameObject.SetActive(false);
			}
		}

		this.actionButton.gameObject.SetActive(true);		
		this.actionButton.transform.DOKill(false);
		this.actionButton.enabled = true;
		this.actionButton.transform.localScale = new Vector3(1, 1, 1);

		this.actionButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GetReward);
	}

	public void HideActionButton()
	{
		// Clicks are disabled at once while the button shrinks to zero scale over 0.1 s; the
		// SetData overloads restore scale 1.
		this.actionButton.transform.DOKill(false);
		this.actionButton.enabled = false;
		this.actionButton.transform.DOScale(new Vector3(0, 0, 1), 0.1f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);

		for(int i = 0; i < dailyMissionButtons.Length; i++)
		{
			this.dailyMissionButtons[i].transform.DOKill(false);
			this.dailyMissionButtons[i].gameObject.SetActive(false);
		}
	}
	#endregion
}
