/*
 * A row that offers the prestige action, laid out like the upgrade rows and raising
 * OnNextKingdomClicked when its button is clicked. Init sizes the background, places the icon,
 * text and button, and limits text wrapping to the gap before the button. SetData fills the button
 * and description text and shows an exclamation mark once enough megabosses are beaten.
 */
using System;
using UnityEngine;

public class UpgradeNextKingdomItem : MonoBehaviour
{
  [SerializeField]
  private tk2dSprite backgroundSprite;

  [SerializeField]
  private tk2dSprite iconSprite;

  [SerializeField]
  private tk2dTextMesh descriptionText;

  [SerializeField] //Next Kingdom
  private tk2dUIItem actionButton;
  [SerializeField]
  private tk2dSprite actionButtonSprite;
  [SerializeField]
  private tk2dTextMesh actionButtonText;
  [SerializeField]
  private tk2dSprite actionButtonExclamation;


  public event Action OnNextKingdomClicked;
  private void DispatchOnNextKingdomClicked()
  {
    if(OnNextKingdomClicked != null)
    {
      OnNextKingdomClicked();
    }
  }

  public void Init()
  {
    backgroundSprite.scale = new Vector3(MainManager.Instance.GlobalCameraRect.size.x * 100.0f / 4, backgroundSprite.scale.y, backgroundSprite.scale.z);
    iconSprite.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + 0.64f + backgroundSprite.GetBounds().size.x * 0.025f - iconSprite.GetUntrimmedBounds().center.x, -iconSprite.GetUntrimmedBounds().center.y, iconSprite.transform.localPosition.z);
    iconSprite.transform.localRotation = Quaternion.AngleAxis(0.0f, Vector3.forward);
    descriptionText.transform.localPosition = new Vector3(iconSprite.transform.localPosition.x + 0.64f + backgroundSprite.GetBounds().size.x * 0.025f, descriptionText.transform.localPosition.y, descriptionText.transform.localPosition.z);

    actionButton.OnClick += DispatchOnNextKingdomClicked;
    actionButton.transform.localPosition = new Vector3(backgroundSprite.GetBounds().extents.x - actionButtonSprite.GetBounds().extents.x - backgroundSprite.GetBounds().size.x * 0.025f, actionButton.transform.localPosition.y, actionButton.transform.localPosition.z);
    // Wrap width is the gap from the text start to the button's left edge, times 100 and rounded
    // up, e.g. a 2.345 gap gives 235.
    descriptionText.wordWrapWidth = Mathf.CeilToInt((actionButton.transform.localPosition.x - actionButtonSprite.GetBounds().extents.x - descriptionText.transform.localPosition.x) * 100);
  }

  public void SetData(int worldLevel, int megabossLevel, int megabossLives)
  {
    // With a threshold of 5, level 6 shows the mark, level 5 with 0 lives shows it, and level 5
    // with 1 life hides it.
    if(megabossLevel > MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses || (megabossLevel == MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses && megabossLives <= 0))
    {
      actionButtonExclamation.gameObject.SetActive(true);
    }
    else 
    {
      actionButtonExclamation.gameObject.SetActive(false);
    }
    actionButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Prestige);
    actionButtonSprite.SetSprite("btnGreen");
    // The beaten count is megabossLevel − 1, plus 1 when lives are exactly 0, e.g. level 5 with 0
    // lives shows 5 and with 2 lives shows 4.
    descriptionText.text = "^CCCA07FFF" + MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.UpgradeNextWorld, new [] { MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses.ToString() }) + "\n^CB9B2AAFF" + MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MBattleLost, new [] { (megabossLevel - 1 + (megabossLives == 0?1:0)).ToString(), MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses.ToString() });
  }

  public Bounds GetBounds()
  {
    return backgroundSprite.GetBounds();
  }
}
