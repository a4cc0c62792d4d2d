using System;
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;
using ScottGarland;


public class GOWCustomWrapper : MonoBehaviour, IGOWWrapper {

    private const string USEATR_DIAMONDS   = "diamonds";
    private const string USEATR_SKULLS     = "skulls";
    private const string USEATR_BOSS_NUMBER = "bossNumber";
    private const string USEATR_WORLD_LEVEL = "prestigeLevel";
    private const string USEATR_HERO_LEVEL  = "knightLevel";
    
    private List<string>              _availableSpecialOfferIDsList;
    private Dictionary<string, object> _userAttributesDictionary;

    public event Action<IAPSpecialOffer> OnSpecialOfferAppeared    = delegate {};
    public event Action<IAPSpecialOffer> OnSpecialOfferDisappeared = delegate {};

    public Dictionary<string,IAPSpecialOffer> SpecialOffersDictionary { get; private set; }
    public string                              StoreName                { get; private set; }

    public void Init() {
        SpecialOffersDictionary     = new Dictionary<string, IAPSpecialOffer>();
        StoreName = "GooglePlay";
        _availableSpecialOfferIDsList  = new List<string> { 
            "com.branelio.tapknight.megapack",
            "com.branelio.tapknight.25x1h",
            "com.branelio.tapknight.25x1w",

            "com.branelio.tapknight.diamonds01",
            "com.branelio.tapknight.diamonds02",
            "com.branelio.tapknight.diamonds03",
            "com.branelio.tapknight.diamonds04",
            "com.branelio.tapknight.diamonds05",
            "com.branelio.tapknight.diamonds06"
        };
        _userAttributesDictionary = new Dictionary<string, object>{
            { USEATR_DIAMONDS,    null },
            { USEATR_SKULLS,      null },
            { USEATR_BOSS_NUMBER, null },
            { USEATR_WORLD_LEVEL, null },
            { USEATR_HERO_LEVEL,  null },
        };

        GameOfWhales.Init(StoreName);
            
        GameOfWhales.Instance.OnSpecialOfferAppeared    += HandleGOWSpecialOfferAppeared;
        GameOfWhales.Instance.OnSpecialOfferedDisappeared += HandleGOWSpecialOfferDisappeared;
    }

    public void SetPushNotificationsEnabled( bool setEnabled ) {
        GameOfWhales.Instance.SetPushNotificationsEnable( setEnabled );
    }

    public void UpdateNotificationsToken( string token ) {
        string tokenType = null;
        #if ( UNITY_IOS && !UNITY_EDITOR )
        tokenType = "apns";
        #elif ( UNITY_ANDROID && !UNITY_EDITOR )
        tokenType = "gcm";
        #else
        Debug.LogError("This OS is not supported!");
        #endif

        if( tokenType != null && (!string.IsNullOrEmpty(token)) ){
            GameOfWhales.Instance.UpdateToken( token, tokenType );
        }
    }

    public void Acquire( string currency, long amount, string source, long number, string place ){
        GameOfWhales.Instance.Acquire(currency, amount, source, number, place);
    }

    public void Consume( string currency, long number, string sink, long amount, string place ){
        GameOfWhales.Instance.Consume(currency, number, sink, amount, place);
    }

    public void LogInAppPurchase( string productIdentifier, string transactionIdentifier, string transactionReceipt, string rawPurchaseData, double price, string currency ){
        try {
            var storedata = new JSONObject();
            var payloadJSON = JSONObject.Parse(rawPurchaseData);
            var payload = new JSONObject();
            payload.Add("json", payloadJSON.ToString().Replace("\\", "\\\\").Replace("\"", "\\\""));
            payload.Add("signature", transactionReceipt);
            storedata.Add("Store", StoreName);
            storedata.Add("TransactionID", transactionIdentifier);
            storedata.Add("Payload", payload.ToString().Replace("\\", "\\\\").Replace("\"", "\\\""));
            GameOfWhales.Instance.InAppPurchased( productIdentifier, price, currency, transactionIdentifier, storedata.ToString() );
        } catch (Exception ex) {
            MainManager.Instance.Fabric.RecordCustomException("sensei_exc", "log iap from gow exception! gowcw:128", ex.Message);
        }
    }

    public void SetUserAttributes(BigInteger diamonds, BigInteger skulls, int bossesKilledSinceLastReborn, int worldLevel, int heroLevel ) {
        _userAttributesDictionary[ USEATR_DIAMONDS ]    = Utils.ConvertBigIntegerToLong(diamonds);
        _userAttributesDictionary[ USEATR_SKULLS ]      = Utils.ConvertBigIntegerToLong(skulls);
        _userAttributesDictionary[ USEATR_BOSS_NUMBER ] = bossesKilledSinceLastReborn + 1;
        _userAttributesDictionary[ USEATR_WORLD_LEVEL ] = worldLevel;
        _userAttributesDictionary[ USEATR_HERO_LEVEL ]  = heroLevel;

        GameOfWhales.Instance.Profile( _userAttributesDictionary );
    }

    private void HandleGOWSpecialOfferAppeared(SpecialOffer offer) {
        if( _availableSpecialOfferIDsList.Contains( offer.product ) ) {
            var offerObj = new IAPSpecialOffer( offer.id,
                                                offer.product,
                                                offer.countFactor,
                                                offer.priceFactor,
                                                offer.finishedAt,
                                                offer.payload,
                                                offer.redeemable,
                                                new Dictionary<string,object>(offer.customValues) );
            if( !SpecialOffersDictionary.ContainsKey(offer.id) ) {
                SpecialOffersDictionary.Add(offer.id, offerObj);
            }

            OnSpecialOfferAppeared(offerObj);
        }
    }

    private void HandleGOWSpecialOfferDisappeared(SpecialOffer offer) {
        if( _availableSpecialOfferIDsList.Contains( offer.product ) ) {
            if (offer == null) {
                MainManager.Instance.Fabric.RecordCustomException("sensei_exc", "special offer is null, GOWCW:174", "will exit now");
                MainManager.Instance.Fabric.Crash();
            }

            var offerObj = new IAPSpecialOffer( offer.id,
                                                offer.product,
                                                offer.countFactor,
                                                offer.priceFactor,
                                                offer.finishedAt,
                                                offer.payload,
                                                offer.redeemable,
                                                new Dictionary<string,object>(offer.customValues) );
            if( SpecialOffersDictionary.ContainsKey(offer.id) ) {
                SpecialOffersDictionary.Remove(offer.id);
            }

            OnSpecialOfferDisappeared(offerObj);
        }
    }

}
