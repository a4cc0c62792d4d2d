/*
 * Keeps, for each powerup type, whether it is unlocked, its state (Available, Using, Reloading,
 * Blocked), the use time it has left and the UTC time its cooldown ends, and drives the calls into
 * the gameplay manager. UsePowerup moves an Available powerup to Using once StartUsingPowerup has
 * triggered its effect. CustomUpdate moves a Using powerup to Reloading when its use time runs out
 * and back to Available when AvailableDate passes. The constructor copies the given data, and
 * PostInit must then apply modifiers and settle any loaded states before updates begin. The
 * OnPowerupStateChanged and OnReloadingChanged events tell listeners about changes, and
 * GetDataDictionaryCopy returns copies for saving.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using static Constants.Gameplay;

public class PowerupManager
{
	#region Public definitions

	public class PowerupData : IDuplicatable<PowerupData>
	{
		#region Public properties

		public PowerupTypes Type { get; set; }
		public bool Unlocked { get; set; }
		public PowerupStates State { get; set; }
		/// <summary>
		/// The full use time is the balance value times the multiplier, so a 10 s base with a
		/// multiplier of 1.5 gives 15 s.
		/// </summary>
		public float InitialUseTime { get { return _initialUseTime * UseTimeMultiplier; } }
		public float UseTimeLeft { get; set; }
		/// <summary>
		/// Both divisors apply in turn, so a 90 s base with a type divisor of 1.5 and the common
		/// divisor of 3 gives 90 / 1.5 / 3 = 20 s.
		/// </summary>
		public float InitialCooldownTime { get { return _initialCooldownTime / CooldownTimeTypeDivisor / CooldownTimeCommonDivisor; } }
		public DateTime AvailableDate { get; set; }
		public bool IsRefillingNow { get; set; }

		public float UseTimeMultiplier { get; set; }
		public float CooldownTimeTypeDivisor { get; set; }
		public float CooldownTimeCommonDivisor { get; set; }

		#endregion

		#region Private members

		private float _initialUseTime;
		private float _initialCooldownTime;

		#endregion

		#region Public methods

		public PowerupData(PowerupTypes type)
		{
			Type = type;
			Unlocked = false;
			State = PowerupStates.Available;
			UseTimeLeft = InitialUseTime;
			// MaxValue means no cooldown end date has been set yet.
			AvailableDate = DateTime.MaxValue;
			IsRefillingNow = false;

			_initialUseTime = MainManager.Instance.DynamicBalanceData.GetPowerupUseTime(Type);
			UseTimeMultiplier = 1.0f;
			_initialCooldownTime = MainManager.Instance.DynamicBalanceData.GetPowerupCooldown(Type);
			CooldownTimeTypeDivisor = 1.0f;
			CooldownTimeCommonDivisor = 1.0f;
		}

		public PowerupData(PowerupTypes type, bool unlocked, PowerupStates state, 
			float useTimeLeft, DateTime availableDate)
		{
			Type = type;
			Unlocked = unlocked;
			State = state;
			UseTimeLeft = useTimeLeft;
			AvailableDate = availableDate;

			_initialUseTime = MainManager.Instance.DynamicBalanceData.GetPowerupUseTime(Type);
			UseTimeMultiplier = 1.0f;
			_initialCooldownTime = MainManager.Instance.DynamicBalanceData.GetPowerupCooldown(Type);
			CooldownTimeTypeDivisor = 1.0f;
			CooldownTimeCommonDivisor = 1.0f;
		}

		/// <summary>
		/// Reads the keys written by GetDescriptor. The date is stored as an OLE Automation number,
		/// and the multipliers and divisors start again at 1.
		/// </summary>
		public PowerupData(JSONObject descriptor)
		{
			Type = (PowerupTypes)(int)descriptor.GetNumber("t");
			Unlocked = descriptor.GetBoolean("u");
			State = (PowerupStates)(int)descriptor.GetNumber("s");
			UseTimeLeft = (float)descriptor.GetNumber("ut");
			AvailableDate = DateTime.FromOADate(descriptor.GetNumber("d"));
			IsRefillingNow = false;

			_initialUseTime = MainManager.Instance.DynamicBalanceData.GetPowerupUseTime(Type);
			UseTimeMultiplier = 1.0f;
			_initialCooldownTime = MainManager.Instance.DynamicBalanceData.GetPowerupCooldown(Type);
			CooldownTimeTypeDivisor = 1.0f;
			CooldownTimeCommonDivisor = 1.0f;
		}

		/// <summary>
		/// Only type, unlock flag, state, use time left and cooldown end date are written.
		/// Multipliers, divisors and IsRefillingNow are not saved.
		/// </summary>
		public JSONObject GetDescriptor()
		{
			JSONObject result = new JSONObject()
			{
				{ "t", (double)Type },
				{ "u", Unlocked },
				{ "s", (double)State },
				{ "ut", UseTimeLeft },
				{ "d", AvailableDate.ToOADate() }
			};
			return result;
		}

		/// <summary>
		/// The copy keeps the five saved fields, but its multipliers and divisors are reset to 1
		/// and its IsRefillingNow is false.
		/// </summary>
		public PowerupData Copy()
		{
			return new PowerupData(Type, Unlocked, State, UseTimeLeft, AvailableDate);
		}

		#endregion
	}

	public enum PowerupStates { Available, Using, Reloading, Blocked }

	#endregion

	#region Public events

	public event Action<PowerupData> OnPowerupStateChanged;
	private void DispatchOnPowerupStateChanged(PowerupData target)
	{
		if (OnPowerupStateChanged != null)
		{
			OnPowerupStateChanged(target);
		}
	}

	public event Action OnReloadingChanged;
	private void DispatchOnReloadingChanged()
	{
		if (OnReloadingChanged != null)
		{
			OnReloadingChanged();
		}
	}

	#endregion

	#region Public properties

	/// <summary>
	/// Only acts when the value changes. Turning the booster on sets the common divisor to 3 for
	/// every powerup and refills any that are reloading, so their cooldown ends about 0.2 s later.
	/// </summary>
	public bool AllPowerupsOneThirdCooldownsTempBooster
	{
		get { return __allPowerupsOneThirdCooldownsTempBooster; }
		set
		{
			if (__allPowerupsOneThirdCooldownsTempBooster != value)
			{
				__allPowerupsOneThirdCooldownsTempBooster = value;

				foreach (var pair in _dataDictionary)
				{
					if (__allPowerupsOneThirdCooldownsTempBooster)
					{
						pair.Value.CooldownTimeCommonDivisor = 3.0f;

						if (GetIfPowerupIsReloading(pair.Key))
						{
							RefillPowerup(pair.Key);
						}
					}
					else
					{
						pair.Value.CooldownTimeCommonDivisor = 1.0f;
					}
				}
			}
		}
	}

	#endregion

	#region Private members

	private IGameplayManager _gameplay;
	private Dictionary<PowerupTypes, PowerupData> _dataDictionary;

	/// <summary>
	/// Set while CustomUpdate walks the dictionary, so that OnReloadingChanged fires at most once
	/// per update after the loop.
	/// </summary>
	private bool _reloadingChanged;
	/// <summary>
	/// Seconds until the next cannon shot, reduced by 0.05 on each InfrequentUpdate.
	/// </summary>
	private float _cannonShootInterval;
	private float _poisonDropInterval;

	private bool __allPowerupsOneThirdCooldownsTempBooster;

	#endregion

	#region Initialization methods

	/// <summary>
	/// Each entry is copied, so changes made here do not reach the caller's dictionary. The indexer
	/// throws if there is no Poison entry.
	/// </summary>
	public PowerupManager(IGameplayManager gameplay, Dictionary<PowerupTypes, PowerupData> dataDictionary)
	{
		_gameplay = gameplay;
		_dataDictionary = new Dictionary<PowerupTypes, PowerupData>();
		foreach (var pair in dataDictionary)
		{
			_dataDictionary.Add(pair.Key, pair.Value.Copy());
		}
		__allPowerupsOneThirdCooldownsTempBooster = false;

		_reloadingChanged = false;
		_cannonShootInterval = 3.0f;
		// The interval is the Poison use time split evenly by the drops per use. A 10 s use with 5
		// drops gives a drop every 2 s. The multiplier is still 1 at this point.
		_poisonDropInterval = _dataDictionary[PowerupTypes.Poison].InitialUseTime
			/ MainManager.Instance.DynamicBalanceData.PoisonDropsPerUse;
	}

	/// <summary>
	/// Applies the level's multipliers and divisors, then settles each unlocked powerup's loaded
	/// state. It dispatches OnPowerupStateChanged for every entry, locked ones included.
	/// </summary>
	public void PostInit(float rapidSlashUseTimeLeftMultiplier, float cannonCooldownDivisor,
			float freezeUseTimeLeftMultiplier)
	{
		foreach (var pair in _dataDictionary)
		{
			switch (pair.Key)
			{
				case PowerupTypes.Cannon:
					pair.Value.CooldownTimeTypeDivisor = cannonCooldownDivisor;
					break;
				case PowerupTypes.Freeze:
					pair.Value.UseTimeMultiplier = freezeUseTimeLeftMultiplier;
					break;
				case PowerupTypes.RapidSlash:
					pair.Value.UseTimeMultiplier = rapidSlashUseTimeLeftMultiplier;
					break;
			}

			if (pair.Value.Unlocked)
			{
				// A Rapid Slash that has used part of its time counts as Using, so the Using case
				// below sends it straight into a full cooldown.
				if ((pair.Key == PowerupTypes.RapidSlash) &&
					(pair.Value.State == PowerupStates.Available) &&
					(Utils.CompareFloatApprox(pair.Value.UseTimeLeft, pair.Value.InitialUseTime, 0.001f) < 0))
				{
					// Not full time left of using Rapid Slash is not saved as it is being used longer than in single lag
					pair.Value.State = PowerupStates.Using;
				}

				// CheckPowerupStates
				switch (pair.Value.State)
				{
					case PowerupStates.Available:
					case PowerupStates.Blocked:
						// An unlocked Blocked powerup also comes out Available, with its full use
						// time restored.
						ForceSetPowerupToAvailable(pair.Key, false);
						break;
					case PowerupStates.Using:
						// Player shouldn't have powerup states saved for the next level, so it would be a reloading time now
						ForceSetPowerupToReloading(pair.Key, false);
						break;
					case PowerupStates.Reloading:
						// AvailableDate is an absolute UTC time, so a cooldown saved earlier keeps
						// running between sessions. One that has already ended becomes Available
						// here.
						double timeLeft = (pair.Value.AvailableDate - DateTime.UtcNow).TotalSeconds;
						if (timeLeft <= 0)
						{
							ForceSetPowerupToAvailable(pair.Key, false);
						}
						break;
				}
			}

			DispatchOnPowerupStateChanged(pair.Value);
		}
	}

	#endregion

	#region Public methods

	#region CustomUpdate-InfrequentUpdate methods

	/// <summary>
	/// Called every frame. For each powerup that is Using or Reloading it dispatches a state change
	/// even when nothing changed, so listeners can redraw timers.
	/// </summary>
	public void CustomUpdate()
	{
		foreach (var pair in _dataDictionary)
		{
			if (pair.Value.Unlocked)
			{
				// UseTimeLeft depletion
				if (pair.Value.State == PowerupStates.Using)
				{
					pair.Value.UseTimeLeft -= Time.deltaTime;

					if (pair.Value.UseTimeLeft <= 0)
					{
						// The effect is stopped before the state changes, so Spear mode and frozen
						// targets are cleared at the moment the use time runs out.
						StopUsingPowerup(pair.Key);
						ForceSetPowerupToReloading(pair.Key, false);
						_reloadingChanged = true;
					}

					DispatchOnPowerupStateChanged(pair.Value);
				}
				// AvailableDate expiration
				else if (pair.Value.State == PowerupStates.Reloading)
				{
					double timeLeft = (pair.Value.AvailableDate - DateTime.UtcNow).TotalSeconds;
					if (timeLeft <= 0)
					{
						// Ends the short refill started by RefillPowerup as soon as the powerup
						// becomes usable again.
						pair.Value.IsRefillingNow = false;
						ForceSetPowerupToAvailable(pair.Key, false);
						_reloadingChanged = true;
					}

					DispatchOnPowerupStateChanged(pair.Value);
				}
			}
		}

		if (_reloadingChanged)
		{
			_reloadingChanged = false;
			DispatchOnReloadingChanged();
		}
	}

	/// <summary>
	/// The 0.05 s steps assume a fixed call rate. The cannon fires every 3 s while it is only
	/// unlocked and every 0.3 s while in use (3 × 0.1). Poison drops only while in use.
	/// </summary>
	public void InfrequentUpdate()
	{
		if (GetIfPowerupIsUnlocked(PowerupTypes.Cannon))
		{
			// Because StartUsingPowerup sets the interval to 0, the first call after using the
			// cannon takes it to -0.05 and fires at once.
			_cannonShootInterval -= 0.05f; // Infrequent update frequency

			if (_cannonShootInterval <= 0)
			{
				_cannonShootInterval = 3.0f;
				if (GetIfPowerupIsInUse(PowerupTypes.Cannon))
				{
					_cannonShootInterval *= 0.1f; // 10x faster
				}

				_gameplay.StartCoroutine(_gameplay.ShootCannonCoroutine());
			}
		}

		if (GetIfPowerupIsInUse(PowerupTypes.Poison))
		{
			_poisonDropInterval -= 0.05f;

			if (_poisonDropInterval <= 0)
			{
				// The interval is worked out again on each drop, so a changed use multiplier
				// spaces out the following drops.
				_poisonDropInterval = _dataDictionary[PowerupTypes.Poison].InitialUseTime
					/ MainManager.Instance.DynamicBalanceData.PoisonDropsPerUse;
				_gameplay.DropPoison(true);
			}
		}
	}

	#endregion

	/// <summary>
	/// Only the first unlock has an effect. Unblocking in SetPowerupBlocked resets the powerup to
	/// Available with a full use time, and blocking sets it to Blocked.
	/// </summary>
	public void UnlockPowerup(PowerupTypes type, bool blocked = false)
	{
		if (!_dataDictionary[type].Unlocked)
		{
			_dataDictionary[type].Unlocked = true;
			SetPowerupBlocked(type, blocked);
		}
	}

	/// <summary>
	/// Does not change state directly. It moves AvailableDate to 0.2 s ahead, and CustomUpdate then
	/// makes the powerup Available and clears IsRefillingNow.
	/// </summary>
	public void RefillPowerup(PowerupTypes type)
	{
		if (_dataDictionary[type].Unlocked && (_dataDictionary[type].State == PowerupStates.Reloading))
		{
			_dataDictionary[type].AvailableDate = DateTime.UtcNow.AddSeconds(0.2f);
			_dataDictionary[type].IsRefillingNow = true;
			DispatchOnPowerupStateChanged(_dataDictionary[type]);
		}
	}

	public void RefillPowerups(List<PowerupTypes> types)
	{
		foreach (var type in types)
		{
			RefillPowerup(type);
		}
	}

	/// <summary>
	/// Short-circuit evaluation means the effect only starts for an unlocked, Available powerup. It
	/// returns false when Lightning, Snowball or Freeze finds no target, and the state is left
	/// unchanged.
	/// </summary>
	public bool UsePowerup(PowerupTypes type)
	{
		if (_dataDictionary[type].Unlocked && (_dataDictionary[type].State == PowerupStates.Available) &&
				StartUsingPowerup(type))
		{
			_dataDictionary[type].State = PowerupStates.Using;
			DispatchOnPowerupStateChanged(_dataDictionary[type]);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns Rapid Slash to Available without resetting UseTimeLeft, so the time left carries
	/// over. CustomUpdate does not deplete it while the powerup is Available.
	/// </summary>
	public void ReleaseRapidSlash()
	{
		if (_dataDictionary[PowerupTypes.RapidSlash].Unlocked &&
			_dataDictionary[PowerupTypes.RapidSlash].State == PowerupStates.Using)
		{
			_dataDictionary[PowerupTypes.RapidSlash].State = PowerupStates.Available;
			DispatchOnPowerupStateChanged(_dataDictionary[PowerupTypes.RapidSlash]);
		}
	}

	/// <summary>
	/// Blocking stops any active effect but keeps the timers. Unblocking always resets to Available
	/// with a full use time, which also ends any cooldown.
	/// </summary>
	public void SetPowerupBlocked(PowerupTypes type, bool blocked)
	{
		if (_dataDictionary[type].Unlocked)
		{
			if (blocked)
			{
				if (GetIfPowerupIsInUse(type))
				{
					StopUsingPowerup(type);
				}
				_dataDictionary[type].State = PowerupStates.Blocked;
				DispatchOnPowerupStateChanged(_dataDictionary[type]);
			}
			else
			{
				ForceSetPowerupToAvailable(type, true);
			}
		}
	}

	/// <summary>
	/// Only clears the unlock flag. State and timers stay as they are until UnlockPowerup resets
	/// them.
	/// </summary>
	public void PreparePowerupsForNextKingdom()
	{
		foreach (var pair in _dataDictionary)
		{
			if (pair.Value.Unlocked)
			{
				pair.Value.Unlocked = false;
			}
		}
	}

	/// <summary>
	/// An Available or Using powerup gets the new full use time at once. A reloading powerup is
	/// refilled instead.
	/// </summary>
	public void SetPowerupUseTimeMultiplier(PowerupTypes type, float multiplier)
	{
		_dataDictionary[type].UseTimeMultiplier = multiplier;
		if (_dataDictionary[type].Unlocked)
		{
			if (GetIfPowerupIsReadyToBeUsed(type) || GetIfPowerupIsInUse(type))
			{
				_dataDictionary[type].UseTimeLeft = _dataDictionary[type].InitialUseTime;
				DispatchOnPowerupStateChanged(_dataDictionary[type]);
			}
			else if (GetIfPowerupIsReloading(type))
			{
				RefillPowerup(type);
			}
		}
	}

	/// <summary>
	/// A running cooldown keeps the end date it was given, so a reloading powerup is refilled. The
	/// new divisor applies from the next time the powerup starts reloading.
	/// </summary>
	public void SetPowerupCooldownTimeTypeDivisor(PowerupTypes type, float divisor)
	{
		_dataDictionary[type].CooldownTimeTypeDivisor = divisor;
		if (_dataDictionary[type].Unlocked && GetIfPowerupIsReloading(type))
		{
			RefillPowerup(type);
		}
	}
	
	public bool GetIfPowerupIsInUse(PowerupTypes type)
	{
		return _dataDictionary[type].Unlocked && _dataDictionary[type].State == PowerupStates.Using;
	}
	
	public bool GetIfPowerupIsUnlocked(PowerupTypes type)
	{
		return _dataDictionary[type].Unlocked;
	}

	public List<PowerupTypes> GetUnlockedPowerupsList()
	{
		var result = new List<PowerupTypes>();
		foreach (var pair in _dataDictionary)
		{
			if (pair.Value.Unlocked)
			{
				result.Add(pair.Key);
			}
		}
		return result;
	}
	
	public bool GetIfPowerupIsReadyToBeUsed(PowerupTypes type)
	{
		return _dataDictionary[type].Unlocked && _dataDictionary[type].State == PowerupStates.Available;
	}

	public bool GetIfPowerupIsReloading(PowerupTypes type)
	{
		return _dataDictionary[type].Unlocked && _dataDictionary[type].State == PowerupStates.Reloading;
	}

	/// <summary>
	/// Also returns true when no powerup is unlocked.
	/// </summary>
	public bool GetIfAllPowerupsAreReloaded()
	{
		foreach (var pair in _dataDictionary)
		{
			if ((pair.Value.Unlocked) && (pair.Value.State == PowerupStates.Reloading))
			{
				return false;
			}
		}
		return true;
	}

	public List<PowerupTypes> GetReloadingPowerupsList()
	{
		var result = new List<PowerupTypes>();
		foreach (var pair in _dataDictionary)
		{
			if ((pair.Value.Unlocked) && (pair.Value.State == PowerupStates.Reloading))
			{
				result.Add(pair.Key);
			}
		}
		return result;
	}

	/// <summary>
	/// True if any unlocked powerup has at least 100 s of cooldown left.
	/// </summary>
	public bool GetIfPowerupsCanBeReloadedByCoinGhost()
	{
		foreach (var pair in _dataDictionary)
		{
			if ((pair.Value.Unlocked) && (pair.Value.State == PowerupStates.Reloading))
			{
				double timeLeft = (pair.Value.AvailableDate - DateTime.UtcNow).TotalSeconds;
				if (timeLeft >= 100)
				{
					return true;
				}
			}
		}

		return false;
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Reports whether the effect started. Bow and Rapid Slash only need the state change, and any
	/// type not listed returns false.
	/// </summary>
	private bool StartUsingPowerup(PowerupTypes type)
	{
		bool started = false;

		switch (type)
		{
			case PowerupTypes.Spear:
				_gameplay.SetSpearMode(true);
				started = true;
				break;
			case PowerupTypes.Lightning:
				var firstTargets = _gameplay.GetLightningTargets(true);
				if (firstTargets.Count > 0)
				{
					_gameplay.StartCoroutine(_gameplay.LightningCoroutine(true, firstTargets));
					started = true;
				}
				break;
			case PowerupTypes.Snowball:
				var target = _gameplay.GetSnowballOrFreezeTarget();
				if (target != null)
				{
					_gameplay.LaunchSnowball(target);
					started = true;
				}
				break;
			case PowerupTypes.Cannon:
				_cannonShootInterval = 0;
				started = true;
				break;
			case PowerupTypes.Bow:
				// powerup is used during monkey's attack
				started = true;
				break;
			case PowerupTypes.Poison:
				_poisonDropInterval = 0;
				started = true;
				break;
			case PowerupTypes.Fire:
				_gameplay.StartCoroutine(_gameplay.CreateFireParticlesCoroutine(true));
				started = true;
				break;
			case PowerupTypes.Freeze:
				var freezeTarget = _gameplay.GetSnowballOrFreezeTarget();
				if (freezeTarget != null)
				{
					_gameplay.FreezeTarget(freezeTarget);
					started = true;
				}
				break;
			case PowerupTypes.RapidSlash:
				// use-time depletion is taken care of in CustomUpdate
				started = true;
				break;
		}

		return started;
	}
	
	/// <summary>
	/// Only Spear and Freeze have effects that need undoing.
	/// </summary>
	private void StopUsingPowerup(PowerupTypes type)
	{
		switch (type)
		{
			case PowerupTypes.Spear:
				_gameplay.SetSpearMode(false);
				break;
			case PowerupTypes.Lightning:
				// empty
				break;
			case PowerupTypes.Snowball:
				// empty	
				break;
			case PowerupTypes.Cannon:
				// empty
				break;
			case PowerupTypes.Bow:
				// empty
				break;
			case PowerupTypes.Poison:
				// empty
				break;
			case PowerupTypes.Fire:
				// empty
				break;
			case PowerupTypes.Freeze:
				_gameplay.UnfreezeAllTargets();
				break;
			case PowerupTypes.RapidSlash:
				// empty
				break;
		}
	}

	/// <summary>
	/// Callers inside loops pass false and dispatch the event themselves.
	/// </summary>
	private void ForceSetPowerupToAvailable(PowerupTypes type, bool dispatchEvent)
	{
		_dataDictionary[type].UseTimeLeft = _dataDictionary[type].InitialUseTime;
		_dataDictionary[type].AvailableDate = DateTime.UtcNow;
		_dataDictionary[type].State = PowerupStates.Available;

		if (dispatchEvent)
		{
			DispatchOnPowerupStateChanged(_dataDictionary[type]);
		}
	}

	private void ForceSetPowerupToReloading(PowerupTypes type, bool dispatchEvent)
	{
		_dataDictionary[type].UseTimeLeft = 0.0f;
		// The end date is fixed from InitialCooldownTime at this moment, with the divisors then in
		// force.
		_dataDictionary[type].AvailableDate = DateTime.UtcNow.AddSeconds(_dataDictionary[type].InitialCooldownTime);
		_dataDictionary[type].State = PowerupStates.Reloading;

		if (dispatchEvent)
		{
			DispatchOnPowerupStateChanged(_dataDictionary[type]);
		}
	}

	/// <summary>
	/// Copies for saving reset the multipliers and divisors to 1, the same as Copy does.
	/// </summary>
	public Dictionary<PowerupTypes, PowerupData> GetDataDictionaryCopy()
	{
		var result = new Dictionary<PowerupTypes, PowerupData>(_dataDictionary.Count);
		foreach (var pair in _dataDictionary)
		{
			result.Add(pair.Key, pair.Value.Copy());
		}
		return result;
	}

	#endregion
}
