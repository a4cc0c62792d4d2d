using System;
using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

// The potions screen: the recipe list (one PotionItem per potion, unlocked ones shown), the
// ingredient shelf (the IngredientButtons placed in the scene), the pot with its slots, and the
// create, reset, research and roulette buttons. Selecting a recipe marks its ingredients on the
// shelf; clicked ingredients fly into the pot, and the pot's content decides what Create makes.
public class UIPotionSection : MonoBehaviour
{
	[SerializeField] private BoxCollider tapBlocker;
	[SerializeField] private tk2dTiledSprite background;
	[SerializeField] private tk2dUIItem closeButton;
	[SerializeField] private ScrollWithText titleScroll;
	[SerializeField] private UICurrencyPad diamondsPad;
	[SerializeField] private tk2dUIScrollableArea potionsScrollBar;
	[SerializeField] private Transform potionItemsContainer;
	[SerializeField] private Transform ingredientButtonsContainer;
	[SerializeField] private PotionResearchItem researchItem;
	[SerializeField] private tk2dSprite potSprite;
	[SerializeField] private List<Transform> potSlots;
	[SerializeField] private tk2dUIItem createButton;
	[SerializeField] private tk2dSprite createButtonSprite;
	[SerializeField] private tk2dUIItem resetButton;
	[SerializeField] private tk2dSprite resetButtonSprite;
	[SerializeField] private tk2dUIItem rouletteButton;
	[SerializeField] private tk2dSprite rouletteButtonSprite;
	[SerializeField] private GameObject ladyContainer;

	private List<PotionItem> potionItemsList;
	private List<Constants.Gameplay.IngredientTypes> ingredientsInPotList = new List<Constants.Gameplay.IngredientTypes>();
	private List<tk2dSprite> potIngredientSpritesList = new List<tk2dSprite>();
	private Transform diamondsPadParent;
	private bool createAvailable;

	public event Action OnNeedToUpdateIngredientButtons;
	public event Action OnRecipeSelectionChanged;

	public void DispatchOnNeedToUpdateIngredientButtons()
	{
		if (OnNeedToUpdateIngredientButtons != null)
		{
			OnNeedToUpdateIngredientButtons();
		}
	}

	private void DispatchOnRecipeSelectionChanged()
	{
		if (OnRecipeSelectionChanged != null)
		{
			OnRecipeSelectionChanged();
		}
	}

	public tk2dUIItem CloseButton { get { return closeButton; } }
	public tk2dUIItem CreateButton { get { return createButton; } }
	public tk2dUIItem ResetButton { get { return resetButton; } }
	public tk2dUIItem RouletteButton { get { return rouletteButton; } }
	public tk2dSprite RouletteButtonSprite { get { return rouletteButtonSprite; } }
	public UICurrencyPad DiamondsPad { get { return diamondsPad; } }
	public PotionResearchItem ResearchItem { get { return researchItem; } }
	public Dictionary<Constants.Gameplay.IngredientTypes, IngredientButton> IngredientButtonsDictionary { get; private set; }

	public void Init()
	{
		transform.position = new Vector3(0f, 0f, transform.position.z);
		tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, tapBlocker.size.z);
		background.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100f), Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100f));
		closeButton.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMax - closeButton.GetComponent<Collider>().bounds.extents.x - Constants.UI.UIScreenOffset,
			MainManager.Instance.GlobalCameraRect.yMax - closeButton.GetComponent<Collider>().bounds.extents.y - Constants.UI.UIScreenOffset,
			closeButton.transform.position.z);
		titleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Potions));
		diamondsPad.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMin + diamondsPad.GetBounds().extents.x + Constants.UI.UIScreenOffset,
			closeButton.transform.position.y,
			diamondsPad.transform.position.z);
		diamondsPadParent = diamondsPad.transform.parent;

		// The shelf buttons are placed in the scene, each with its own ingredient type.
		IngredientButtonsDictionary = new Dictionary<Constants.Gameplay.IngredientTypes, IngredientButton>();
		foreach (IngredientButton button in ingredientButtonsContainer.GetComponentsInChildren<IngredientButton>(true))
		{
			button.Init();
			IngredientButtonsDictionary.Add(button.AssociatedType, button);
		}

		// One recipe row per potion, in balance order; rows stack downward from the container.
		potionItemsList = new List<PotionItem>();
		for (int i = 0; i < MainManager.Instance.PotionsDataList.Count; i++)
		{
			PotionItem item = Instantiate(MainManager.Instance.PotionItemPrefab).GetComponent<PotionItem>();
			item.Init(MainManager.Instance.PotionsDataList[i].Type);
			item.transform.SetParent(potionItemsContainer, false);
			item.transform.localPosition = new Vector3(0f, -item.GetBounds().extents.y - i * item.GetBounds().size.y, item.transform.localPosition.z);
			item.OnPotionRecipeSelected += HandlePotionItemOnPotionRecipeSelected;
			potionItemsList.Add(item);
		}

		ResetRecipe(true);
		SetCreateAvailable(null, null, true, false);
		SetResetAvailable(false, true);
	}

	public void SetDiamondData(string diamonds)
	{
		diamondsPad.SetText(diamonds);
	}

	// During the tutorial that pays diamonds the pad is moved under the given parent (the top
	// overlay), so it shows above the fade; it goes back to the section afterwards.
	public void SetDiamondsTutorialMode(bool tutorialMode, Transform tutorialParent = null)
	{
		Vector3 position = diamondsPad.transform.position;
		diamondsPad.transform.SetParent(tutorialMode ? tutorialParent : diamondsPadParent, true);
		float z = tutorialMode ? tutorialParent.position.z - 1f : diamondsPadParent.position.z - 1f;
		diamondsPad.transform.position = new Vector3(position.x, position.y, z);
	}

	public void SetLadyEnabled(bool isEnabled)
	{
		ladyContainer.SetActive(isEnabled);
	}

	// The roulette button appears once a researched potion needs a black ingredient.
	public void SetRouletteEnabled(bool isEnabled, bool instant)
	{
		DOTween.Kill(rouletteButton.transform, true);
		rouletteButton.gameObject.SetActive(isEnabled);
		if (isEnabled && !instant)
		{
			rouletteButton.transform.localScale = Vector3.zero;
			rouletteButton.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutQuad);
		}
	}

	// Only researched potions are listed; the scroll length follows their count.
	public void SetUnlockedPotions(int potionsUnlocked)
	{
		for (int i = 0; i < potionItemsList.Count; i++)
		{
			potionItemsList[i].gameObject.SetActive(i < potionsUnlocked);
		}
		if (potionItemsList.Count > 0)
		{
			potionsScrollBar.ContentLength = Mathf.Min(potionsUnlocked, potionItemsList.Count) * potionItemsList[0].GetBounds().size.y;
		}
	}

	// Potions never brewed keep their "new" mark.
	public void SetUsedPotions(List<Constants.Gameplay.PotionTypes> usedPotions)
	{
		foreach (PotionItem item in potionItemsList)
		{
			item.WasUsed = usedPotions.Contains(item.AssociatedType);
		}
	}

	public PotionItem GetPotionItemByIndex(int index)
	{
		return potionItemsList[index];
	}

	// The shelf button of the recipe's n-th ingredient.
	public IngredientButton GetPotionIngredientButtonByIndex(int potionIndex, int ingredientIndex)
	{
		return IngredientButtonsDictionary[MainManager.Instance.PotionsDataList[potionIndex].NeededIngredientsList[ingredientIndex]];
	}

	public Bounds GetCreateButtonBounds()
	{
		return createButtonSprite.GetBounds();
	}

	public bool GetIfAnyPotionIsSelected()
	{
		return potionItemsList.Exists(item => item.IsSelected);
	}

	public void ResetRecipeSelection()
	{
		foreach (PotionItem item in potionItemsList)
		{
			item.IsSelected = false;
		}
		foreach (IngredientButton button in IngredientButtonsDictionary.Values)
		{
			button.IsSelected = false;
		}
		DispatchOnRecipeSelectionChanged();
	}

	public bool PotIsFull()
	{
		return ingredientsInPotList.Count >= potSlots.Count;
	}

	public bool PotIsEmpty()
	{
		return ingredientsInPotList.Count == 0;
	}

	public bool GetIngredientIsAlreadyInPot(Constants.Gameplay.IngredientTypes type)
	{
		return ingredientsInPotList.Contains(type);
	}

	public HashSet<Constants.Gameplay.IngredientTypes> GetIngredientsInPot()
	{
		return new HashSet<Constants.Gameplay.IngredientTypes>(ingredientsInPotList);
	}

	// A full pot of one group (other than black, the rarest) can be crafted into an ingredient of
	// the next group.
	public Constants.Gameplay.IngredientGroups? GetIngredientGroupMatchingType()
	{
		if (!PotIsFull())
		{
			return null;
		}
		Constants.Gameplay.IngredientGroups group = Constants.Gameplay.GetGroupForIngredient(ingredientsInPotList[0]);
		if (group == Constants.Gameplay.IngredientGroups.Black || !ingredientsInPotList.TrueForAll(ingredient => Constants.Gameplay.GetGroupForIngredient(ingredient) == group))
		{
			return null;
		}
		return group;
	}

	// The researched potion whose recipe is exactly what the pot holds, in any order.
	public Constants.Gameplay.PotionTypes? GetPotionBlueprintMatchingType(int potionsUnlocked)
	{
		if (!PotIsFull())
		{
			return null;
		}
		HashSet<Constants.Gameplay.IngredientTypes> inPot = GetIngredientsInPot();
		for (int i = 0; i < potionsUnlocked && i < MainManager.Instance.PotionsDataList.Count; i++)
		{
			if (inPot.SetEquals(MainManager.Instance.PotionsDataList[i].NeededIngredientsList))
			{
				return MainManager.Instance.PotionsDataList[i].Type;
			}
		}
		return null;
	}

	// Create works for a matching recipe, or for a one-group pot once the Alchemy artefact is owned.
	public void SetCreateAvailable(Constants.Gameplay.IngredientGroups? ingredientGroup, Constants.Gameplay.PotionTypes? potionType, bool instant, bool alchemyAvailable)
	{
		bool available = potionType != null || (ingredientGroup != null && alchemyAvailable);
		createButton.enabled = available;
		createButtonSprite.SetSprite(available ? "btnGreen" : "btnUnavailable");
		if (available && !createAvailable && !instant)
		{
			DOTween.Complete(createButton.transform);
			createButton.transform.DOPunchScale(Vector3.one * 0.2f, 0.3f);
		}
		createAvailable = available;
	}

	public void SetResetAvailable(bool available, bool instant)
	{
		resetButton.enabled = available;
		resetButtonSprite.SetSprite(available ? "btn" : "btnUnavailable");
		if (!instant)
		{
			DOTween.Complete(resetButton.transform);
			resetButton.transform.DOPunchScale(Vector3.one * 0.1f, 0.2f);
		}
	}

	// The clicked shelf icon is copied and flies into the next free slot. While a tutorial runs the
	// copy flies at the given depth (the top overlay's), so it stays visible over the fade.
	public void AddIngredient(Constants.Gameplay.IngredientTypes type, tk2dSprite ingredientIcon, Container2<Constants.Gameplay.TutorialGroups, int> activeTutorial, float tutorialZ)
	{
		Transform slot = potSlots[ingredientsInPotList.Count];
		ingredientsInPotList.Add(type);

		tk2dSprite sprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		sprite.SetSprite(ingredientIcon.Collection, ingredientIcon.spriteId);
		sprite.transform.parent = transform;
		float z = activeTutorial != null ? tutorialZ - 1f : slot.position.z;
		sprite.transform.position = new Vector3(ingredientIcon.transform.position.x, ingredientIcon.transform.position.y, z);
		potIngredientSpritesList.Add(sprite);
		MainManager.Instance.Pool.GetArcSequence(sprite, new Vector3(slot.position.x, slot.position.y, z), true).OnComplete(() =>
		{
			sprite.transform.position = new Vector3(slot.position.x, slot.position.y, z);
		});
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.IngredientCollect);
	}

	// Empties the pot; the ingredient icons fade out unless instant. The shelf is redrawn, as the
	// ingredients that were in the pot are free again.
	public void ResetRecipe(bool instant)
	{
		ingredientsInPotList.Clear();
		foreach (tk2dSprite sprite in potIngredientSpritesList)
		{
			DOTween.Kill(sprite, true);
			DOTween.Kill(sprite.transform);
			if (instant)
			{
				MainManager.Instance.Pool.FinishUsingSprite(sprite);
			}
			else
			{
				tk2dSprite fading = sprite;
				DOTween.ToAlpha(() => fading.color, c => fading.color = c, 0f, 0.25f).SetUpdate(true).OnComplete(() =>
				{
					fading.color = Color.white;
					MainManager.Instance.Pool.FinishUsingSprite(fading);
				});
			}
		}
		potIngredientSpritesList.Clear();
		DispatchOnNeedToUpdateIngredientButtons();
	}

	// The pot's ingredients are used up; the potion rises from the pot top and the caller takes it
	// from there.
	public void CraftPotionAndResetRecipe(Constants.Gameplay.PotionTypes potionType, Action<Vector3> onPotionCreatedCallback)
	{
		ResetRecipe(false);
		potSprite.transform.DOPunchScale(Vector3.one * 0.15f, 0.4f);
		Vector3 potTop = potSprite.transform.position + Vector3.up * potSprite.GetBounds().extents.y - Vector3.forward * 5f;
		if (onPotionCreatedCallback != null)
		{
			onPotionCreatedCallback(potTop);
		}
	}

	// The crafted ingredient comes out of the pot while the diamonds paid float up from Create.
	public void CraftIngredientAndResetRecipe(Constants.Gameplay.IngredientTypes type, BigInteger cost)
	{
		ResetRecipe(false);
		CustomTextMesh costText = MainManager.Instance.Pool.GetNextDynamicText();
		costText.transform.position = createButton.transform.position - Vector3.forward * 5f;
		costText.TextMeshComponent.text = "-" + MainManager.Instance.WrapBigInteger(cost);
		costText.transform.DOBlendableMoveBy(Vector3.up, 1f).OnComplete(() =>
		{
			MainManager.Instance.Pool.FinishUsingText(costText);
		});
		CreateNewIngredientAndSendItToInventory(type, false);
	}

	// A new ingredient (from the roulette or from crafting) flies to its shelf button, which is then
	// refreshed.
	public void CreateNewIngredientAndSendItToInventory(Constants.Gameplay.IngredientTypes type, bool fromRoulette)
	{
		Vector3 start = fromRoulette ? rouletteButton.transform.position : potSprite.transform.position;
		IngredientButton target = IngredientButtonsDictionary[type];
		tk2dSprite sprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		sprite.SetSprite(MainManager.Instance.UIAtlas, Constants.Gameplay.GetIngredientSpriteName(type));
		sprite.transform.parent = transform;
		sprite.transform.position = new Vector3(start.x, start.y, target.transform.position.z - 5f);
		MainManager.Instance.Pool.GetArcSequence(sprite, target.GetIconPosition() - Vector3.forward * 5f, true).OnComplete(() =>
		{
			MainManager.Instance.Pool.FinishUsingSprite(sprite);
			DispatchOnNeedToUpdateIngredientButtons();
		});
	}

	// Selecting a recipe marks its ingredients on the shelf; only one recipe is selected at a time.
	private void HandlePotionItemOnPotionRecipeSelected(PotionItem target)
	{
		foreach (PotionItem item in potionItemsList)
		{
			item.IsSelected = item == target;
		}
		List<Constants.Gameplay.IngredientTypes> recipe = MainManager.Instance.PotionsDataDictionary[target.AssociatedType].NeededIngredientsList;
		foreach (var pair in IngredientButtonsDictionary)
		{
			pair.Value.IsSelected = recipe.Contains(pair.Key);
		}
		DispatchOnRecipeSelectionChanged();
	}
}
