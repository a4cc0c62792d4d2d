/*
 * Drives a circular cooldown button. SetStateAndCooldown does two jobs: when the state changes, it
 * swaps sprites, flare visibility, input enabling and icon alpha; when the cooldown changes, it
 * clamps it to 0–1 and turns it into quarter-mask rotations through SyncMasks. Init must run once
 * to hook the main and locked tk2d buttons; their presses are re-raised as this class's own
 * events, carrying the button. IsUnlocked and EnableDescriptionScroll together decide which button
 * and which description scroll are shown. Update spins the flare only while the state is
 * Available.
 */
using UnityEngine;

public class CooldownButton : MonoBehaviour
{
    public enum States
    {
        Unavailable,
        Available,
        Using,
        Reloading
    }

	#region Exposed Data Members



    [SerializeField] protected bool enableDescriptionScroll;
    [SerializeField] protected Constants.Gameplay.PowerupTypes associatedType;
    public Constants.Gameplay.PowerupTypes AssociatedType { get { return associatedType; } }

	[SerializeField] protected tk2dUIItem lockedButton;
    [SerializeField] protected Transform descriptionScroll;
    [SerializeField] protected tk2dTextMesh descriptionText;

    [SerializeField] protected tk2dUIItem mainButton;
	[SerializeField] protected tk2dSprite staticSprite;
	[SerializeField] protected tk2dClippedSprite dynamicSpriteLeftHalf;
	[SerializeField] protected tk2dClippedSprite dynamicSpriteRightHalfA;
	[SerializeField] protected tk2dClippedSprite dynamicSpriteRightHalfB; 
	[SerializeField] protected tk2dUIMask maskA;
	[SerializeField] protected tk2dUIMask maskB; 
	[SerializeField] protected tk2dUIMask maskC; 
	[SerializeField] protected tk2dUIMask maskD; 
	[SerializeField] protected tk2dSprite flareSprite;
	[SerializeField] protected tk2dSprite iconSprite;

    protected bool isUnlocked;

	#endregion //Exposed Data Members

	#region Properties

	/// <summary>
	/// Null until the first SetStateAndCooldown call, so that first call always applies a state,
	/// since null never equals a requested value.
	/// </summary>
	public States? State { get; protected set; }

	/// <summary>
	/// Null until first set, and afterwards holds the clamped 0–1 value that was last passed to
	/// SyncMasks.
	/// </summary>
	public float? CooldownValue { get; protected set; }

    public bool IsUnlocked
    {
        get { return isUnlocked; }

        // Exactly one of mainButton and lockedButton is active after this; descriptionScroll is
        // optional and skipped when unassigned.
        set
        {
            isUnlocked = value;

            this.mainButton.gameObject.SetActive(isUnlocked);
            this.lockedButton.gameObject.SetActive(!isUnlocked);
            if (this.descriptionScroll != null)
            {
                // The scroll is shown only when both flags are true; the EnableDescriptionScroll
                // setter applies the same rule, so the two can be set in either order.
                this.descriptionScroll.gameObject.SetActive(enableDescriptionScroll && isUnlocked);
            }
        }
    }

    public bool EnableDescriptionScroll
    {
        get { return enableDescriptionScroll; }

        set
        {
            enableDescriptionScroll = value;
            if (this.descriptionScroll != null)
            {
                this.descriptionScroll.gameObject.SetActive(enableDescriptionScroll && isUnlocked);
            }
        }
    }

    #endregion //Properties

	#region Events

	public delegate void OnMainButtonDownHandler (CooldownButton target);
	public event OnMainButtonDownHandler OnMainButtonDown;
	protected void DispatchOnMainButtonDown(CooldownButton target)
	{
		// The null check skips the call when no handler is subscribed.
		if (this.OnMainButtonDown != null) { this.OnMainButtonDown(target); }
	}

	public delegate void OnMainButtonReleaseHandler (CooldownButton target);
	public event OnMainButtonReleaseHandler OnMainButtonRelease;
	protected void DispatchOnMainButtonRelease(CooldownButton target)
	{
		if (this.OnMainButtonRelease != null) { this.OnMainButtonRelease(target); }
	}

	public event System.Action<CooldownButton> OnLockedButtonDown;
	protected void DispatchOnLockedButtonDown()
	{
		if (this.OnLockedButtonDown != null) { this.OnLockedButtonDown(this); }
	}

	#endregion //Events

	#region Methods

    /// <summary>
    /// The state block runs only on an actual change, so calling this every frame with the same
    /// state does not reset sprites or release the button again; Available and Unavailable leave
    /// the progress-half sprites as they were last set.
    /// </summary>
    public virtual void SetStateAndCooldown(States newState, float newCooldown)
	{
        if (!this.State.HasValue || (this.State.Value != newState))
		{
            this.State = newState;
			switch (this.State.Value)
			{
			case States.Unavailable:
				{
					this.flareSprite.gameObject.SetActive(false);
					this.mainButton.Release();
					this.mainButton.enabled = false;
					this.staticSprite.SetSprite("spBtn_unavailable");
					this.iconSprite.color = new Color(1f, 1f, 1f, 0.5f);
				}
				break;
			case States.Available:
				{
					this.flareSprite.gameObject.SetActive(true);
					this.mainButton.enabled = true;
					this.staticSprite.SetSprite("spBtn_available");
					this.iconSprite.color = new Color(1f, 1f, 1f);
				}
				break;
			case States.Using:
				{
					this.flareSprite.gameObject.SetActive(false);
					this.mainButton.enabled = false;
					this.staticSprite.SetSprite("spBtn_inuseLeft");
					this.dynamicSpriteLeftHalf.SetSprite("spUseProgress");
					this.dynamicSpriteRightHalfA.SetSprite("spUseProgress");
					this.dynamicSpriteRightHalfB.SetSprite("spUseProgress");
					this.iconSprite.color = new Color(1f, 1f, 1f, 1f);
				}
				break;
            case States.Reloading:
                {
                    this.flareSprite.gameObject.SetActive(false);
                    this.mainButton.Release();
                    this.mainButton.enabled = false;
                    this.staticSprite.SetSprite("spBtn_unavailable");
                    this.dynamicSpriteLeftHalf.SetSprite("spProgress");
                    this.dynamicSpriteRightHalfA.SetSprite("spProgress");
                    this.dynamicSpriteRightHalfB.SetSprite("spProgress");
                    this.iconSprite.color = new Color(1f, 1f, 1f, 0.5f);
                }
                break;
			}
		}

        // SyncMasks runs only when the cooldown differs from the stored value.
        if (!this.CooldownValue.HasValue || (this.CooldownValue.Value != newCooldown))
		{
            this.CooldownValue = Mathf.Clamp(newCooldown, 0f, 1f);
            this.SyncMasks(this.CooldownValue.Value);
		}
	}

	/// <summary>
	/// Call once: each call adds another subscription to all three button events.
	/// </summary>
	public void Init()
	{
		this.mainButton.OnDown += this.HandleMainButtonOnDown;
		this.mainButton.OnRelease += this.HandleMainButtonOnRelease;
        this.lockedButton.OnDown += this.HandleLockedButtonOnDown;

        // Both arguments are ints, so the start angle is a whole number from 0 to 179 degrees.
        this.flareSprite.transform.rotation = Quaternion.AngleAxis(Random.Range(0, 180), Vector3.forward);
	}

	/// <summary>
	/// Maps 0–1 to 0–360 degrees; each mask covers one quadrant, stays active while the angle is no
	/// past that quadrant's end, and is rotated by the negative of the angle clamped into its
	/// quadrant. Example 0.4: angle 144, maskA off, maskB at -144, maskC at -180, maskD at -270; at
	/// 0 all four are active at 0, -90, -180 and -270.
	/// </summary>
	protected void SyncMasks(float targetValue)
	{
		float maxValue = 360f;
		float actualValue = targetValue * maxValue;

		// Once the angle reaches 90 this half moves from z -0.2 to -0.4, which changes its depth
		// against the other pieces.
		this.dynamicSpriteRightHalfA.transform.localPosition = new Vector3(this.dynamicSpriteRightHalfA.transform.localPosition.x, this.dynamicSpriteRightHalfA.transform.localPosition.y, (actualValue >= 90f ? -0.4f : -0.2f));
		
		this.maskA.gameObject.SetActive((actualValue >= 0f) && (actualValue <= 90f));
		if (this.maskA.gameObject.activeSelf)
		{
			this.maskA.transform.rotation = Quaternion.AngleAxis(-Mathf.Clamp(actualValue, 0f, 90f), Vector3.forward);
		}

		this.maskB.gameObject.SetActive((actualValue >= 0f) && (actualValue <= 180f));
		if (this.maskB.gameObject.activeSelf)
		{
			this.maskB.transform.rotation = Quaternion.AngleAxis(-Mathf.Clamp(actualValue, 90f, 180f), Vector3.forward);
		}

		this.maskC.gameObject.SetActive((actualValue >= 0f) && (actualValue <= 270f));
		if (this.maskC.gameObject.activeSelf)
		{
			this.maskC.transform.rotation = Quaternion.AngleAxis(-Mathf.Clamp(actualValue, 180f, 270f), Vector3.forward);
		}

		this.maskD.gameObject.SetActive((actualValue >= 0f) && (actualValue <= 360f));
		if (this.maskD.gameObject.activeSelf)
		{
			this.maskD.transform.rotation = Quaternion.AngleAxis(-Mathf.Clamp(actualValue, 270f, 360f), Vector3.forward);
		}
	}

	/**
	 * Event Handlers
	 */

	protected void HandleMainButtonOnRelease()
	{
		this.DispatchOnMainButtonRelease(this);
	}

	protected void HandleMainButtonOnDown()
	{
		this.DispatchOnMainButtonDown(this);
	}

    protected void HandleLockedButtonOnDown()
    {
        this.DispatchOnLockedButtonDown();
    }

    /// <summary>
    /// Turns the flare at 30 degrees per second in the negative direction, using smoothDeltaTime.
    /// </summary>
    void Update()
    {
        if (this.State.HasValue && (this.State.Value == States.Available))
        {
            this.flareSprite.transform.Rotate(Vector3.forward, -30f * Time.smoothDeltaTime);
        }
    }

    public void SetDescriptionText(string text)
    {
        // descriptionText is optional; without it the text is dropped.
        if (this.descriptionText != null)
        {
            this.descriptionText.text = text;
        }
    }

    public Bounds GetBounds()
    {
        return this.staticSprite.GetBounds();
    }

	#endregion //Methods
}
