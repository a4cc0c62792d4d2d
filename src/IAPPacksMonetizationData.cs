/*
 * Reads the contents of a purchasable pack from a JSON object: diamond and skull amounts as
 * decimal strings parsed into BigInteger, a chest-to-coin multiplier, and an amount for each
 * ingredient group. MonetizationData builds one for its starter pack and one for its mega pack.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using ScottGarland;
using UnityEngine;
using Constants;

public class IAPPacksMonetizationData {

    public IAPPacksMonetizationData(JSONObject json) {
        Diamonds = new BigInteger(json.GetString("d"));
        Skulls = new BigInteger(json.GetString("s"));
        ChestsToCoinsMultiplier = (int)json.GetNumber("c");
        // The "i" array is matched to Gameplay.INGREDIENT_GROUPS by position, so entry 0 belongs
        // to the first group, and so on. It needs at least as many entries as there are groups,
        // and any extra entries are ignored.
        JSONArray ingredientsArray = json.GetArray("i");
        IngredientsDictionary = new Dictionary<Gameplay.IngredientGroups, int>();
        for (int i = 0; i < Gameplay.INGREDIENT_GROUPS.Length; i++) {
            IngredientsDictionary.Add(Gameplay.INGREDIENT_GROUPS[i], (int)ingredientsArray[i].Number);
        }
    }

    public BigInteger Diamonds { get; private set; }

    public BigInteger Skulls { get; private set; }

    public int ChestsToCoinsMultiplier { get; private set; }

    public Dictionary<Gameplay.IngredientGroups, int> IngredientsDictionary { get; private set; }

    public override string ToString() {
        return string.Format("[IAPPacksMonetizationData: Diamonds={0}, Skulls={1}, ChestsToCoinsMultiplier={2}, IngredientsDictionary={3}]", Diamonds, Skulls, ChestsToCoinsMultiplier, IngredientsDictionary);
    }
}
