/// <summary>
/// Contract for initializing and tracking named events, optionally with purchase price details.
/// </summary>
public interface IAdjustWrapper
{
  void Init();
  void Track(string eventName);
  void Track(string eventName, double price, string currency, string transactionIdentifier);
}
