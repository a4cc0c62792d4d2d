using System.Collections.Generic;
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
}
