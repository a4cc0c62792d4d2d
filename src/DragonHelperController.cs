/*
 * Base behaviour for a helper that fires on a countdown. InfrequentUpdate lowers the countdown
 * only while the helper is active, ready and has targets in sight, and raises OnShoot with itself
 * when it runs out. Activate and Deactivate switch the game object and readiness together, and
 * SetFuryMode cuts the interval to a third. The interval comes from balance data, with the spider
 * type read from its own setting.
 */
using UnityEngine;
using System;

public class DragonHelperController : MonoBehaviour, IGameEntity
{
	public delegate void OnShootHandler(DragonHelperController target);
	public event OnShootHandler OnShoot;
	public tk2dSprite Sprite { get { return sprite; } }
	public Constants.Gameplay.DragonHelperTypes DragonType { get { return dragonType; } }
	public bool FuryMode { get; private set; }
	public bool IsActive { get; protected set; }
	
	[SerializeField]
	protected tk2dSprite sprite;
	[SerializeField]
	protected Transform spriteContainer;
	[SerializeField]
	protected Constants.Gameplay.DragonHelperTypes dragonType;
	
	protected float shootInterval;
	protected float originalShootInterval;
	protected bool readyToShoot;
	
	
	public virtual void Init(float playerDefaultX, float playerDefaultY, bool demoMode_notUsed)
	{
		originalShootInterval = GetShootInterval();
		
		readyToShoot = false;
		IsActive = false;
		// A random start spreads the first shots of several helpers apart instead of letting them
		// all fire on the same call.
		shootInterval = UnityEngine.Random.Range(0f, originalShootInterval);
	}
	
	
	public virtual void Activate(Vector3 dragonNativeLocalPosition)
	{
		IsActive = true;
		gameObject.SetActive(true);
		transform.localPosition = dragonNativeLocalPosition;
		readyToShoot = true;
	}
	
	
	public virtual void Deactivate()
	{
		IsActive = false;
		gameObject.SetActive(false);
		readyToShoot = false;
	}
	
	
	public void SetFuryMode(bool furyMode)
	{
		if(FuryMode != furyMode)
		{
			if(furyMode)
			{
				// Fury mode fires about three times as often; e.g. a 1.5 interval becomes 0.495.
				originalShootInterval = GetShootInterval() * 0.33f;
			}
			else
			{
				originalShootInterval = GetShootInterval();
			}
			
			// The countdown restarts at a random point of the new interval, so a switch can
			// trigger a shot soon.
			shootInterval = UnityEngine.Random.Range(0f, originalShootInterval);
			FuryMode = furyMode;
		}
	}
	
	
	public void InfrequentUpdate(bool targetsInSight)
	{
		if(IsActive)
		{
			if(readyToShoot)
			{
				if(targetsInSight)
				{
					// Each call subtracts a fixed 0.05 regardless of real time, so a 1.0 interval
					// fires on every 20th call with targets in sight.
					shootInterval -= 0.05f;
					if(shootInterval <= 0)
					{
						shootInterval = originalShootInterval;
						DispatchOnShoot();
					}
				}
			}
		}
	}
	
	
	protected void DispatchOnShoot()
	{
		if(OnShoot != null)
		{
			OnShoot(this);
		}
	}
	
	
	public virtual void ShootRebound()
	{
		
	}
	
	
	protected float GetShootInterval()
	{
		if(dragonType == Constants.Gameplay.DragonHelperTypes.SpiderInitial)
		{
			return MainManager.Instance.DynamicBalanceData.SpiderShootInterval;
		}
		else
		{
			return MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[dragonType].ShootInterval;
		}
	}
	
	
	public Bounds GetBounds()
	{
		return sprite.GetBounds();
	}
	
	
	public Vector3 GetCenterPosition()
	{
		// Uses only the sprite bounds' center height, with x and z of zero, and maps that point
		// through this object's transform.
		return transform.TransformPoint(0, sprite.GetBounds().center.y, 0);
	}
	
	
	public Vector3 GetSpriteCenterPosition()
	{
		return sprite.transform.TransformPoint(0, sprite.GetBounds().center.y, 0);
	}
	
	
	public Vector3 GetCenterOffset()
	{
		return Vector3.up * sprite.GetBounds().center.y;
	}
	
	
	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
