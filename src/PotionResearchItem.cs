/*
 * Drives one row of the potion research list. SetData picks one of three states: a research is
 * running, research waits on a kill counter, or research can start. It then rewrites the
 * description, the button, the price display, the "new" badge and the bubble particles to match.
 * Each call writes these elements again, so the row shows only the latest call. SetData reads
 * localization and balance data through MainManager.Instance, which must exist before it is
 * called. The two bounds getters return the bounds of single sprites.
 */
using System;
using UnityEngine;

public class PotionResearchItem : MonoBehaviour
{
    [SerializeField]
    private tk2dSprite backgroundSprite;

    [SerializeField]
    private tk2dTextMesh descriptionText;

    [SerializeField]
    private tk2dUIItem researchButton;

    [SerializeField]
    private tk2dSprite researchButtonSprite;

    [SerializeField]
    private tk2dTextMesh researchText;

    [SerializeField]
    private tk2dSprite priceSprite;

    [SerializeField]
    private tk2dTextMesh priceText;

    [SerializeField]
    private tk2dSprite newSprite;

    [SerializeField]
    private tk2dSprite instructionsSprite;

    [SerializeField]
    private GameObject researchBubbleParticles;

    /// <summary>
    /// Returns potion researchButton UI item
    /// </summary>
    public tk2dUIItem ResearchButton
    {
        get { return this.researchButton; }
    }

    /// <summary>
    /// researchStarted takes precedence over researchCounter, so the counter message appears only
    /// while no research is running. A counter of zero or less falls through to the ready-to-start
    /// state.
    /// </summary>
    public void SetData(int researchCounter, bool researchStarted, TimeSpan researchTimeLeft, ScottGarland.BigInteger researchSkipPrice, int potionsUnlocked)
    {
        if (researchStarted)
        {
            // TimeSpan.Hours is the hours component, not the total hours. A 26h 5m 3s remainder
            // therefore prints "02:05:03".
            this.descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Researching) + "\n" + researchTimeLeft.Hours.ToString("00")
                + ":" + researchTimeLeft.Minutes.ToString("00") + ":" + researchTimeLeft.Seconds.ToString("00");
            this.newSprite.gameObject.SetActive(false);
            this.researchBubbleParticles.gameObject.SetActive(true);

            // A skip is offered when more than two potions are unlocked or the dynamic balance
            // flag allows the second skip. Otherwise the button is disabled and reads Locked, with
            // no price.
            if (potionsUnlocked > 2 || MainManager.Instance.DynamicBalanceData.SecondPotionResearchSkipAvailable)
            {
                this.ResearchButton.enabled = true;
                this.researchButtonSprite.SetSprite("btn");
                this.researchText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Skip);
                // The label sits lower (-0.35) than in the price-less states (-0.1 and -0.05),
                // where the price row is hidden.
                this.researchText.transform.localPosition = new Vector3(this.researchText.transform.localPosition.x, -0.35000002f, this.researchText.transform.localPosition.z);
                this.priceSprite.gameObject.SetActive(true);
                this.priceText.gameObject.SetActive(true);
                this.priceText.text = MainManager.Instance.WrapBigInteger(researchSkipPrice);
                // The text is placed first because the icon position below is computed from the
                // text's new x. For example, with an icon half-width of 0.2, the text goes to x =
                // 0.2.
                this.priceText.transform.localPosition = new Vector3(this.priceSprite.GetBounds().extents.x, this.priceText.transform.localPosition.y, this.priceText.transform.localPosition.z);
                // The icon goes left of the text by the text's estimated half-width plus its own
                // half-width. With a text half-width of 0.5, the icon lands at 0.2 - 0.5 - 0.2 =
                // -0.5. It uses the freshly set price string.
                this.priceSprite.transform.localPosition = new Vector3(this.priceText.transform.localPosition.x - this.priceText.GetEstimatedMeshBoundsForString(this.priceText.text).extents.x - this.priceSprite.GetBounds().extents.x, this.priceSprite.transform.localPosition.y, this.priceSprite.transform.localPosition.z);
            }
            else
            {
                this.ResearchButton.enabled = false;
                this.researchButtonSprite.SetSprite("btnUnavailable");
                this.researchText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Locked);
                this.researchText.transform.localPosition = new Vector3(this.researchText.transform.localPosition.x, -0.1f, this.researchText.transform.localPosition.z);
                this.priceSprite.gameObject.SetActive(false);
                this.priceText.gameObject.SetActive(false);
            }
        }
        else if (researchCounter > 0)
        {
            // The remaining kill count is passed as the single parameter of the localized message.
            this.descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ResearchAfterKillingXMonsters, new string[] { researchCounter.ToString() });
            this.ResearchButton.enabled = false;
            this.researchButtonSprite.SetSprite("btnUnavailable");
            this.researchBubbleParticles.gameObject.SetActive(false);
            this.newSprite.gameObject.SetActive(false);
            this.researchText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Unavailable);
            this.researchText.transform.localPosition = new Vector3(this.researchText.transform.localPosition.x, -0.05f, this.researchText.transform.localPosition.z);
            this.priceSprite.gameObject.SetActive(false);
            this.priceText.gameObject.SetActive(false);
        }
        else
        {
            this.descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ResearchNewPotion);
            this.ResearchButton.enabled = true;
            this.researchButtonSprite.SetSprite("btn");
            this.researchBubbleParticles.gameObject.SetActive(false);
            this.newSprite.gameObject.SetActive(true);
            this.researchText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.StartResearch);
            this.researchText.transform.localPosition = new Vector3(this.researchText.transform.localPosition.x, -0.05f, this.researchText.transform.localPosition.z);
            this.priceSprite.gameObject.SetActive(false);
            this.priceText.gameObject.SetActive(false);
        }

        // This runs after every branch and depends only on potionsUnlocked: the instructions show
        // only when it is negative.
        this.instructionsSprite.gameObject.SetActive(potionsUnlocked < 0);
    }

    public Bounds GetBounds()
    {
        // Only the background sprite is measured, not the button or texts on top of it.
        return this.backgroundSprite.GetBounds();
    }

    public Bounds GetInstructionsBounds()
    {
        return this.instructionsSprite.GetBounds();
    }
}
