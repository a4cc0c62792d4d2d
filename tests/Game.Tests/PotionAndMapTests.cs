using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Xunit;
using static Constants.Gameplay;

// The potion and map sections as GameplayManager drives them: what Create makes of a pot, the shelf after the pot is
// emptied, and the map item a beaten mega boss life bursts.
public class PotionAndMapTests
{
	// The section as the scene holds it, with a pot of three slots.
	static UIPotionSection Potions()
	{
		UIPotionSection section = new GameObject("PotionSection").AddComponent<UIPotionSection>();
		SceneBuilder.Fill(section, 1);
		for (int i = 0; i < 3; i++)
		{
			SceneBuilder.Field<List<Transform>>(section, "potSlots").Add(SceneBuilder.Child(section, "slot" + i, typeof(Transform), 0).transform);
		}
		return section;
	}

	// Create crafts a one-group pot into an ingredient before it looks for a recipe, so every shipped recipe mixes
	// groups and, put in the pot, is brewed as its own potion.
	[Fact]
	public void EveryShippedRecipeInThePotBrewsItsPotion()
	{
		MainManager game = Boot.Game(true);
		UIPotionSection section = Potions();
		tk2dSprite icon = new GameObject("icon").AddComponent<tk2dSprite>();
		foreach (PotionData potion in game.PotionsDataList)
		{
			potion.NeededIngredientsList.ForEach(ingredient => section.AddIngredient(ingredient, icon, null, 0f));
			Assert.True(section.GetIngredientGroupMatchingType() == null, potion.Type + " is one colour group");
			Assert.Equal(potion.Type, section.GetPotionBlueprintMatchingType(game.PotionsDataList.Count));
			section.ResetRecipe(true);
		}
	}

	// Reset and the brew empty the pot; the shelf is then redrawn (GameplayManager listens) with the pot empty.
	[Fact]
	public void EmptyingThePotRedrawsTheShelf()
	{
		Boot.Game(true);
		UIPotionSection section = Potions();
		section.AddIngredient(IngredientTypes.Grass, new GameObject("icon").AddComponent<tk2dSprite>(), null, 0f);
		bool? grassInPot = null;
		section.OnNeedToUpdateIngredientButtons += () => grassInPot = section.GetIngredientIsAlreadyInPot(IngredientTypes.Grass);

		section.ResetRecipe(false);
		Assert.False(grassInPot);
	}

	// GameplayManager passes the lives the beaten foe had: with 5 lives the first illusion is item 0, not the mega boss.
	[Fact]
	public void BeatenLifeBurstsItsOwnMapItem()
	{
		Boot.Game(true);
		UIMapSection map = new GameObject("MapSection").AddComponent<UIMapSection>();
		SceneBuilder.Fill(map, 1);
		List<MegaBossMapItem> items = SceneBuilder.Field<List<MegaBossMapItem>>(map, "megaBossItemsList");
		int lives = GetInitialMegaBossLives(2);
		for (int i = 0; i < lives; i++)
		{
			items.Add((MegaBossMapItem)SceneBuilder.Child(map, "item" + i, typeof(MegaBossMapItem), 1));
		}
		int skullUpdates = 0;
		map.OnNeedToUpdateCurrency += (type, amount, date) => skullUpdates++;

		map.OnMegaBossKilledEffects(2, lives, lives, false);
		Assert.Equal(5, lives);
		Assert.True(DOTween.IsTweening(items[0].transform));
		Assert.False(DOTween.IsTweening(items[lives - 1].transform));
		Boot.Step(0.1f, 10);
		Assert.Equal(1, skullUpdates);
	}
}
