using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

// The kingdom map: the current mega boss and its illusions (one MegaBossMapItem per life, the last
// being the mega boss itself), the knight in his equipment, and the buttons to the armor shop, the
// rating, the social screen and the options. A killed mega boss or illusion is struck off here and
// its skulls sent to the top bar.
public class UIMapSection : MonoBehaviour
{
	[SerializeField] private BoxCollider tapBlocker;
	[SerializeField] private tk2dSprite mapSprite;
	[SerializeField] private tk2dUIItem backButton;
	[SerializeField] private tk2dUIItem advancedButton;
	[SerializeField] private tk2dUIItem armorButton;
	[SerializeField] private tk2dSprite armorExclamationSprite;
	[SerializeField] private tk2dUIItem ratingButton;
	[SerializeField] private tk2dSprite ratingButtonSprite;
	[SerializeField] private tk2dSprite ratingExclamationSprite;
	[SerializeField] private tk2dUIItem socialButton;
	[SerializeField] private tk2dSprite socialFlareSprite;
	[SerializeField] private tk2dUIItem ressurrectionCrossButton;
	[SerializeField] private List<MegaBossMapItem> megaBossItemsList;
	[SerializeField] private Transform playerContainer;
	[SerializeField] private tk2dSprite playerBodySprite;
	[SerializeField] private tk2dSprite playerHelmetSprite;
	[SerializeField] private tk2dSprite playerLeftHandSprite;
	[SerializeField] private tk2dSprite playerRightHandSprite;
	[SerializeField] private tk2dSprite playerSwordSprite;
	[SerializeField] private ScrollWithText kingdomScroll;
	[SerializeField] private GameObject introContainer;
	[SerializeField] private tk2dTextMesh introText;
	[SerializeField] private tk2dUIItem introTapButton;

	public event Action<Constants.Gameplay.CurrencyTypes, BigInteger, DateTime> OnNeedToUpdateCurrency;
	public event Action OnDisableCalled;

	private void DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes type, BigInteger amount, DateTime updateDate)
	{
		if (OnNeedToUpdateCurrency != null)
		{
			OnNeedToUpdateCurrency(type, amount, updateDate);
		}
	}

	public tk2dUIItem BackButton { get { return backButton; } }
	public tk2dUIItem AdvancedButton { get { return advancedButton; } }
	public tk2dUIItem ArmorButton { get { return armorButton; } }
	public tk2dUIItem RatingButton { get { return ratingButton; } }
	public tk2dSprite RatingButtonSprite { get { return ratingButtonSprite; } }
	public tk2dUIItem SocialButton { get { return socialButton; } }
	public tk2dUIItem RessurrectionCrossButton { get { return ressurrectionCrossButton; } }

	public void Init()
	{
		transform.position = new Vector3(0f, 0f, transform.position.z);
		tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, tapBlocker.size.z);
		// The map is scaled to cover the screen whatever its aspect.
		float scale = Mathf.Max(MainManager.Instance.GlobalCameraRect.size.x / mapSprite.GetBounds().size.x, MainManager.Instance.GlobalCameraRect.size.y / mapSprite.GetBounds().size.y);
		mapSprite.scale = new Vector3(mapSprite.scale.x * scale, mapSprite.scale.y * scale, 1f);
		backButton.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMin + backButton.GetComponent<Collider>().bounds.extents.x + Constants.UI.UIScreenOffset,
			MainManager.Instance.GlobalCameraRect.yMax - backButton.GetComponent<Collider>().bounds.extents.y - Constants.UI.UIScreenOffset,
			backButton.transform.position.z);
		advancedButton.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMax - advancedButton.GetComponent<Collider>().bounds.extents.x - Constants.UI.UIScreenOffset,
			backButton.transform.position.y,
			advancedButton.transform.position.z);
		socialFlareSprite.gameObject.SetActive(false);
		introContainer.SetActive(false);
	}

	// The map art of the kingdom the player is in.
	public void PostInit(int megaBossLevel)
	{
		mapSprite.SetSprite("map_" + ((megaBossLevel - 1) % 10 + 1).ToString("00"));
	}

	public void SetPlayerEquipment(ArmorData armor, EquipmentData sword)
	{
		playerBodySprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, armor.SpriteType + "_body");
		playerHelmetSprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, armor.SpriteType + "_head");
		playerLeftHandSprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, armor.SpriteType + "_left_hand");
		playerRightHandSprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, armor.SpriteType + "_right_hand");
		playerSwordSprite.SetSprite(MainManager.Instance.GameplayAtlas, "sword_" + sword.SpriteType);
	}

	// One item a life of the kingdom's mega boss: the illusions first, the mega boss last. Lives are
	// lost from the first item on, so the items before the remaining lives are struck off. The
	// knight stands at the first foe still alive (at the mega boss once the lands are cleared). The
	// markers go once the lands are cleared, as the call under the freeing flash says they are.
	public void SetPlayerProgress(int bossLevel, int megaBossLevel, float megaBossInitialLives, float megaBossLives, bool kingdomLandsCleared, bool clearingKingdomLandsNow, int worldLevel, int skullsBonus)
	{
		int initialLives = (int)megaBossInitialLives;
		int lives = (int)megaBossLives;
		for (int i = 0; i < megaBossItemsList.Count; i++)
		{
			bool used = i < initialLives;
			megaBossItemsList[i].gameObject.SetActive(used);
			if (used)
			{
				megaBossItemsList[i].SetData(megaBossLevel, i, initialLives - 1, i >= initialLives - lives, kingdomLandsCleared, worldLevel, skullsBonus);
			}
		}
		int playerIndex = Mathf.Clamp(initialLives - lives, 0, Mathf.Max(initialLives - 1, 0));
		if (megaBossItemsList.Count > 0)
		{
			Transform target = megaBossItemsList[Mathf.Min(playerIndex, megaBossItemsList.Count - 1)].transform;
			playerContainer.position = new Vector3(target.position.x - megaBossItemsList[0].GetBounds().size.x * 0.5f, target.position.y, playerContainer.position.z);
		}
		kingdomScroll.SetText(MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel) + " " + bossLevel);
		ressurrectionCrossButton.gameObject.SetActive(megaBossLevel <= MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses && !kingdomLandsCleared);
	}

	// The armor button always shows (its handler tells a locked armor shop from an open one); the
	// mark shows an armor waiting once the first kingdom has been freed.
	public void SetArmorAvailable(int worldLevel, int megaBossLevel, int megaBossLives, int armorIndexToUnlock)
	{
		int resetLevel = MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses;
		bool kingdomFreed = megaBossLevel > resetLevel || (megaBossLevel == resetLevel && megaBossLives <= 0);
		armorExclamationSprite.gameObject.SetActive(kingdomFreed && armorIndexToUnlock != -1);
	}

	public void SetRatingAvailable(bool available)
	{
		ratingExclamationSprite.gameObject.SetActive(available);
	}

	public void SetSocialFlare(bool isEnabled)
	{
		DOTween.Kill(socialFlareSprite.transform);
		socialFlareSprite.gameObject.SetActive(isEnabled);
		if (isEnabled)
		{
			socialFlareSprite.transform.DORotate(new Vector3(0f, 0f, -360f), 4f, RotateMode.FastBeyond360).SetLoops(-1).SetEase(Ease.Linear).SetUpdate(true);
		}
	}

	public MegaBossMapItem GetCurrentMegabossItem(int megaBossLevel)
	{
		return megaBossItemsList[Mathf.Clamp(Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - 1, 0, megaBossItemsList.Count - 1)];
	}

	// The beaten foe's item bursts and its skulls go to the top bar (the listener reads the amount).
	// The foe is given by the lives it had, so its item is the initial lives less those, as in
	// SetPlayerProgress.
	public void OnMegaBossKilledEffects(int megaBossLevel, int megaBossInitialLives, int beatenLives, bool forceComplete)
	{
		MegaBossMapItem item = megaBossItemsList[Mathf.Clamp(megaBossInitialLives - beatenLives, 0, megaBossItemsList.Count - 1)];
		DateTime updateDate = DateTime.Now;
		if (forceComplete)
		{
			DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes.Skulls, null, updateDate);
			return;
		}
		DOTween.Complete(item.transform);
		item.transform.DOPunchScale(Vector3.one * 0.3f, 0.5f).SetUpdate(true).OnComplete(() =>
		{
			DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes.Skulls, null, updateDate);
		});
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CoinCollect);
	}

	// The first-launch story over the map, until the player taps (or 4 s). The caller's result list
	// is left as it is.
	public IEnumerator ShowIntroCoroutine(List<int> result)
	{
		introContainer.SetActive(true);
		bool tapped = false;
		Action onTap = () => tapped = true;
		introTapButton.OnClick += onTap;
		introText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ALongTimeAgo);
		float timer = 0f;
		while (!tapped && timer < 4f)
		{
			timer += Time.unscaledDeltaTime;
			yield return null;
		}
		introTapButton.OnClick -= onTap;
	}

	public void CleanUpIntro()
	{
		introContainer.SetActive(false);
	}

	private void OnDisable()
	{
		if (OnDisableCalled != null)
		{
			OnDisableCalled();
		}
	}
}
