/*
 * Drives the game's on-screen interface. Init wires up the bars, the section panels and a
 * full-screen attack collider, and later calls switch between three horizontally sliding bars,
 * open and close overlay sections, and spawn floating hit text and notification scrolls. Open
 * sections live on a stack: ChangeSection shows only the stack's top, and a non-empty stack sets
 * GUILocksGameplay and hides the top bar. Touches on any of the three attack buttons become a side
 * value raised through OnAttackColliderDown. Init must run before the other methods, because it
 * creates the list, dictionary and stack they read.
 */
using System;
using System.Collections.Generic;
using Constants;
using static Constants.Gameplay;
using static Constants.UI;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

public class UIGui : MonoBehaviour
{
  /// <summary>
  /// touchedSide is the result of comparing the touch's world x with zero: negative for a touch
  /// left of x = 0, zero exactly on it, positive to the right.
  /// </summary>
  public delegate void OnAttackColliderDownHandler(int touchedSide);
  /// <summary>
  /// Starts with an empty delegate, so ChangeGameplayBarType can raise it without a null check even
  /// when nothing is subscribed.
  /// </summary>
  public event Action<GameplayBarTypes> OnCurrentGameplayBarTypeChanged = delegate { };

  [SerializeField] private tk2dUIItem attackButton;

  [SerializeField] private List<ScrollWithText> notificationScrollsList;
  /// <summary>
  /// Index of the next scroll to reuse, wrapping to 0 after the last one; with three scrolls, the
  /// fourth notification reuses the first.
  /// </summary>
  private int notificationScrollIndex;
  /// <summary>
  /// Scrolls now on screen; each new notification moves these up, and HideNotification removes
  /// them.
  /// </summary>
  private List<ScrollWithText> activeNotificationScrollsList;

  [SerializeField] private UITopGUIOverlay topGUIOverlay;
  [SerializeField] private UITopBar topBar;
  [SerializeField] private UIGameplayBar gameplayBar;
  [SerializeField] private UIUpgradesBar upgradesBar;
  [SerializeField] private UIDragonsBar dragonsBar;

  /// <summary>
  /// Filled once in Init with one panel per section type; Add throws on a duplicate key, so each
  /// type can appear only once.
  /// </summary>
  private Dictionary<SectionTypes, MonoBehaviour> sectionsDictionary;
  /// <summary>
  /// Navigation history of opened sections; the top is the visible one, and popping returns to the
  /// section beneath.
  /// </summary>
  private Stack<SectionTypes> sectionsCallStack;

  [SerializeField] private UIEquipmentSection equipmentSection;
  [SerializeField] private UIPotionSection potionSection;
  [SerializeField] private UIAchievementsSection achievementsSection;
  [SerializeField] private UIInAppPurchasesSection inAppPurchasesSection;
  [SerializeField] private UIMegaBossSection megaBossSection;
  [SerializeField] private UIAdvancedSection advancedSection;
  [SerializeField] private UIRatingSection ratingSection;
  [SerializeField] private UIArmorSection armorSection;
  [SerializeField] private UIMapSection mapSection;
  [SerializeField] private UIRouletteSection rouletteSection;
  [SerializeField] private UIChestSection chestSection;
  [SerializeField] private UIArtefactsSection artefactsSection;
  [SerializeField] private UISocialSection socialSection;

  /// <summary>
  /// Y that each new notification slides up to; taken from the gameplay manager's position in Init.
  /// </summary>
  private float notificationsY;

  private int GUILOCKSGAMEPLAY;


  public event OnAttackColliderDownHandler OnAttackColliderDown;
  /// <summary>
  /// The handler is copied to a local before the null check, so a subscriber leaving between the
  /// check and the call cannot cause a null invocation.
  /// </summary>
  private void DispatchOnAttackColliderDown(int touchedSide)
  {
    var temporaryEventHandler = this.OnAttackColliderDown;
    if (temporaryEventHandler != null)
    {
      temporaryEventHandler(touchedSide);
    }
  }

  public GameplayBarTypes CurrentGameplayBarType
  {
    get
    {
      return currentGameplayBarType;
    }
  }

  /// <summary>
  /// Transforms of the main attack button and the two bars' mask buttons, in that order; filled in
  /// Init.
  /// </summary>
  public List<Transform> AttackButtonTransforms { private set; get; }
  public UITopGUIOverlay TopGUIOverlay { get { return topGUIOverlay; } }
  public UITopBar TopBar { get { return topBar; } }
  public UIGameplayBar GameplayBar { get { return gameplayBar; } }
  public UIUpgradesBar UpgradesBar { get { return upgradesBar; } }
  public UIDragonsBar DragonsBar { get { return dragonsBar; } }
  public Dictionary<SectionTypes, MonoBehaviour> SectionsDictionary { get { return sectionsDictionary; } }
  public UIEquipmentSection EquipmentSection { get { return equipmentSection; } }
  public UIPotionSection PotionSection { get { return potionSection; } }
  public UIAchievementsSection AchievementsSection { get { return achievementsSection; } }
  public UIInAppPurchasesSection InAppPurchasesSection { get { return inAppPurchasesSection; } }
  public UIMegaBossSection MegaBossSection { get { return megaBossSection; } }
  public UIAdvancedSection AdvancedSection { get { return advancedSection; } }
  public UIRatingSection RatingSection { get { return ratingSection; } }
  public UIArmorSection ArmorSection { get { return armorSection; } }
  public UIMapSection MapSection { get { return mapSection; } }
  public UIRouletteSection RouletteSection { get { return rouletteSection; } }
  public UIChestSection ChestSection { get { return chestSection; } }
  public UIArtefactsSection ArtefactsSection { get { return artefactsSection; } }
  public UISocialSection SocialSection { get { return socialSection; } }

  /// <summary>
  /// True while any section is on the stack; recomputed at the end of every ChangeSection call.
  /// </summary>
  public bool GUILocksGameplay { private set; get; }


  /// <summary>
  /// All three bars end up inactive, so no bar shows until the first ChangeGameplayBarType call.
  /// demoMode is passed only to the top bar and the gameplay bar.
  /// </summary>
  public void Init(IGameplayManager gameplayManager, tk2dTiledSprite horseCaveSprite, Dictionary<StatTypes, BigInteger> actualStatsDictionary, Dictionary<StatTypes, BigInteger> displayedStatsDictionary, bool demoMode)
  {
    foreach (var notificationScroll in notificationScrollsList)
    {
      notificationScroll.gameObject.SetActive(false);
    }
    activeNotificationScrollsList = new List<ScrollWithText>();

    var boxCollider = attackButton.GetComponent<BoxCollider>();
    // The collider takes the camera rect's width and height but keeps its own depth, so a touch
    // anywhere on screen lands on it.
    boxCollider.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, boxCollider.size.z);
    TopGUIOverlay.Init();
    topBar.Init(horseCaveSprite, demoMode);
    gameplayBar.Init(horseCaveSprite, demoMode);
    gameplayBar.gameObject.SetActive(false);
    upgradesBar.Init(horseCaveSprite);
    upgradesBar.gameObject.SetActive(false);
    dragonsBar.Init(horseCaveSprite);
    dragonsBar.gameObject.SetActive(false);

    AttackButtonTransforms = new List<Transform>();
    // The mask buttons of the upgrades and dragons bars share the attack handler, so touching
    // those areas attacks just like the main button.
    var attackButtons = new List<tk2dUIItem>()
    {
      attackButton,
      upgradesBar.MaskButton,
      dragonsBar.MaskButton,
    };
    for (int i = 0; i < attackButtons.Count; i++)
    {
      attackButtons[i].OnDownUIItem += HandleAttackButtonOnDown;
      AttackButtonTransforms.Add(attackButtons[i].transform);

    }

    sectionsDictionary = new Dictionary<SectionTypes, MonoBehaviour>();
    sectionsDictionary.Add(SectionTypes.Achievements, achievementsSection);
    sectionsDictionary.Add(SectionTypes.Equipment, equipmentSection);
    sectionsDictionary.Add(SectionTypes.InAppPurchases, inAppPurchasesSection);
    sectionsDictionary.Add(SectionTypes.MegaBoss, megaBossSection);
    sectionsDictionary.Add(SectionTypes.Potions, potionSection);
    sectionsDictionary.Add(SectionTypes.Advanced, advancedSection);
    sectionsDictionary.Add(SectionTypes.Rating, ratingSection);
    sectionsDictionary.Add(SectionTypes.Armor, armorSection);
    sectionsDictionary.Add(SectionTypes.Map, mapSection);
    sectionsDictionary.Add(SectionTypes.Roulette, rouletteSection);
    sectionsDictionary.Add(SectionTypes.Chest, chestSection);
    sectionsDictionary.Add(SectionTypes.Artefacts, artefactsSection);
    sectionsDictionary.Add(SectionTypes.Social, socialSection);
    sectionsCallStack = new Stack<SectionTypes>();
    // Each panel needs its own Init call because the signatures differ: Equipment gets a delegate
    // for the player's damage and Rating gets both stat dictionaries. Every panel is deactivated
    // after its Init, so all sections start closed.
    foreach (var kvp in sectionsDictionary)
    {
      switch (kvp.Key)
      {
        case SectionTypes.Achievements:
          achievementsSection.Init();
          break;
        case SectionTypes.Equipment:
          equipmentSection.Init(gameplayManager.GetActualPlayerDamage);
          break;
        case SectionTypes.InAppPurchases:
          inAppPurchasesSection.Init();
          break;
        case SectionTypes.MegaBoss:
          megaBossSection.Init();
          break;
        case SectionTypes.Potions:
          potionSection.Init();
          break;
        case SectionTypes.Advanced:
          advancedSection.Init();
          break;
        case SectionTypes.Rating:
          ratingSection.Init(actualStatsDictionary, displayedStatsDictionary);
          break;
        case SectionTypes.Armor:
          armorSection.Init();
          break;
        case SectionTypes.Map:
          mapSection.Init();
          break;
        case SectionTypes.Roulette:
          rouletteSection.Init();
          break;
        case SectionTypes.Chest:
          chestSection.Init();
          break;
        case SectionTypes.Artefacts:
          artefactsSection.Init();
          break;
        case SectionTypes.Social:
          socialSection.Init();
          break;
      }
      kvp.Value.gameObject.SetActive(false);
    }

    notificationsY = gameplayManager.transform.position.y;
  }

  /// <summary>
  /// Holds the enum's default value until the first ChangeGameplayBarType call.
  /// </summary>
  private GameplayBarTypes currentGameplayBarType;

  private void HandleAttackButtonOnDown(tk2dUIItem target)
  {
    var tk2dUITouch = target.Touch;
    var globalTouchPosition = tk2dUITouch.position;
    // Only the x of the touch matters; for example, a touch at x = -2.3 gives a negative side
    // value and a touch at x = 1.1 a positive one.
    DispatchOnAttackColliderDown(globalTouchPosition.x.CompareTo(0));
    target.Release();
  }

  /// <summary>
  /// The bars sit in a row of camera-width slots, with upgrades on the left, gameplay in the middle
  /// and dragons on the right. For width W, showing Upgrades puts gameplay at W and dragons at 2W,
  /// showing Dragons puts gameplay at -W and upgrades at -2W, and showing Gameplay puts upgrades at
  /// -W and dragons at W. Slides take 0.125 s with InOutQuad on time-scale-independent updates, and
  /// outgoing bars are deactivated only when their slide ends.
  /// </summary>
  public void ChangeGameplayBarType(GameplayBarTypes newBarType, bool instant = false)
  {
    // Captured before the overwrite because the Upgrades and Dragons cases need to know whether
    // the gameplay bar is being left.
    var oldBarType = currentGameplayBarType;
    currentGameplayBarType = newBarType;
    // DOComplete(true) jumps any running slide to its end and fires its OnComplete. Doing this
    // first means a pending SetActive(false) from an earlier slide fires now, rather than hiding
    // the bar this call is about to show.
    upgradesBar.transform.DOComplete(true);
    gameplayBar.transform.DOComplete(true);
    dragonsBar.transform.DOComplete(true);
    switch (currentGameplayBarType)
    {
      case GameplayBarTypes.Gameplay:
        if (instant)
        {
          upgradesBar.transform.position = new Vector3(-MainManager.Instance.GlobalCameraRect.size.x, upgradesBar.transform.position.y, upgradesBar.transform.position.z);
          upgradesBar.gameObject.SetActive(false);
          dragonsBar.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, dragonsBar.transform.position.y, dragonsBar.transform.position.z);
          dragonsBar.gameObject.SetActive(false);
        }
        else
        {
          upgradesBar.transform.DOMoveX(-MainManager.Instance.GlobalCameraRect.size.x, 0.125f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true).OnComplete(
            () =>
            {
              upgradesBar.gameObject.SetActive(false);
            }
          );
          dragonsBar.transform.DOMoveX(MainManager.Instance.GlobalCameraRect.size.x, 0.125f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true).OnComplete(
            () =>
            {
              dragonsBar.gameObject.SetActive(false);
            }
          );
        }
        gameplayBar.gameObject.SetActive(true);
        if (instant)
        {
          gameplayBar.transform.position = new Vector3(0, gameplayBar.transform.position.y, gameplayBar.transform.position.z);
        }
        else
        {
          gameplayBar.transform.DOMoveX(0, 0.125f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);
        }
        break;
      case GameplayBarTypes.Upgrades:
        // If the gameplay bar still had sequences running, the method calls itself with the same
        // target and returns. In that inner call oldBarType already equals the target, so this
        // check is skipped and the nesting goes only one level deep. The event below is then
        // raised once, from the inner call.
        if (oldBarType == GameplayBarTypes.Gameplay)
        {
          if (gameplayBar.CleanUpAndGetIfSequencesWereRunning())
          {
            ChangeGameplayBarType(currentGameplayBarType, instant);
            return;
          }
        }
        if (instant)
        {
          gameplayBar.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, gameplayBar.transform.position.y, gameplayBar.transform.position.z);
          gameplayBar.gameObject.SetActive(false);
          dragonsBar.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.size.x * 2, dragonsBar.transform.position.y, dragonsBar.transform.position.z);
          dragonsBar.gameObject.SetActive(false);
        }
        else
        {
          gameplayBar.transform.DOMoveX(MainManager.Instance.GlobalCameraRect.size.x, 0.125f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true).OnComplete(
            () =>
            {
              gameplayBar.gameObject.SetActive(false);
            }
          );
          dragonsBar.transform.DOMoveX(MainManager.Instance.GlobalCameraRect.size.x * 2, 0.125f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true).OnComplete(
            () =>
            {
              dragonsBar.gameObject.SetActive(false);
            }
          );
        }
        upgradesBar.gameObject.SetActive(true);
        if (instant)
        {
          upgradesBar.transform.position = new Vector3(0, upgradesBar.transform.position.y, upgradesBar.transform.position.z);
        }
        else
        {
          upgradesBar.transform.DOMoveX(0, 0.125f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);
        }
        break;
      case GameplayBarTypes.Dragons:
        if (oldBarType == GameplayBarTypes.Gameplay)
        {
          if (gameplayBar.CleanUpAndGetIfSequencesWereRunning())
          {
            ChangeGameplayBarType(currentGameplayBarType, instant);
            return;
          }
        }
        if (instant)
        {
          gameplayBar.transform.position = new Vector3(-MainManager.Instance.GlobalCameraRect.size.x, gameplayBar.transform.position.y, gameplayBar.transform.position.z);
          gameplayBar.gameObject.SetActive(false);
          upgradesBar.transform.position = new Vector3(-MainManager.Instance.GlobalCameraRect.size.x * 2, upgradesBar.transform.position.y, upgradesBar.transform.position.z);
          upgradesBar.gameObject.SetActive(false);
        }
        else
        {
          gameplayBar.transform.DOMoveX(-MainManager.Instance.GlobalCameraRect.size.x, 0.125f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true).OnComplete(
            () =>
            {
              gameplayBar.gameObject.SetActive(false);
            }
          );
          upgradesBar.transform.DOMoveX(-MainManager.Instance.GlobalCameraRect.size.x * 2, 0.125f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true).OnComplete(
            () =>
            {
              upgradesBar.gameObject.SetActive(false);
            }
          );
        }
        dragonsBar.gameObject.SetActive(true);
        if (instant)
        {
          dragonsBar.transform.position = new Vector3(0, dragonsBar.transform.position.y, dragonsBar.transform.position.z);
        }
        else
        {
          dragonsBar.transform.DOMoveX(0, 0.125f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);
        }
        break;
    }
    // Raised at the end of every call that is not cut short, including when newBarType equals the
    // previous type.
    OnCurrentGameplayBarTypeChanged(currentGameplayBarType);
  }

  /// <summary>
  /// A non-null target is pushed, and the same section may be pushed more than once. A null target
  /// with clearStackForNullSection empties the stack; a null target without it pops the top and
  /// reveals the section beneath. For example, with [Map] on the stack, opening Chest hides Map and
  /// gives [Map, Chest]; a later (null, false) call hides Chest, pops it and shows Map again.
  /// </summary>
  public void ChangeSection(SectionTypes? targetSection, bool clearStackForNullSection, int playerLevel, string currentMegabossName)
  {
    SectionTypes? currentSection = null;
    if (sectionsCallStack.Count > 0)
    {
      currentSection = sectionsCallStack.Peek();
    }
    if (currentSection != null)
    {
      // The current top is hidden whichever branch follows; sections lower in the stack were
      // already hidden when they were covered, so clearing needs no further hiding.
      sectionsDictionary[currentSection.Value].gameObject.SetActive(false);
    }

    if (targetSection != null)
    {
      sectionsCallStack.Push(targetSection.Value);
      sectionsDictionary[targetSection.Value].gameObject.SetActive(true);
    }
    else if (clearStackForNullSection)
    {
      sectionsCallStack.Clear();
    }
    else if (sectionsCallStack.Count > 0)
    {
      sectionsCallStack.Pop();
      if (sectionsCallStack.Count > 0)
      {
        sectionsDictionary[sectionsCallStack.Peek()].gameObject.SetActive(true);
      }
    }

    // Any open section locks gameplay and hides the top bar; only an empty stack restores both.
    GUILocksGameplay = sectionsCallStack.Count > 0;
    topBar.IsVisibleNow = !GUILocksGameplay;
    MainManager.Instance.StopCameraShake();

    // The event name comes from targetSection, so any null call, whether it pops or clears, is
    // tracked as showMainMenu. A bossName parameter is added only when MegaBoss ends up on top of
    // the stack.
    if(sectionsCallStack.Count > 0 && sectionsCallStack.Peek() == SectionTypes.MegaBoss)
    {
      MainManager.Instance.Leanplum.Track("show" + GetEventSectionName(targetSection), new Dictionary<string, object>() { { "playerLevel", playerLevel }, { "bossName",  currentMegabossName}, { "previousLocation", GetEventSectionName(currentSection) } });
      TrackEventForSectionChange(targetSection);

    }
    else
    {
      MainManager.Instance.Leanplum.Track("show" + GetEventSectionName(targetSection), new Dictionary<string, object>() { { "playerLevel", playerLevel }, { "previousLocation", GetEventSectionName(currentSection) } });
      TrackEventForSectionChange(targetSection);
    }
  }


  /// <summary>
  /// Returns the analytics name for a section, with null meaning the main menu; a value not covered
  /// by the switch throws.
  /// </summary>
  private string GetEventSectionName(SectionTypes? targetSection)
  {

    if (targetSection == null)
    {
      return "MainMenu";
    }
    else if (targetSection != null)
    {
      switch (targetSection.Value)
      {
        case SectionTypes.Achievements:
          return "AchievementsMenu";
        case SectionTypes.Equipment:
          return "GoblinsMenu-SwordsMenu";
        case SectionTypes.InAppPurchases:
          return "ShopMenu";
        case SectionTypes.MegaBoss:
          return "MegaBossMenu";
        case SectionTypes.Potions:
          return "PotionsMenu";
        case SectionTypes.Advanced:
          return "MoreOptionsMenu";
        case SectionTypes.Rating:
          return "RatingsMenu";
        case SectionTypes.Armor:
          return "ArmorShopMenu";
        case SectionTypes.Map:
          return "MapMenu";
        case SectionTypes.Roulette:
          return "RouletteMenu";
        case SectionTypes.Chest:
          return "ChestMenu";
        case SectionTypes.Artefacts:
          return "ArtifactsMenu";
        case SectionTypes.Social:
          return "SocialMenu";
      }
    }
    throw new Exception("UNHANDLED SWITCH IN SECTION!");
  }

  /// <summary>
  /// Sends one fixed event token per section to the tracker, with a separate token for null; a
  /// value the switch does not cover sends nothing.
  /// </summary>
  private void TrackEventForSectionChange(SectionTypes? targetSection)
  {
    if (targetSection == null)
    {
      MainManager.Instance.Adjust.Track("eyo73b");
    }
    else if (targetSection != null)
    {
      switch (targetSection.Value)
      {
        case SectionTypes.Achievements:
          MainManager.Instance.Adjust.Track("2e6897");
          break;
        case SectionTypes.Equipment:
          MainManager.Instance.Adjust.Track("348cba");
          break;
        case SectionTypes.InAppPurchases:
          MainManager.Instance.Adjust.Track("psjque");
          break;
        case SectionTypes.MegaBoss:
          MainManager.Instance.Adjust.Track("tzgmn8");
          break;
        case SectionTypes.Potions:
          MainManager.Instance.Adjust.Track("k5v3s8");
          break;
        case SectionTypes.Advanced:
          MainManager.Instance.Adjust.Track("3z1vco");
          break;
        case SectionTypes.Rating:
          MainManager.Instance.Adjust.Track("zczvrc");
          break;
        case SectionTypes.Armor:
          MainManager.Instance.Adjust.Track("24l3wp");
          break;
        case SectionTypes.Map:
          MainManager.Instance.Adjust.Track("vfn0xn");
          break;
        case SectionTypes.Roulette:
          MainManager.Instance.Adjust.Track("4syqoc");
          break;
        case SectionTypes.Chest:
          MainManager.Instance.Adjust.Track("ju6mbl");
          break;
        case SectionTypes.Artefacts:
          MainManager.Instance.Adjust.Track("pfhuws");
          break;
        case SectionTypes.Social:
          MainManager.Instance.Adjust.Track("d2stin");
          break;
      }
    }
  }

  /// <summary>
  /// True if the section is anywhere on the stack, including under the visible top.
  /// </summary>
  public bool GetIfSectionIsInQueue(SectionTypes section)
  {
    return sectionsCallStack.Count > 0 && sectionsCallStack.Contains(section);
  }

  public bool GetIfSectionIsShownNow(SectionTypes section)
  {
    return sectionsCallStack.Count > 0 && sectionsCallStack.Peek() == section;
  }

  public bool GetIfSectionQueueIsEmpty()
  {
    return sectionsCallStack.Count == 0;
  }

  /// <summary>
  /// Damage type picks the look: Snowball doubles the scale, Poison gives a pale green tint at 0.75
  /// alpha, and everything else stays opaque white. The text comes from the pool, is jittered up to
  /// 0.25 units in x and y, then grows, rises and fades before going back to the pool.
  /// </summary>
  public void CreateHitText(string text, bool critical, DamageTypes damageType, Vector3 position)
  {
    float scale = 1.0f;
    Color textColor = new Color(1, 1, 1, 1);
    if (damageType == DamageTypes.Snowball)
    {
      scale = 2.0f;
    }
    else if (damageType == DamageTypes.Poison)
    {
      textColor = new Color(0.75f, 1.0f, 0.6f, 0.75f);
    }

    var dynamicTextMesh = MainManager.Instance.Pool.GetNextDynamicText();
    dynamicTextMesh.SetBig(critical);
    dynamicTextMesh.TextMeshComponent.text = text;
    dynamicTextMesh.TextMeshComponent.color = textColor;

    dynamicTextMesh.transform.position = position + Vector3.right * UnityEngine.Random.Range(-0.25f, 0.25f) + Vector3.up * UnityEngine.Random.Range(-0.25f, 0.25f);
    dynamicTextMesh.transform.localScale = new Vector3(scale, scale, dynamicTextMesh.transform.localScale.z);
    // The fade waits 0.5 s and lasts 0.5 s, so it ends at 1.0 s together with the move, and the
    // text is fully transparent when it returns to the pool. Its id is the text object itself.
    DOTween.ToAlpha(() => dynamicTextMesh.TextMeshComponent.color, param => dynamicTextMesh.TextMeshComponent.color = param, 0, 0.5f).SetDelay(0.5f).SetId(dynamicTextMesh);

    // For a Snowball hit the scale grows from 2 to 3 over one second; for other hits it grows from
    // 1 to 1.5.
    dynamicTextMesh.transform.DOScale(new Vector3(scale * 1.5f, scale * 1.5f, dynamicTextMesh.transform.localScale.z), 1.0f);
    // A blendable move adds to any other movement tweens on the same transform instead of
    // overriding them; its completion returns the text to the pool.
    dynamicTextMesh.transform.DOBlendableMoveBy(Vector3.up * 3, 1.0f).OnComplete(() =>
    {
      MainManager.Instance.Pool.FinishUsingText(dynamicTextMesh);
    });

  }

  /// <summary>
  /// Scrolls are reused round-robin. Completing the reused scroll's move tween and its sequence (id
  /// = the scroll) fires the old sequence's OnComplete, which deactivates the scroll and removes it
  /// from the active list. Only then is it reactivated and added again, so it never appears in the
  /// list twice.
  /// </summary>
  public void ShowNotification(string text)
  {
    var scroll = notificationScrollsList[notificationScrollIndex];
    if (++notificationScrollIndex >= notificationScrollsList.Count)
    {
      notificationScrollIndex = 0;
    }

    DOTween.Complete(scroll.GetHashCode() + "move");
    DOTween.Complete(scroll);
    scroll.gameObject.SetActive(true);
    // Each notification starts at the bottom edge of the camera rect and slides up to
    // notificationsY in 0.1 s.
    scroll.transform.localPosition = new Vector3(scroll.transform.localPosition.x, MainManager.Instance.GlobalCameraRect.yMin, scroll.transform.localPosition.z);
    scroll.SetText(text);
    scroll.SetAlpha(1.0f);

    // Older scrolls first finish their slide-in, then move up 0.6 units from their final position,
    // so each new arrival stacks the others upward.
    foreach (var activeScroll in activeNotificationScrollsList)
    {
      DOTween.Complete(activeScroll.GetHashCode() + "move");
      activeScroll.transform.Translate(Vector3.up * 0.6f);
    }
    scroll.transform.DOMoveY(notificationsY, 0.1f).SetId(scroll.GetHashCode() + "move");

    activeNotificationScrollsList.Add(scroll);
    var notificationSequence = DOTween.Sequence();
    notificationSequence.SetId(scroll);
    // The scroll stays fully visible for 3 s, then fades out over 1 s, and is hidden 4 s after it
    // appears.
    notificationSequence.AppendInterval(3.0f);
    notificationSequence.Append(DOTween.To(scroll.SetAlpha, 1, 0, 1.0f));
    notificationSequence.OnComplete(() =>
    {
      HideNotification(scroll, notificationSequence);
    });
  }

  /// <summary>
  /// Deactivates the scroll and drops it from the active list, so later notifications no longer
  /// move it.
  /// </summary>
  private void HideNotification(ScrollWithText scroll, Sequence notificationSequence)
  {
    scroll.gameObject.SetActive(false);
    activeNotificationScrollsList.Remove(scroll);
  }
}
