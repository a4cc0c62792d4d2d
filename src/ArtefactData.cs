/*
 * Builds an artefact's static description from a descriptor key and a JSON price array, with one
 * price per upgrade level. It also creates a localized name and description lookup keyed by the
 * artefact type.
 */
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;
using ScottGarland;

public class ArtefactData
{
	public int OrderID { get; set; }
	public int SpriteID { get; private set; }
	public Constants.Gameplay.ArtefactTypes Type { get; private set; }
	public List<BigInteger> UpgradePriceList { get; private set; }
	public int TotalLevels { get { return UpgradePriceList == null ? 0 : UpgradePriceList.Count; } }

	public StringWithDescriptionNameData NameData { get; private set; }
	
	/** Methods **/
	public ArtefactData(int orderID, int spriteID, string descriptorKey, JSONArray pricesJSONArray)
	{
		OrderID = orderID;
		SpriteID = spriteID;
		// Enum.Parse is case-sensitive here and throws if the key names no ArtefactTypes member.
		Type = (Constants.Gameplay.ArtefactTypes)Enum.Parse(typeof(Constants.Gameplay.ArtefactTypes), descriptorKey);

		UpgradePriceList = new List<BigInteger>();
		foreach(JSONValue priceJSONObject in pricesJSONArray)
			UpgradePriceList.Add((BigInteger)(int)priceJSONObject.Number);

		NameData = new StringWithDescriptionNameData("Artefact" + Type);
	}
}
