/*
 * Contract for keeping strings by key in cloud storage, with init, manual synchronization, Nuke
 * and change events.
 */
using System;

public interface ICloudWrapper
{
  event Action<bool> OnInitCompleted;
  event Action OnValuesChangedExternally;

  void Init();

  string GetString(string key);
  void SetString(string key, string data);

  void SynchronizeManually();

  void Nuke();
}
