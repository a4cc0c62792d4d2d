/*
 * Contract for a service that keeps special offers in a dictionary keyed by string and raises
 * events as they appear and disappear. It also gives the store name, turns push notifications on
 * or off, takes their token, logs currency acquired and consumed, logs in-app purchases with
 * receipt and price data, and sets user attributes from player progress values.
 */
using System;
using System.Collections.Generic;

public interface IGOWWrapper
{
  event Action<IAPSpecialOffer> OnSpecialOfferAppeared;
  event Action<IAPSpecialOffer> OnSpecialOfferDisappeared;

  Dictionary<string, IAPSpecialOffer> SpecialOffersDictionary { get; }
  string StoreName { get; }

  void Init();

  void SetPushNotificationsEnabled(bool setEnabled);

  void UpdateNotificationsToken(string token);

  void Acquire(string currency, long amount, string source, long number, string place);

  /// <summary>
  /// Parameter order differs from Acquire: number comes second and amount fourth, so callers must
  /// not copy an Acquire call's argument order.
  /// </summary>
  void Consume(string currency, long number, string sink, long amount, string place);

  void LogInAppPurchase(string productIdentifier,
                        string transactionIdentifier,
                        string transactionReceipt,
                        string rawPurchaseData,
                        double price,
                        string currency);

  void SetUserAttributes(ScottGarland.BigInteger diamonds, 
                         ScottGarland.BigInteger skulls, 
                         int bossesKilledSinceLastReborn,
                         int worldLevel,
                         int heroLevel);
}
