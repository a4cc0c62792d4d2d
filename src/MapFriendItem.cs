/*
 * Shows one friend on the map: their avatar, a reward progress bar and a collect button with the
 * accumulated reward. SetUserAndData binds a reward data object, subscribes to its OnRewardUpdated
 * event and refreshes straight away. CleanUp unsubscribes both handlers. Clicking the button
 * raises OnCollectRewardButtonClicked with the data's ID, so data must be set before the first
 * click. Update spins the flare while it is active.
 */
using ScottGarland;
using System;
using UnityEngine;

public class MapFriendItem : MonoBehaviour
{
	[SerializeField] private AvatarHolderItem _avatar;
	[SerializeField] private tk2dUIItem _collectRewardButton;
	[SerializeField] private CustomProgressBar _rewardProgressBar;
	[SerializeField] private Transform _rewardAmountContainer;
	[SerializeField] private tk2dSprite _rewardAmountSprite;
	[SerializeField] private tk2dTextMesh _rewardAmountText;
	[SerializeField] private tk2dSprite _rewardFlare;

	public event Action<string, MapFriendItem> OnCollectRewardButtonClicked = delegate {};

	private FBFriendRewardData _rewardData;
	/// <summary>
	/// This holds the last amount that was laid out, so the reward display is only rebuilt when the
	/// amount changes.
	/// </summary>
	private BigInteger _lastAccumulatedReward;
	private Bounds _bounds;

	public void Init()
	{
		_rewardProgressBar.SetDimensions(new Vector2(600, 70));
		_rewardProgressBar.SetMode(CustomProgressBar.Modes.Default);

		// GetBounds always returns this fixed 3x3x1 box centered on the origin.
		_bounds = new Bounds(Vector3.zero, new Vector3(3, 3, 1));

		_collectRewardButton.OnClick += HandleCollectFarmButtonOnDown;
	}

	public void CleanUp()
	{
		_collectRewardButton.OnClick -= HandleCollectFarmButtonOnDown;

		_avatar.CleanUp();

		if(_rewardData != null)
		{
			_rewardData.OnRewardUpdated -= HandleRewardDataOnRewardUpdated;
			_rewardData = null;
		}
	}

	private void Update()
	{
		if(_rewardFlare.isActiveAndEnabled)
		{
			// Scaling by deltaTime gives a steady 30 degrees per second at any frame rate.
			_rewardFlare.transform.Rotate(Vector3.forward, -30 * Time.deltaTime);
		}
	}

	private void HandleCollectFarmButtonOnDown()
	{
		OnCollectRewardButtonClicked(_rewardData.ID, this);
	}

	public void SetUserAndData(FBUser newUser, FBFriendRewardData newData)
	{
		_avatar.AssignUser(newUser);

		// This is a reference comparison. Only a different object triggers a resubscribe; the same
		// object just gets refreshed.
		if(_rewardData != newData)
		{
			if(_rewardData != null)
			{
				_rewardData.OnRewardUpdated -= HandleRewardDataOnRewardUpdated;
			}

			_rewardData = newData;
			// A null newData would throw here.
			_rewardData.OnRewardUpdated += HandleRewardDataOnRewardUpdated;

			HandleRewardDataOnRewardUpdated(_rewardData);
		}
		else
		{
			HandleRewardDataOnRewardUpdated(_rewardData);
		}
	}

	private void HandleRewardDataOnRewardUpdated(FBFriendRewardData target)
	{
		// The progress bar is updated on every notification; the amount text below only when the
		// amount changes.
		_rewardProgressBar.SetValue(target.GetCurrentRewardPercentage());

		if(_lastAccumulatedReward != target.AccumulatedReward)
		{
			// Only strictly positive rewards can be collected; zero or negative amounts hide the
			// amount container.
			if(!target.AccumulatedReward.IsNegative && !target.AccumulatedReward.IsZero)
			{
				_collectRewardButton.enabled = true;
				_rewardAmountContainer.gameObject.SetActive(true);

				// The spaces after "+" leave a gap, and the reward sprite is placed in that gap.
				var result = "+      " + MainManager.Instance.WrapBigInteger(target.AccumulatedReward);
				// The text is shifted left by half its estimated width, for example -120 for a
				// string 240 wide.
				_rewardAmountText.transform.localPosition = new Vector3(-_rewardAmountText.GetEstimatedMeshBoundsForString(result).extents.x, _rewardAmountText.transform.localPosition.y, _rewardAmountText.transform.localPosition.z);
				_rewardAmountText.text = result;

				// The sprite's center is placed at the text start, plus the width of "+", plus
				// half the sprite's own width, so it sits just after the plus sign.
				_rewardAmountSprite.transform.localPosition = new Vector3(_rewardAmountText.transform.localPosition.x + _rewardAmountText.GetEstimatedMeshBoundsForString("+").size.x + _rewardAmountSprite.GetBounds().extents.x, 0, _rewardAmountSprite.transform.localPosition.z);
			}
			else
			{
				_collectRewardButton.enabled = false;
				_rewardAmountContainer.gameObject.SetActive(false);
			}

			_lastAccumulatedReward = target.AccumulatedReward;
		}

	}

	public Bounds GetBounds()
	{
		return _bounds;
	}
}
