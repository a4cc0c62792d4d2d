/*
 * One row in the daily mission list. Init stretches the background to the camera width and lays
 * out the icon, text, reward button and progress bar with margins of 2.5% of the background width;
 * it also forwards reward-button clicks as OnGetRewardButtonClicked. SetData fills in the
 * description, remaining amount and reward line, and places the diamond, ingredient and skull
 * reward markers after the reward label. It also sets progress and enables the button only for a
 * valid, completed, unclaimed mission. Call Init once before SetData: SetData positions things
 * from the reward text's x, which Init sets.
 */
using UnityEngine;
using ScottGarland;

public class DailyMissionAchievementItem : MonoBehaviour
{
    public delegate void OnGetRewardButtonClickedHandler();
    public event OnGetRewardButtonClickedHandler OnGetRewardButtonClicked;
    private void DispatchOnGetRewardButtonClicked()
    {
        if (this.OnGetRewardButtonClicked != null) { this.OnGetRewardButtonClicked(); }
    }

	#region Exposed Data Members
	
	[SerializeField] private tk2dSprite backgroundSprite;
	
	[SerializeField] private tk2dSprite iconSprite;
	
	[SerializeField] private tk2dTextMesh descriptionText;
	
	[SerializeField] private tk2dTextMesh rewardText;

	[SerializeField] private tk2dUIItem getRewardButton;

	[SerializeField] private tk2dSprite getRewardButtonSprite;

	[SerializeField] private tk2dUIProgressBar progressBar;

	[SerializeField] private tk2dSprite diamondsSprite;

	[SerializeField] private GameObject ingredientsContainer;

	[SerializeField] private tk2dSprite skullSprite;

	[SerializeField] private tk2dTextMesh diamondsRewardText;

	[SerializeField] private tk2dTextMesh skullsRewardText;

	#endregion //Exposed Data Members

	#region Methods
	
	public void Init()
	{
        // Scales the background to the camera width times 100 divided by 4; for example a camera
        // width of 8 gives x scale 200.
        this.backgroundSprite.scale = new Vector3(MainManager.Instance.GlobalCameraRect.size.x * 100f / 4f, backgroundSprite.scale.y, backgroundSprite.scale.z);
        // Puts the icon's untrimmed left edge 2.5% of the background width in from the
        // background's left edge.
        this.iconSprite.transform.localPosition = new Vector3(-backgroundSprite.GetBounds().extents.x + iconSprite.GetUntrimmedBounds().extents.x + (backgroundSprite.GetBounds().size.x * 0.025f), this.iconSprite.transform.localPosition.y, this.iconSprite.transform.localPosition.z);
        // The description starts after the icon's right edge plus another 2.5% margin; the reward
        // text line shares its x.
        this.descriptionText.transform.localPosition = new Vector3(this.iconSprite.transform.localPosition.x + iconSprite.GetUntrimmedBounds().extents.x + backgroundSprite.GetBounds().size.x * 0.025f, this.descriptionText.transform.localPosition.y, this.descriptionText.transform.localPosition.z);
		this.rewardText.transform.localPosition = new Vector3(this.descriptionText.transform.localPosition.x, this.rewardText.transform.localPosition.y, this.rewardText.transform.localPosition.z);
        // Insets the button's right edge 2.5% from the background's right edge; the progress bar
        // is placed at the same x.
        this.getRewardButton.transform.localPosition = new Vector3(this.backgroundSprite.GetBounds().extents.x - this.getRewardButtonSprite.GetBounds().extents.x - this.backgroundSprite.GetBounds().size.x * 0.025f, this.getRewardButton.transform.localPosition.y, this.getRewardButton.transform.localPosition.z);
        this.progressBar.transform.localPosition = new Vector3(this.getRewardButton.transform.localPosition.x, this.progressBar.transform.localPosition.y, this.progressBar.transform.localPosition.z);
        // Each Init call adds another click subscription.
        this.getRewardButton.OnClick += this.DispatchOnGetRewardButtonClicked;
	}

	public void SetData(MissionData activeMission)
	{
		// BigInteger subtraction can go negative when progress passes the target, so it is floored
		// at 0 before display.
		BigInteger remaining = activeMission.TargetValue - activeMission.CurrentValue;
		if(remaining < 0)
		{
			remaining = 0;
		}
		this.descriptionText.text = activeMission.GetTargetString();		// Description Topic (1st Line)
		// The amount left is shown only when the target is above 1, so a one-step mission shows
		// just its description.
		if (activeMission.TargetValue > 1)											// Amount left (2nd Line)
		{
            this.descriptionText.text += "\n" + MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XLeft, MainManager.Instance.WrapBigInteger(remaining));
		}
		this.rewardText.text = MainManager.Instance.GlobalLocalization.GetEntry (LocalizationManager.Entries.Reward);	// "Reward"-Text (3rd Line)
										
		// Places the diamond icon after the reward label's estimated width, plus half the icon's
		// width and a 0.5 gap.
		this.diamondsSprite.transform.localPosition = new Vector3 (this.rewardText.transform.localPosition.x + this.rewardText.GetEstimatedMeshBoundsForString(this.rewardText.text).size.x + this.diamondsSprite.GetBounds ().extents.x + 0.5f,
		                                             this.diamondsSprite.transform.localPosition.y,
                                                     this.diamondsSprite.transform.localPosition.z);

        this.diamondsRewardText.text = MainManager.Instance.WrapBigInteger(activeMission.RewardDiamonds);
		// The amount's x is half the diamond sprite's width; the next placements add the diamond
		// sprite's x to it.
		this.diamondsRewardText.transform.localPosition = new Vector3 (diamondsSprite.GetBounds ().extents.x,
                                                                       this.diamondsRewardText.transform.localPosition.y,
                                                                       this.diamondsRewardText.transform.localPosition.z);
	
		this.ingredientsContainer.gameObject.SetActive (activeMission.RewardIngredients);
		// The ingredient container and the skull get the same x: after the diamond amount's
		// half-width plus 1 unit.
		this.ingredientsContainer.transform.localPosition = new Vector3 (this.diamondsSprite.transform.localPosition.x + this.diamondsRewardText.transform.localPosition.x + this.diamondsRewardText.GetEstimatedMeshBoundsForString (this.diamondsRewardText.text).extents.x + 1f,
		                                                                 this.ingredientsContainer.transform.localPosition.y,
		                                                                 this.ingredientsContainer.transform.localPosition.z);

		this.skullSprite.gameObject.SetActive (activeMission.RewardSkulls > 0);
		this.skullSprite.transform.localPosition = new Vector3 (this.diamondsSprite.transform.localPosition.x + this.diamondsRewardText.transform.localPosition.x + this.diamondsRewardText.GetEstimatedMeshBoundsForString (this.diamondsRewardText.text).extents.x + 1f,
		                                                                this.skullSprite.transform.localPosition.y,
		                                                                this.skullSprite.transform.localPosition.z);

        // The skull amount text is set even when the skull sprite is hidden because the reward is
        // 0.
        this.skullsRewardText.text = MainManager.Instance.WrapBigInteger(activeMission.RewardSkulls);

		this.skullsRewardText.transform.localPosition = new Vector3(this.skullSprite.GetBounds().extents.x,
                                                                    this.skullsRewardText.transform.localPosition.y,
                                                                    this.skullsRewardText.transform.localPosition.z);

        // Utils.GetBigIntegerPercentage is called with the target first and the current value
        // second.
        this.progressBar.Value = Utils.GetBigIntegerPercentage(activeMission.TargetValue, activeMission.CurrentValue);
		// All three checks must pass to enable claiming; any other case disables the button and
		// shows the unavailable sprite.
		if(activeMission.IsValid() && activeMission.IsCompleted() && !activeMission.RewardTaken)
		{
            this.getRewardButton.enabled = true;
			this.getRewardButtonSprite.SetSprite("btn");
		}
		else
		{
            this.getRewardButton.enabled = false;
			this.getRewardButtonSprite.SetSprite("btnUnavailable");
		}
	}

    public Bounds GetBounds()
    {
        return this.backgroundSprite.GetBounds();
    }
	
	#endregion //Methods
}
