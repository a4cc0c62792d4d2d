using UnityEngine;
using Xunit;
using static Constants.Gameplay;

// The texts the game fills with figures, shown by the classes that fill them.
public class ShopAndTextTests
{
	[Fact]
	public void TextsHoldThePlacesTheirCallersFill()
	{
		MainManager game = Boot.Game(true);

		// The two artefacts whose row shows a live figure from GameplayManager's callbacks.
		ArtefactItem treasures = new GameObject("treasures").AddComponent<ArtefactItem>();
		SceneBuilder.Fill(treasures, 1);
		treasures.Init(game.ArtefactsDataDictionary[ArtefactTypes.IncreaseMaxTreasures]);
		treasures.SetGetMaxTreasuresCallback(() => 37);
		treasures.SetData(0, 0);
		Assert.EndsWith("37", SceneBuilder.Field<tk2dTextMesh>(treasures, "descriptionText").text);
		ArtefactItem potions = new GameObject("potions").AddComponent<ArtefactItem>();
		SceneBuilder.Fill(potions, 1);
		potions.Init(game.ArtefactsDataDictionary[ArtefactTypes.ExtendedPotionTime]);
		potions.SetGetTotalPotionDurationCallback(() => 456);
		potions.SetData(0, 0);
		Assert.Contains("456", SceneBuilder.Field<tk2dTextMesh>(potions, "descriptionText").text);

		// The chest exchange step as GameplayManager sets it: the chests, then the gold they bring.
		TutorialOverlay overlay = new GameObject("overlay").AddComponent<TutorialOverlay>();
		SceneBuilder.Fill(overlay, 1);
		overlay.SetData(TutorialTypes.TreasureChestExchange, textParams: new[] { "12", "3.4K" });
		string text = SceneBuilder.Field<tk2dTextMesh>(overlay, "text").text;
		Assert.True(text.IndexOf("12") >= 0 && text.IndexOf("12") < text.IndexOf("3.4K"), text);

		// A compact timer counts whole hours beside the minutes and seconds.
		Assert.Equal("1h 30m 0s", game.GetCompactTimerString(System.TimeSpan.FromMinutes(90)));
	}
}
