/*
 * Variant of the cooldown button with the same state-change and cooldown-change flow as the base
 * method, but with different per-state choices: in Using and Reloading the main button stays
 * enabled, so it can still be pressed. Using shows sprites with the Rapid suffix at full icon
 * opacity.
 */
using UnityEngine;

public class CooldownRapidSlashButton : CooldownButton
{
    /// <summary>
    /// Fully replaces the base logic rather than extending it, so any change to the base per-state
    /// handling must be repeated here by hand.
    /// </summary>
    public override void SetStateAndCooldown(States newState, float newCooldown)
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
                        // Unlike the base class, input stays enabled while in use, so presses keep
                        // raising OnMainButtonDown during this state.
                        this.mainButton.enabled = true;
                        this.staticSprite.SetSprite("spBtn_inuseLeftRapid");
                        this.dynamicSpriteLeftHalf.SetSprite("spUseProgressRapid");
                        this.dynamicSpriteRightHalfA.SetSprite("spUseProgressRapid");
                        this.dynamicSpriteRightHalfB.SetSprite("spUseProgressRapid");
						this.iconSprite.color = new Color(1f, 1f, 1f);
                    }
                    break;
                case States.Reloading:
                    {
                        this.flareSprite.gameObject.SetActive(false);
                        // The button is still released on entering Reloading, ending any press in
                        // progress, but it is then re-enabled on the next line.
                        this.mainButton.Release();
                        this.mainButton.enabled = true;
                        this.staticSprite.SetSprite("spBtn_unavailable");
                        this.dynamicSpriteLeftHalf.SetSprite("spProgress");
                        this.dynamicSpriteRightHalfA.SetSprite("spProgress");
                        this.dynamicSpriteRightHalfB.SetSprite("spProgress");
						this.iconSprite.color = new Color(1f, 1f, 1f, 0.5f);
                    }
                    break;
            }
        }

        // Same cooldown path as the base: the value is clamped to 0–1 and the four masks are
        // rotated through the inherited SyncMasks.
        if (!this.CooldownValue.HasValue || (this.CooldownValue.Value != newCooldown))
        {
            this.CooldownValue = Mathf.Clamp(newCooldown, 0f, 1f);
            this.SyncMasks(this.CooldownValue.Value);
        }
    }
}
