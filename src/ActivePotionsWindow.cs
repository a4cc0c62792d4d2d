/*
 * Shows the currently active potions in a fixed set of pre-placed slot items and raises OnClose
 * when the close button is clicked. Init must run first so the close button is wired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActivePotionsWindow : UIWindowBase
{
  [SerializeField]
  private tk2dSprite backgroundSprite;

  [SerializeField]
  private List<ActivePotionItem> activePotionItems;

  [SerializeField]
  private tk2dUIItem closeButton;

  public event Action OnClose;
  private void DispatchOnClose()
  {
    if(OnClose != null)
    {
      OnClose();
    }
  }

  public void Init()
  {
    base.Init(0.0f);
    closeButton.OnClick += DispatchOnClose;
  }

  public void SetData(Dictionary<Constants.Gameplay.PotionTypes, int> potionTimeoutsDictionary, List<Constants.Gameplay.PotionTypes> activePotionsList)
  {
    int counter = 0;
    // Walks the list from its end, so the last potion fills slot 0. Needs at least as many slots
    // as potions and a timeout entry for each potion; unused trailing slots are then hidden.
    for(int i = activePotionsList.Count - 1; i >= 0; i--)
    {
      if(!activePotionItems[counter].isActiveAndEnabled)
      {
        activePotionItems[counter].gameObject.SetActive(true);
      }
      activePotionItems[counter].SetData(activePotionsList[i], potionTimeoutsDictionary[activePotionsList[i]]);
      counter++;
    }
    for(int i = counter; i < activePotionItems.Count; i++)
    {
      activePotionItems[i].gameObject.SetActive(false);
    }
  }
}
