/*
 * Holds one special offer. The constructor stores each argument in a property whose setter is
 * private, so outside code cannot reassign these properties.
 */
using System;
using System.Collections.Generic;

public class IAPSpecialOffer {

    public string                       ID           { get; private set; }
    public string                       Product      { get; private set; }
    public float                        CountFactor  { get; private set; }
    public float                        PriceFactor  { get; private set; }
    public DateTime                     FinishedAt   { get; private set; }
    public string                       Payload      { get; private set; }
    public bool                         Redeemable   { get; private set; }
    public Dictionary<string, object>   CustomValues { get; private set; }

    public IAPSpecialOffer( string id, string product, float countFactor, float priceFactor, DateTime finishedAt, string payload, bool redeemable, Dictionary<string, object> customValues) {
        ID           = id;
        Product      = product;
        CountFactor  = countFactor;
        PriceFactor  = priceFactor;
        FinishedAt   = finishedAt;
        Payload      = payload;
        Redeemable   = redeemable;
        // The dictionary reference is stored as given, so whoever passed it in can still change
        // its entries.
        CustomValues = customValues;
    }

}
