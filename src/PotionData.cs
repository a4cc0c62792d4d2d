using System;
using System.Collections.Generic;

using Boomlagoon.JSON;

// A potion recipe from the balance data: "item<N>": { "duration": seconds, "ingredients": [names] },
// where N is the PotionTypes value (also the number of its "potion_NN" sprite).
public class PotionData
{
	public Constants.Gameplay.PotionTypes Type { get; private set; }
	public int Duration { get; private set; }
	public List<Constants.Gameplay.IngredientTypes> NeededIngredientsList { get; private set; }
	public StringWithDescriptionNameData NameData { get; private set; }

	public PotionData(string key, JSONObject json)
	{
		Type = (Constants.Gameplay.PotionTypes)int.Parse(key.Substring(key.IndexOf("item") + 4));
		Duration = (int)json.GetNumber("duration");

		// Ingredient names must match IngredientTypes names, or Enum.Parse throws.
		NeededIngredientsList = new List<Constants.Gameplay.IngredientTypes>();
		foreach (JSONValue ingredient in json.GetArray("ingredients"))
			NeededIngredientsList.Add((Constants.Gameplay.IngredientTypes)Enum.Parse(typeof(Constants.Gameplay.IngredientTypes), ingredient.Str));

		// The localization id is "Potion" plus the enum name: "Name|Description".
		NameData = new StringWithDescriptionNameData("Potion" + Type);
	}
}
