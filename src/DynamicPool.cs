/*
 * Keeps reusable pools of tk2d sprites, tiled sprites, text meshes and two kinds of particle
 * emitters, each created inactive. It also supplies tween and coroutine helpers that move an
 * object along a curved or thrown path. Init must run before any other call: it fills every pool
 * and creates the shared active set. Each GetNext method advances a round-robin cursor, checks a
 * few slots against the active set, and grows the pool when it finds none free. It then activates
 * the item and marks it active. The matching FinishUsing method resets the item and unmarks it,
 * and CleanUp does that for everything still handed out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
  
  
//This class handles the creation and pooling of dynamic sprites, sprite tiled, text and particles
public class DynamicPool : MonoBehaviour
{
    /// <summary>
    /// Chooses both the prefab CreateDynamicParticles instantiates and the list and cursor
    /// GetNextDynamicParticles works on.
    /// </summary>
    public enum ParticlesTypes
    {
        Currency,
        UpgradeButton
    }


    //Sprites
    [SerializeField] List<tk2dSprite> _dynamicSpritesList;
    /// <summary>
    /// Cursor of the slot most recently handed out; GetNextDynamicSprite advances it before
    /// reading, so after Init the first sprite returned is at slot 1, not slot 0.
    /// </summary>
    [SerializeField] int _dynamicSpriteIndex;

    //TiledSprites
    [SerializeField] List<tk2dTiledSprite> _dynamicTiledSpritesList;
    /// <summary>
    /// Round-robin cursor for the tiled-sprite pool, used the same way as _dynamicSpriteIndex.
    /// </summary>
    [SerializeField] int _dynamicTiledSpriteIndex;

    //Texts
    [SerializeField] List<CustomTextMesh> _dynamicTextsList;
    /// <summary>
    /// Round-robin cursor for the text pool, used the same way as _dynamicSpriteIndex.
    /// </summary>
    [SerializeField] int _dynamicTextIndex;

    //Particles
    Dictionary<ParticlesTypes, List<EllipsoidParticleEmitter>> _dynamicParticlesDictionary;
    /// <summary>
    /// Init creates an entry for both enum values in this and the pool dictionary, so lookups by
    /// either type find a list and a cursor.
    /// </summary>
    Dictionary<ParticlesTypes, int> _dynamicParticlesIndexesDictionary;

    //Active Pool Items
    HashSet<Component> _activePoolItemsHashset;

    //Retry parameters
    [SerializeField] int maxRetrieveRetries = 3; //If there's no free instance to retrieve, increase pool size, max N tries
  
    //Init
    public void Init()
    {
        //Sprites
        _dynamicSpritesList = new List<tk2dSprite>();
        // Here i always equals the list's current count, so Insert appends and the objects are
        // named DynamicSprite0 to DynamicSprite9.
        for (int i = 0; i < 10; i++)
        {
            CreateDynamicSprite(i);
        }
        _dynamicSpriteIndex = 0;

        //TiledSprites
        _dynamicTiledSpritesList = new List<tk2dTiledSprite>();
        for (int i = 0; i < 10; i++)
        {
            CreateDynamicTiledSprite(i);
        }
        _dynamicTiledSpriteIndex = 0;

        //Texts
        _dynamicTextsList = new List<CustomTextMesh>();
        for (int i = 0; i < 10; i++)
        {
            CreateDynamicText(i);
        }
        _dynamicTextIndex = 0;

        //Particles
        _dynamicParticlesDictionary = new Dictionary<ParticlesTypes, List<EllipsoidParticleEmitter>>
        {
            { ParticlesTypes.Currency, new List<EllipsoidParticleEmitter>() },
            { ParticlesTypes.UpgradeButton, new List<EllipsoidParticleEmitter>() }
        };
        // Ten currency emitters but only two upgrade-button emitters. The smaller pool grows as
        // soon as both of its emitters are in use.
        for (int i = 0; i < 10; i++)
        {
            CreateDynamicParticles(ParticlesTypes.Currency, i);
        }
        for (int i = 0; i < 2; i++)
        {
            CreateDynamicParticles(ParticlesTypes.UpgradeButton, i);
        }
        _dynamicParticlesIndexesDictionary = new Dictionary<ParticlesTypes, int>
        {
            { ParticlesTypes.Currency, 0 },
            { ParticlesTypes.UpgradeButton, 0 }
        };
  
  
        // The Create methods never read the active set, but every GetNext, FinishUsing and CleanUp
        // call does, so none of them may run before Init.
        _activePoolItemsHashset = new HashSet<Component>();
    }
  
    //CleanUp
    public void CleanUp()
    {
        // The copy is needed because each FinishUsing call removes the item from the hash set, and
        // changing a HashSet while enumerating it throws InvalidOperationException.
        var activePoolItemsList = new List<Component>(_activePoolItemsHashset);
        foreach (var activePoolItem in activePoolItemsList)
        {
            if (activePoolItem is tk2dSprite)
            {
                FinishUsingSprite((tk2dSprite)activePoolItem);
            }
            else if (activePoolItem is tk2dTiledSprite)
            {
                FinishUsingTiledSprite((tk2dTiledSprite)activePoolItem);
            }
            else if (activePoolItem is CustomTextMesh)
            {
                FinishUsingText((CustomTextMesh)activePoolItem);
            }
            else if (activePoolItem is EllipsoidParticleEmitter)
            {
                // Passing true releases emitters at once instead of after the delay, and cancels
                // any delay already pending for them.
                FinishUsingParticles((EllipsoidParticleEmitter)activePoolItem, true);
            }
        }
    }
  
    //Sprites
    public tk2dSprite GetNextDynamicSprite()
    {
        //Get next index
        if (++_dynamicSpriteIndex >= _dynamicSpritesList.Count)
        {
            _dynamicSpriteIndex = 0;
        }
          
        //Check if next index is free, retry otherwise
        bool freeSpriteFound = false;
        // Checks at most maxRetrieveRetries slots, advancing the cursor with wrap-around after
        // each busy one. Example with 10 sprites, the cursor last at 9 and retries 3: it wraps to
        // 0, and if 0, 1 and 2 are all active it ends on 3 with no free slot reported; slot 3
        // itself is not tested. With retries 0 the loop never runs and a new sprite is always
        // created.
        for (int i = 0; i < maxRetrieveRetries; i++)
        {
            if (!_activePoolItemsHashset.Contains(_dynamicSpritesList[_dynamicSpriteIndex]))
            {
                freeSpriteFound = true;
                break;
            }
            else
            {
                if (++_dynamicSpriteIndex >= _dynamicSpritesList.Count)
                {
                    _dynamicSpriteIndex = 0;
                }
            }
        }
  
        //Create replacement sprite if needed
        if (!freeSpriteFound)
        {
            // Insert places the new sprite at the cursor and shifts the busy item there, and all
            // after it, up one slot. The pool grows by one and never shrinks, and the cursor now
            // points at the new inactive sprite.
            CreateDynamicSprite(_dynamicSpriteIndex);
        }
          
        //Get sprite, activate, add to active hashset and return
        var dynamicSprite = _dynamicSpritesList[_dynamicSpriteIndex];
        dynamicSprite.gameObject.SetActive(true);
        // Being in the active set is what makes later GetNext calls skip this sprite until
        // FinishUsingSprite or CleanUp removes it.
        _activePoolItemsHashset.Add(dynamicSprite);
  
        return dynamicSprite;
    }
  
    /// <summary>
    /// Instantiates MainManager.Instance.SpritePrefab, parents it under the pool at the world
    /// origin, deactivates it and inserts it at the given slot. The name suffix is the count before
    /// insertion, so a sprite added to grow the pool gets the next unused number even though it
    /// sits mid-list.
    /// </summary>
    void CreateDynamicSprite(int indexToInsert)
    {
        //Create
        tk2dSprite newDynamicSprite = Instantiate(MainManager.Instance.SpritePrefab).GetComponent<tk2dSprite>();
  
        //Set properties
        newDynamicSprite.name = "DynamicSprite" + _dynamicSpritesList.Count;
        newDynamicSprite.transform.parent = transform;
        newDynamicSprite.transform.position = Vector3.zero;
          
        //Disable
        newDynamicSprite.gameObject.SetActive(false);
          
        //Add to list
        _dynamicSpritesList.Insert(indexToInsert, newDynamicSprite);
    }
  
    /// <summary>
    /// Deactivates the sprite and reparents it under the pool in case a user moved it elsewhere. It
    /// restores rotation, x/y scale, tk2d scale and white colour so the next user starts from the
    /// same state; local z scale is kept. Releasing a sprite that is not active does nothing more,
    /// because HashSet.Remove just returns false.
    /// </summary>
    public void FinishUsingSprite(tk2dSprite dynamicSprite)
    {
        //Deactivate and set initial values
        dynamicSprite.gameObject.SetActive(false);
        dynamicSprite.transform.parent = transform;
        dynamicSprite.transform.localRotation = Quaternion.Euler(Vector3.zero);
        dynamicSprite.transform.localScale = new Vector3(1f, 1f, dynamicSprite.transform.localScale.z);
        dynamicSprite.scale = new Vector3(1f, 1f, 1f);
        dynamicSprite.color = Color.white;

        //Remove from active hashset so it can be reused on next GetNext
        _activePoolItemsHashset.Remove(dynamicSprite);
    }
  
    //TiledSprites
    public tk2dTiledSprite GetNextDynamicTiledSprite()
    {
        //Get next index
        if (++_dynamicTiledSpriteIndex >= _dynamicTiledSpritesList.Count)
        {
            _dynamicTiledSpriteIndex = 0;
        }
          
        //Check if next index is free, retry otherwise
        bool freeSpriteFound = false;
        // Same bounded search and growth as GetNextDynamicSprite, over the tiled-sprite pool and
        // its own cursor.
        for (int i = 0; i < maxRetrieveRetries; i++)
        {
            if (!_activePoolItemsHashset.Contains(_dynamicTiledSpritesList[_dynamicTiledSpriteIndex]))
            {
                freeSpriteFound = true;
                break;
            }
            else
            {
                if (++_dynamicTiledSpriteIndex >= _dynamicTiledSpritesList.Count)
                {
                    _dynamicTiledSpriteIndex = 0;
                }
            }
        }
  
        //Create replacement sprite if needed
        if (!freeSpriteFound)
        {
            CreateDynamicTiledSprite(_dynamicTiledSpriteIndex);
        }
          
        //Get sprite, activate, add to active hashset and return
        var dynamicSprite = _dynamicTiledSpritesList[_dynamicTiledSpriteIndex];
        dynamicSprite.gameObject.SetActive(true);
        _activePoolItemsHashset.Add(dynamicSprite);
  
        return dynamicSprite;
    }
  
    /// <summary>
    /// Same as CreateDynamicSprite, but from TiledSpritePrefab and with the DynamicTSprite name
    /// prefix.
    /// </summary>
    void CreateDynamicTiledSprite(int indexToInsert)
    {
        //Create
        tk2dTiledSprite newDynamicTiledSprite = Instantiate(MainManager.Instance.TiledSpritePrefab).GetComponent<tk2dTiledSprite>();
  
        //Set properties
        newDynamicTiledSprite.name = "DynamicTSprite" + _dynamicTiledSpritesList.Count;
        newDynamicTiledSprite.transform.parent = transform;
        newDynamicTiledSprite.transform.position = Vector3.zero;
          
        //Disable
        newDynamicTiledSprite.gameObject.SetActive(false);
          
        //Add to list
        _dynamicTiledSpritesList.Insert(indexToInsert, newDynamicTiledSprite);
    }
  
    /// <summary>
    /// Resets the same transform, scale and colour fields as FinishUsingSprite before releasing the
    /// tiled sprite.
    /// </summary>
    public void FinishUsingTiledSprite(tk2dTiledSprite dynamicTiledSprite)
    {
        //Deactivate and set initial values
        dynamicTiledSprite.gameObject.SetActive(false);
        dynamicTiledSprite.transform.parent = transform;
        dynamicTiledSprite.transform.localRotation = Quaternion.Euler(Vector3.zero);
        dynamicTiledSprite.transform.localScale = new Vector3(1f, 1f, dynamicTiledSprite.transform.localScale.z);
        dynamicTiledSprite.scale = new Vector3(1f, 1f, 1f);
        dynamicTiledSprite.color = Color.white;

        //Remove from active hashset so it can be reused on next GetNext
        _activePoolItemsHashset.Remove(dynamicTiledSprite);
    }
  
    //Texts
    public CustomTextMesh GetNextDynamicText()
    {
        //Get next index
        if (++_dynamicTextIndex >= _dynamicTextsList.Count)
        {
            _dynamicTextIndex = 0;
        }
          
        //Check if next index is free, retry otherwise
        bool freeSpriteFound = false;
        // Same bounded search and growth as the sprite pool, applied to text meshes.
        for (int i = 0; i < maxRetrieveRetries; i++)
        {
            if (!_activePoolItemsHashset.Contains(_dynamicTextsList[_dynamicTextIndex]))
            {
                freeSpriteFound = true;
                break;
            }
            else
            {
                if (++_dynamicTextIndex >= _dynamicTextsList.Count)
                {
                    _dynamicTextIndex = 0;
                }
            }
        }
  
        //Create replacement sprite if needed
        if (!freeSpriteFound)
        {
            CreateDynamicText(_dynamicTextIndex);
        }
          
        //Get sprite, activate, add to active hashset and return
        var dynamicSprite = _dynamicTextsList[_dynamicTextIndex];
        dynamicSprite.gameObject.SetActive(true);
        _activePoolItemsHashset.Add(dynamicSprite);
  
        return dynamicSprite;
    }
  
    /// <summary>
    /// Same as CreateDynamicSprite, but from TextPrefab and with the DynamicText name prefix.
    /// </summary>
    void CreateDynamicText(int indexToInsert)
    {
        //Create
        CustomTextMesh newDynamicText = Instantiate(MainManager.Instance.TextPrefab).GetComponent<CustomTextMesh>();
  
        //Set properties
        newDynamicText.name = "DynamicText" + _dynamicTextsList.Count;
        newDynamicText.transform.parent = transform;
        newDynamicText.transform.position = Vector3.zero;
          
        //Disable
        newDynamicText.gameObject.SetActive(false);
          
        //Add to list
        _dynamicTextsList.Insert(indexToInsert, newDynamicText);
    }
  
    /// <summary>
    /// Besides the transform, restores the text mesh colour to white and the anchor to
    /// MiddleCenter, and calls SetBig(false), so changes made by one user do not carry over to the
    /// next.
    /// </summary>
    public void FinishUsingText(CustomTextMesh dynamicText)
    {
        //Deactivate and set initial values
        dynamicText.gameObject.SetActive(false);
        dynamicText.transform.parent = transform;
        dynamicText.transform.localRotation = Quaternion.Euler(Vector3.zero);
        dynamicText.transform.localScale = new Vector3(1f, 1f, dynamicText.transform.localScale.z);
        dynamicText.TextMeshComponent.color = Color.white;
        dynamicText.TextMeshComponent.anchor = TextAnchor.MiddleCenter;
        dynamicText.SetBig(false);

        //Remove from active hashset so it can be reused on next GetNext
        _activePoolItemsHashset.Remove(dynamicText);
    }
  
    //Particles
    public EllipsoidParticleEmitter GetNextDynamicParticles(ParticlesTypes type)
    {
        //Get next index
        if (++_dynamicParticlesIndexesDictionary[type] >= _dynamicParticlesDictionary[type].Count)
        {
            _dynamicParticlesIndexesDictionary[type] = 0;
        }
          
        //Check if next index is free, retry otherwise
        bool freeSpriteFound = false;
        // Same bounded search as the sprite pool, but list and cursor are looked up by type. Using
        // ++ on the dictionary indexer reads, increments and writes back the stored cursor.
        for (int i = 0; i < maxRetrieveRetries; i++)
        {
            if (!_activePoolItemsHashset.Contains(_dynamicParticlesDictionary[type][_dynamicParticlesIndexesDictionary[type]]))
            {
                freeSpriteFound = true;
                break;
            }
            else
            {
                if (++_dynamicParticlesIndexesDictionary[type] >= _dynamicParticlesDictionary[type].Count)
                {
                    _dynamicParticlesIndexesDictionary[type] = 0;
                }
            }
        }
  
        //Create replacement sprite if needed
        if (!freeSpriteFound)
        {
            CreateDynamicParticles(type, _dynamicParticlesIndexesDictionary[type]);
        }
          
        //Get sprite, activate, add to active hashset and return
        var dynamicSprite = _dynamicParticlesDictionary[type][_dynamicParticlesIndexesDictionary[type]];
        dynamicSprite.gameObject.SetActive(true);
        // Clearing before re-enabling emission drops particles left from the previous use. They
        // can still exist because FinishUsingParticles stops emission but may deactivate only
        // later.
        dynamicSprite.ClearParticles();
        dynamicSprite.emit = true;
        _activePoolItemsHashset.Add(dynamicSprite);
  
        return dynamicSprite;
    }
  
    /// <summary>
    /// Each of the enum's two values has a case below, so a prefab is chosen for every defined
    /// type.
    /// </summary>
    void CreateDynamicParticles(ParticlesTypes type, int indexToInsert)
    {
        GameObject newDynamicParticlesObject = null;
        switch (type)
        {
            case ParticlesTypes.Currency:
                newDynamicParticlesObject = Instantiate(MainManager.Instance.CurrencyParticlesPrefab);
                break;
            case ParticlesTypes.UpgradeButton:
                newDynamicParticlesObject = Instantiate(MainManager.Instance.UpgradeButtonParticlesPrefab);
                break;
        }
        
        EllipsoidParticleEmitter newDynamicParticles = newDynamicParticlesObject.GetComponent<EllipsoidParticleEmitter>();
  
        //Set properties
        newDynamicParticles.name = "DynamicParticles" + _dynamicParticlesDictionary.Count;
        newDynamicParticles.transform.parent = transform;
        newDynamicParticles.transform.position = Vector3.zero;
          
        //Disable
        newDynamicParticles.gameObject.SetActive(false);
          
        //Add to list
        _dynamicParticlesDictionary[type].Insert(indexToInsert, newDynamicParticles);
    }
  
    /// <summary>
    /// Stops emission at once. Without forceFinishNow, the emitter stays active and marked in use
    /// for 7.5 seconds so live particles can play out; a delayed call then deactivates, resets and
    /// releases it. The tween id, built from the emitter's hash code, stops a repeat call during
    /// that delay from scheduling a second one. With forceFinishNow, any pending delayed call is
    /// killed first, so it cannot later deactivate an emitter that was handed out again, and the
    /// reset happens immediately.
    /// </summary>
    public void FinishUsingParticles(EllipsoidParticleEmitter dynamicParticles, bool forceFinishNow = false)
    {
        string particlesTweenId = dynamicParticles.GetHashCode() + "particlesStop";

        //Deactivate and set initial values
        dynamicParticles.emit = false;

        if (!forceFinishNow && !DOTween.IsTweening(particlesTweenId))
        {
            // The true argument makes the delay ignore Time.timeScale, so it lasts 7.5 real
            // seconds even when the game is slowed or paused.
            DOVirtual.DelayedCall(7.5f, () =>
            {
                dynamicParticles.gameObject.SetActive(false);
                dynamicParticles.transform.parent = transform;
                dynamicParticles.transform.localScale = new Vector3(1f, 1f, dynamicParticles.transform.localScale.z);
                dynamicParticles.transform.localRotation = Quaternion.Euler(Vector3.zero);

                //Remove from active hashset so it can be reused on next GetNext
                _activePoolItemsHashset.Remove(dynamicParticles);
            }, true).SetId(particlesTweenId);
        }
        else if (forceFinishNow)
        {
            DOTween.Kill(particlesTweenId);

            dynamicParticles.gameObject.SetActive(false);
            dynamicParticles.transform.parent = transform;
            dynamicParticles.transform.localScale = new Vector3(1f, 1f, dynamicParticles.transform.localScale.z);
            dynamicParticles.transform.localRotation = Quaternion.Euler(Vector3.zero);
            
            //Remove from active hashset so it can be reused on next GetNext
            _activePoolItemsHashset.Remove(dynamicParticles);
        }
    }
  
    //Arcing
    public Sequence GetArcSequence(Component target, Vector3 targetPosition, bool useUnscaledTime, bool scaleDownNearDestination = false, float speedMultiplier = 1)
    {
        // Vector2.Distance drops z, so only the x/y gap sets the duration.
        float distance = Vector2.Distance(target.transform.position, targetPosition);
  
        bool regularArc = UnityEngine.Random.value >= 0.5f ? true : false;
          
        var arcSequence = DOTween.Sequence();
        // Passing useUnscaledTime as the independent-update flag lets the sequence ignore
        // Time.timeScale.
        arcSequence.SetUpdate(UpdateType.Normal, useUnscaledTime);
  
        // Both axes run for distance / 12.5 / speedMultiplier seconds; a distance of 5 at
        // multiplier 1 gives 0.4 s. X and Y use different ease curves, swapped by regularArc, so
        // the path bends one way or the other instead of running straight.
        arcSequence.Insert(0, target.transform.DOMoveX(targetPosition.x, distance / 12.5f / speedMultiplier).SetEase(regularArc ? Ease.InQuad : Ease.InQuart));
        arcSequence.Insert(0, target.transform.DOMoveY(targetPosition.y, distance / 12.5f / speedMultiplier).SetEase(regularArc ? Ease.InQuart : Ease.InQuad));
  
        if (scaleDownNearDestination)
        {
            // Shrinks x and y to 0.1 over the last 30% of the move. For the 0.4 s example it
            // starts at 0.28 s and lasts 0.12 s.
            arcSequence.Insert(distance / 12.5f / speedMultiplier * 0.7f, target.transform.DOScale(new Vector3(0.1f, 0.1f, target.transform.localScale.z), distance / 12.5f / speedMultiplier * 0.3f).SetEase(Ease.InQuad));
        }
  
        return arcSequence;
    }
  
    /// <summary>
    /// Moves the target toward a Transform that may itself move, re-reading its position each
    /// frame, with the same random eases and duration formula as GetArcSequence. The duration is
    /// fixed from the starting distance, so a destination that moves away is still reached in the
    /// same time. The loop stops early once parentComponent is no longer active and enabled. Either
    /// way, the target ends snapped to the destination's x/y with its own z.
    /// </summary>
    public IEnumerator GetFollowArcCoroutine(Component target, Transform targetTransform, MonoBehaviour parentComponent, bool useUnscaledTime, bool scaleDownNearDestination = false, float speedMultiplier = 1)
    {
        Vector3 componentStartPosition = target.transform.position;
        float distance = Mathf.Sqrt(Mathf.Pow(targetTransform.position.x - componentStartPosition.x, 2) + Mathf.Pow(targetTransform.position.y - componentStartPosition.y, 2));
        bool regularArc = UnityEngine.Random.value >= 0.5f ? true : false;

        float initialTweenTime = distance / 12.5f / speedMultiplier;
        float currentTweenTime = 0;
        // Adding this frame's delta tests whether the next step would pass the end; if so, the
        // loop exits and the final snap covers the rest. Scaled mode uses Time.smoothDeltaTime
        // rather than Time.deltaTime.
        while (currentTweenTime + (useUnscaledTime ? Time.unscaledDeltaTime : Time.smoothDeltaTime) <= initialTweenTime)
        {
            if (!parentComponent.isActiveAndEnabled)
            {
                break;
            }

            target.transform.position = new Vector3
                (DOVirtual.EasedValue(componentStartPosition.x, targetTransform.position.x, currentTweenTime / initialTweenTime, regularArc ? Ease.InQuad : Ease.InQuart),
                DOVirtual.EasedValue(componentStartPosition.y, targetTransform.position.y, currentTweenTime / initialTweenTime, regularArc ? Ease.InQuart : Ease.InQuad),
                target.transform.position.z);
  
            if (scaleDownNearDestination)
            {
                if (currentTweenTime / initialTweenTime <= 0.7f)
                {
                    target.transform.localScale = new Vector3(1f, 1f, target.transform.localScale.z);
                }
                else
                {
                    // Scale falls linearly from 1 at 70% progress and is clamped at 0.25. At 85%
                    // progress it is 1 - 0.15 / 0.3 = 0.5, and from 92.5% on it stays at 0.25.
                    target.transform.localScale = new Vector3(
                        Mathf.Clamp(1f - ((currentTweenTime / initialTweenTime - 0.7f) / 0.3f), 0.25f, 1f),
                        Mathf.Clamp(1f - ((currentTweenTime / initialTweenTime - 0.7f) / 0.3f), 0.25f, 1f),
                        target.transform.localScale.z);
                }
            }
  
            currentTweenTime += useUnscaledTime ? Time.unscaledDeltaTime : Time.smoothDeltaTime;
            yield return null;
        }
        // Only position is set here, so a shrunken scale is left as it is.
        target.transform.position = new Vector3(targetTransform.position.x, targetTransform.position.y, target.transform.position.z);
    }
  
    /// <summary>
    /// Moves the target along a parabola under a fixed gravity of 20 units per second squared. It
    /// rises to midPosition's height and lands at targetPosition's height and x; only midPosition's
    /// y is read. Motion is integrated frame by frame with no final snap, so the end point matches
    /// targetPosition only approximately, depending on frame times.
    /// </summary>
    public IEnumerator GetThrowCoroutine(Component target, Vector3 midPosition, Vector3 targetPosition, bool useUnscaledTime)
    {
        float gravity = 20f;
  
        //Calculate flow
        float xPosition = target.transform.position.x;
        float yPosition = target.transform.position.y;
        // The launch speed sqrt(2 g h) just reaches height h. Example: start y 0, mid y 5 and
        // target y 1 give ySpeed = sqrt(200) ≈ 14.14, raiseTime ≈ 0.71 s, fallTime = sqrt(8 / 20)
        // ≈ 0.63 s and a total of about 1.34 s. A target 2.68 units away in x then gives xSpeed of
        // about 2.
        float ySpeed = Mathf.Sqrt(Mathf.Abs(midPosition.y - yPosition) * 2 * gravity);
        // Measured from the peak down to the target height.
        float fallDistance = Mathf.Abs(midPosition.y - targetPosition.y);
        float fallTime = Mathf.Sqrt(2 * fallDistance / gravity);
        float raiseTime = ySpeed / gravity;
        float tweenTime = fallTime + raiseTime;
  
        // Signed speed, so the object moves toward the target on either side.
        float xSpeed = (targetPosition.x - xPosition) / tweenTime;
  
        //Move and rotate over time
        float timer = tweenTime;
        while (timer > 0)
        {
            if (useUnscaledTime)
            {
                xPosition += xSpeed * Time.unscaledDeltaTime;
  
                // Velocity is updated before position, so each frame moves by the already reduced
                // speed.
                ySpeed -= gravity * Time.unscaledDeltaTime;
                yPosition += ySpeed * Time.unscaledDeltaTime;
  
                target.transform.position = new Vector3(xPosition, yPosition, target.transform.position.z);
                // Spins the target at -90 degrees per second about the z axis for the whole
                // flight.
                target.transform.Rotate(Vector3.forward * -90 * Time.unscaledDeltaTime);
  
                timer -= Time.unscaledDeltaTime;
            }
            else
            {
                xPosition += xSpeed * Time.deltaTime;
  
                ySpeed -= gravity * Time.deltaTime;
                yPosition += ySpeed * Time.deltaTime;
  
                target.transform.position = new Vector3(xPosition, yPosition, target.transform.position.z);
                target.transform.Rotate(Vector3.forward * -90 * Time.deltaTime);
  
                timer -= Time.deltaTime;
            }
            
            yield return null;
        }
    }
}
