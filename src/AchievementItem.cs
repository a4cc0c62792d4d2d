/*
 * Shows one achievement as a list row and turns its button click into an event that carries the
 * button's world position and the achievement type. Init must run first: it fixes the type, the
 * icon and the click hook. SetData then refreshes the texts, the progress bar, the stars and
 * whether the reward button can be pressed, and GetRewardWithEffects plays the claim animation on
 * the flare and the button.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// One achievement row: what to do next, how far along it is, the diamonds it pays and a stars row
// for the levels already completed.
public class AchievementItem : MonoBehaviour
{
	[SerializeField] private tk2dSprite backgroundSprite;
	[SerializeField] private tk2dSprite iconSprite;
	[SerializeField] private tk2dTextMesh descriptionText;
	[SerializeField] private tk2dTextMesh rewardText;
	[SerializeField] private tk2dUIProgressBar progressBar;
	[SerializeField] private tk2dUIItem getRewardButton;
	[SerializeField] private tk2dSprite getRewardButtonSprite;
	[SerializeField] private tk2dSprite rewardFlareSprite;
	[SerializeField] private List<tk2dSprite> levelStarSprites;

	public event Action<Vector2, Constants.Gameplay.AchievementTypes> OnGetRewardButtonClicked;

	/// <summary>
	/// The null check means a click with no subscriber does nothing.
	/// </summary>
	private void DispatchOnGetRewardButtonClicked()
	{
		if (OnGetRewardButtonClicked != null)
		{
			OnGetRewardButtonClicked(getRewardButton.transform.position, AssociatedType);
		}
	}

	public Constants.Gameplay.AchievementTypes AssociatedType { get; private set; }

	public void Init(Constants.Gameplay.AchievementTypes type)
	{
		AssociatedType = type;
		// The sprite name is the enum value padded to two digits: type 3 gives "ach_03".
		iconSprite.SetSprite(MainManager.Instance.UIAtlas, "ach_" + ((int)type).ToString("00"));
		rewardFlareSprite.gameObject.SetActive(false);
		getRewardButton.OnClick += DispatchOnGetRewardButtonClicked;
	}

	public void SetData(DynamicAchievementData data)
	{
		descriptionText.text = data.GetTargetString();
		rewardText.text = MainManager.Instance.WrapBigInteger(data.TargetReward);
		// A completed level always shows a full bar. Otherwise the bar shows the percentage of
		// CurrentValue toward TargetValue, and the target is passed first.
		progressBar.Value = data.LevelCompleted ? 1f : Utils.GetBigIntegerPercentage(data.TargetValue, data.CurrentValue);
		for (int i = 0; i < levelStarSprites.Count; i++)
		{
			// Stars below CurrentLevel are filled: with five stars and CurrentLevel 2, two are
			// filled and three are empty.
			levelStarSprites[i].SetSprite(i < data.CurrentLevel ? "star" : "starEmpty");
		}

		// The reward can be taken once per completed level.
		bool rewardAvailable = data.LevelCompleted && !data.RewardTaken;
		getRewardButton.enabled = rewardAvailable;
		getRewardButtonSprite.SetSprite(rewardAvailable ? "btn" : "btnUnavailable");
	}

	// A flare bursts from the button while the diamonds fly off.
	public void GetRewardWithEffects()
	{
		// Killing with complete set finishes any flare still running, so its OnComplete hides the
		// flare before the new burst restarts from zero scale.
		DOTween.Kill(rewardFlareSprite.transform, true);
		rewardFlareSprite.gameObject.SetActive(true);
		rewardFlareSprite.transform.localScale = Vector3.zero;
		rewardFlareSprite.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
		{
			rewardFlareSprite.gameObject.SetActive(false);
		});
		getRewardButton.transform.DOPunchScale(Vector3.one * 0.2f, 0.3f);
	}

	public Bounds GetBounds()
	{
		return backgroundSprite.GetBounds();
	}
}
