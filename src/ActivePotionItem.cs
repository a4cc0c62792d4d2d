using System;
using UnityEngine;

// A row of the active potions window: the potion's icon and name and the time it has left.
public class ActivePotionItem : MonoBehaviour
{
	[SerializeField] private tk2dSprite iconSprite;
	[SerializeField] private tk2dTextMesh nameText;
	[SerializeField] private tk2dTextMesh timeLeftText;

	public void SetData(Constants.Gameplay.PotionTypes type, int secondsLeft)
	{
		iconSprite.SetSprite(MainManager.Instance.UIAtlas, "potion_" + ((int)type).ToString("00"));
		nameText.text = MainManager.Instance.PotionsDataDictionary[type].NameData.GetName();
		TimeSpan timeLeft = TimeSpan.FromSeconds(Mathf.Max(secondsLeft, 0));
		timeLeftText.text = ((int)timeLeft.TotalMinutes).ToString("00") + ":" + timeLeft.Seconds.ToString("00");
	}
}
