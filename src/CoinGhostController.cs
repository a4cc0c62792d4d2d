/*
 * Moves a coin ghost along a Bezier path across the screen and picks the reward it grants when
 * touched. Init stretches the path ends just past the camera's right and left edges and links the
 * touch button to the OnContacted event. StartRush resets the ghost to the path start and shows
 * the flare, then CustomUpdate advances it each frame until the path is complete and calls Hide.
 * SetNewRandomReward sets Reward by taking a type from a balance list by contact count, and falls
 * back to coins when that type cannot be granted.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ScottGarland;

public class CoinGhostController : MonoBehaviour
{
	public delegate void OnContactedHandler();
	public event OnContactedHandler OnContacted;
	public bool RushingNow { get; private set; }
	public CoinGhostReward Reward { get; private set; }
	
	[SerializeField]
	private tk2dSprite sprite;
	[SerializeField]
	private tk2dUIItem contactButton;
	[SerializeField]
	private tk2dSprite flareSprite;
	
	[SerializeField]
	private Transform coinGhostTransform;
	[SerializeField]
	private BezierCurve bezierPath;	
	/// <summary>
	/// Fraction of the Bezier path travelled, starting at 0; reaching 1 ends the rush.
	/// </summary>
	float distanceCovered;		
	
	
	public void Init()
	{
		// respawn initial position
		BezierPoint[] anchorPoints = bezierPath.GetAnchorPoints();		
		// Puts the first anchor one sprite width past the camera's right edge and the last anchor
		// one width past the left edge, so the ghost enters and leaves off screen; anchor y and z
		// are kept.
		anchorPoints[0].transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax + sprite.GetBounds().size.x, anchorPoints[0].transform.position.y, anchorPoints[0].transform.position.z);
		anchorPoints[anchorPoints.Length - 1].transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin - sprite.GetBounds().size.x, anchorPoints[anchorPoints.Length - 1].transform.position.y, anchorPoints[anchorPoints.Length - 1].transform.position.z);		
		
		contactButton.OnDown += HandleContactButtonOnDown;
	}
	
	
	public void CustomUpdate()
	{
		if(RushingNow)
		{
			// move path
			distanceCovered += Time.smoothDeltaTime * 0.1f;
			
			Vector3 bzPos = bezierPath.GetPointAt(distanceCovered);
			// The wobble is scaled by frame time and applied to a fresh path point each frame, so
			// it never builds up into drift.
			bzPos.y += Mathf.Sin(Time.timeSinceLevelLoad * 5) * Time.smoothDeltaTime * 5; 
			
			// On the frame the path is completed the ghost is not moved; Hide puts it back at the
			// path start.
			if(distanceCovered < 1)
			{
				// coin ghost position			
				coinGhostTransform.position = bzPos;
			}
			else
			{
				Hide();
			}		
			
			// flare rotation
			flareSprite.transform.Rotate(Vector3.forward, -60f * Time.smoothDeltaTime);
			
		}
	}
	
	
	/// <summary>
	/// coinGhostFirstVideoAdOffered is kept by the caller through ref, so the video coins offer is
	/// forced once, on the first call where canOfferVideo is true; afterwards the list decides.
	/// </summary>
	public void SetNewRandomReward(BigInteger miniCoinsReward, bool refillCooldownsRewardIsPossible, int coinGhostContactsCounter, bool potionsAreAvailable, int potionsUnlocked, List<Constants.Gameplay.PotionTypes> activePotionsList, bool videoAdsAvailable, bool canOfferVideo, ref bool coinGhostFirstVideoAdOffered)
	{
		bool isCoinsReward = true;
		
		// Cycles the balance list by contact count, so the counter must be 1 or more; e.g. with 4
		// entries, contacts 1 and 5 both pick entry 0.
		string rewardType = MainManager.Instance.DynamicBalanceData.CoinGhostRewardsList[(coinGhostContactsCounter - 1) % MainManager.Instance.DynamicBalanceData.CoinGhostRewardsList.Count];
		
		if(!coinGhostFirstVideoAdOffered)
		{
			if(canOfferVideo)
			{
				coinGhostFirstVideoAdOffered = true;
				rewardType = "vc";
			}
		}
		
		switch(rewardType)
		{
			// Empty on purpose: isCoinsReward stays true and the coins reward below is built.
			case "c":
				
				break;
			case "d":
				
				BigInteger diamondsValue = Utils.GetRandom(MainManager.Instance.DynamicBalanceData.CoinGhostMinDiamondsRewardMultiplier, MainManager.Instance.DynamicBalanceData.CoinGhostMaxDiamondsRewardMultiplier);
				// A roll of zero or less becomes one diamond.
				if(diamondsValue <= 0) diamondsValue = 1;
				
				Reward = new CoinGhostRewardCurrency(Constants.Gameplay.CurrencyTypes.Diamonds, diamondsValue, false, coinGhostTransform.position);
				
				isCoinsReward = false;
				break;
			case "vc":
				
				if(canOfferVideo)
				{
					if(videoAdsAvailable)
					{
						// Video coins are the regular coins roll times the ad multiplier; e.g. a
						// roll of 3, miniCoinsReward 100 and multiplier 2 give 600.
						BigInteger videoCoinsValue = Utils.GetRandom(MainManager.Instance.DynamicBalanceData.CoinGhostMinCoinsRewardMultiplier, MainManager.Instance.DynamicBalanceData.CoinGhostMaxCoinsRewardMultiplier) * miniCoinsReward * (BigInteger)MainManager.Instance.DynamicBalanceData.CoinGhostCoinsAdMultiplier;
						if(videoCoinsValue <= 0) videoCoinsValue = 1;
						
						Reward = new CoinGhostRewardCurrency(Constants.Gameplay.CurrencyTypes.Coins, videoCoinsValue, true, coinGhostTransform.position);
						
						isCoinsReward = false;
					}
				}
				
				break;
				
			case "p":
				
				if(potionsAreAvailable)
				{
					if(activePotionsList.Count < potionsUnlocked)
					{
						List<PotionData> potionsAvailableList = new List<PotionData>(MainManager.Instance.PotionsDataList);
						// Keeps only the first potionsUnlocked entries of the potion data list;
						// potionsUnlocked must not exceed that list's length.
						potionsAvailableList.RemoveRange(potionsUnlocked, potionsAvailableList.Count - potionsUnlocked);
						
						int i = 0;
						// Drops potions already active and the BounceBackBossFor1Minute type; the
						// index only advances when nothing was removed, because RemoveAt shifts
						// later items down.
						while(i < potionsAvailableList.Count)
						{
							if(activePotionsList.Contains(potionsAvailableList[i].Type) || potionsAvailableList[i].Type == Constants.Gameplay.PotionTypes.BounceBackBossFor1Minute)
							{
								potionsAvailableList.RemoveAt(i);
							}
							else
							{
								i++;
							}
						}
						
						if(potionsAvailableList.Count == 0)
						{
							// Leaves the switch with isCoinsReward still true, so the coins reward
							// is used.
							break;
						}
						
						Reward = new CoinGhostRewardPotion(potionsAvailableList[UnityEngine.Random.Range(0, potionsAvailableList.Count)].Type, coinGhostTransform.position);
						
						isCoinsReward = false;
					}
				}
					
				break;
			case "r":
				
				if(refillCooldownsRewardIsPossible)
				{
					if(canOfferVideo)
					{
						if(videoAdsAvailable)
						{
							// A refill needs a refill to be possible and video ads to be both
							// offerable and available.
							Reward = new CoinGhostReward(Constants.OtherObjects.CoinGhostRewardTypes.RefillCooldowns, coinGhostTransform.position);
							isCoinsReward = false;
						}
					}
				}				
				
				break;
		}
		
		
		
		// Reached for "c", for any unmatched type string, and for every type whose conditions
		// failed.
		if(isCoinsReward)
		{
			// A random multiplier from the balance range times miniCoinsReward, raised to 1 if the
			// product is zero or less.
			BigInteger coinsValue = Utils.GetRandom(MainManager.Instance.DynamicBalanceData.CoinGhostMinCoinsRewardMultiplier, MainManager.Instance.DynamicBalanceData.CoinGhostMaxCoinsRewardMultiplier) * miniCoinsReward;
			if(coinsValue <= 0) coinsValue = 1;
			Reward = new CoinGhostRewardCurrency(Constants.Gameplay.CurrencyTypes.Coins, coinsValue, false, coinGhostTransform.position);
		}
	}
	
	
	/// <summary>
	/// Hide and StartRush both reset progress and place the ghost at the path start; they differ in
	/// the rush flag, the flare's visibility and the appear sound.
	/// </summary>
	public void Hide()
	{
		distanceCovered = 0;
		coinGhostTransform.position = bezierPath.GetPointAt(distanceCovered);
		RushingNow = false;
		flareSprite.gameObject.SetActive(RushingNow);
	}
	
	
	public void StartRush()
	{
		distanceCovered = 0;
		coinGhostTransform.position = bezierPath.GetPointAt(distanceCovered);
		RushingNow = true;
		flareSprite.gameObject.SetActive(RushingNow);
		
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.GoldenDragonAppear);
	}
	
	
	private void HandleContactButtonOnDown()
	{
		DispatchOnContacted();
	}
	
	
	private void DispatchOnContacted()
	{
		if(OnContacted != null)
		{
			OnContacted();
		}
	}
	
	
	public Bounds GetBounds()
	{
		return sprite.GetBounds();
	}
	
	
	public Transform GetTransform()
	{
		return coinGhostTransform;
	}
}
