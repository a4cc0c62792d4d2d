using System;
using System.Collections.Generic;
using ScottGarland;
using UnityEngine;

// One row of the personal stats: the stat's name and value, and up to one star per sprite for the
// rating stars it has earned but not yet collected (touching the row sends them).
public class StatItem : MonoBehaviour
{
	[SerializeField] private Constants.Gameplay.StatTypes type;
	[SerializeField] private BoxCollider boxCollider;
	[SerializeField] private tk2dTextMesh nameText;
	[SerializeField] private tk2dTextMesh valueText;
	[SerializeField] private List<tk2dSprite> starSprites;

	private int starsCount;

	public event Action<StatItem, tk2dSprite, Action> OnSendStar;

	public Constants.Gameplay.StatTypes Type { get { return type; } }

	public Collider Collider { get { return boxCollider; } }

	public void Init()
	{
		nameText.text = MainManager.Instance.GlobalLocalization.GetStringEntry("Stat" + type);
		SetStatsDifference(0);
	}

	public void SetData(BigInteger value)
	{
		valueText.text = MainManager.Instance.WrapBigInteger(value);
	}

	// The difference is counted in whole stars; more stars than sprites show as all sprites.
	public void SetStatsDifference(BigInteger starsDifference)
	{
		starsCount = Utils.ConvertBigIntegerToInt(Utils.Clamp(starsDifference, 0, starSprites.Count));
		for (int i = 0; i < starSprites.Count; i++)
		{
			starSprites[i].gameObject.SetActive(i < starsCount);
		}
	}

	// Each shown star flies off; only the first carries the callback, so it runs once.
	public void SendStarsToTarget(Action onFirstStarArrivedCallback)
	{
		for (int i = 0; i < starsCount; i++)
		{
			if (OnSendStar != null)
			{
				OnSendStar(this, starSprites[i], i == 0 ? onFirstStarArrivedCallback : null);
			}
			starSprites[i].gameObject.SetActive(false);
		}
		starsCount = 0;
	}
}
