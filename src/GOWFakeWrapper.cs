/*
 * Implements IGOWWrapper without contacting any service. Init only creates an empty offer
 * dictionary and sets the store name to "Fake", and every other method does nothing. No code in
 * this class raises the offer events or adds offers, so the dictionary stays empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ScottGarland;

public class GOWFakeWrapper : MonoBehaviour, IGOWWrapper {
     
    public event Action<IAPSpecialOffer> OnSpecialOfferAppeared    = delegate{};
    public event Action<IAPSpecialOffer> OnSpecialOfferDisappeared = delegate{};

    public Dictionary<string,IAPSpecialOffer>  SpecialOffersDictionary { get; private set; }
    public string                               StoreName                { get; private set; }

    /// <summary>
    /// SpecialOffersDictionary and StoreName are null until this runs, so Init must be called
    /// before they are read.
    /// </summary>
    public void Init() {

        SpecialOffersDictionary    = new Dictionary<string, IAPSpecialOffer>();
        StoreName = "Fake";

    }

    public void SetPushNotificationsEnabled( bool setEnabled ) {
    }

    public void UpdateNotificationsToken( string token ) {
    }

    public void Acquire( string currency, long amount, string source, long number, string place ){
    }

    public void Consume( string currency, long number, string sink, long amount, string place ){
    }

    public void LogInAppPurchase( string productIdentifier, string transactionIdentifier, string transactionReceipt, string rawPurchaseData, double price, string currency ){
    }

    public void SetUserAttributes(BigInteger diamonds, BigInteger skulls, int bossesKilledSinceLastReborn, int worldLevel, int heroLevel ) {
    }

}
