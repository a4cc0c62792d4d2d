/*
 * Builds and drives an equipment shop screen with two tabbed sections, swords and rings, each a
 * scrollable list of reusable item views. Init must run first: it finds the tab buttons, scroll
 * areas and content containers under this transform, lays everything out against the global camera
 * rect, and fills a fixed pool of inactive item views per section. The PostInit methods then bind
 * pool entries to data keys, activate the ones to show and size each scroll area's content to the
 * visible rows. SetCurrentSection switches tabs and the remaining setters update timer text,
 * refresh button and scroll positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ScottGarland;

public class UIEquipmentSection : MonoBehaviour
    {
        /// <summary>
        /// Sword views made once in Init, MaxFreeSlots + MaxAdditionalSlotsToBuy of them, reused by
        /// every later PostInitSwordItems call.
        /// </summary>
        public List<EquipmentItem> SwordItemsPoolList { get; private set; }

        /// <summary>
        /// Ring views made once in Init, one per entry RingsDataDictionary held at that moment.
        /// </summary>
        public List<EquipmentItem> RingItemsPoolList { get; private set; }

        /// <summary>
        /// Rebuilt on each PostInitSwordItems, mapping each in-stock key to the pool view bound to
        /// it.
        /// </summary>
        public Dictionary<string, EquipmentItem> SwordItemsDictionary { get; private set; }

        public Dictionary<string, EquipmentItem> RingItemsDictionary { get; private set; }

        public Dictionary<Constants.Gameplay.EquipmentTypes, ToggleButton> SectionToggleButtonsDictionary { get; private set; }

        /// <summary>
        /// Keyed like SectionToggleButtonsDictionary; SetCurrentSection shows only the current
        /// section's scroll area.
        /// </summary>
        Dictionary<Constants.Gameplay.EquipmentTypes, tk2dUIScrollableArea> sectionScrollbarsDictionary;

        /// <summary>
        /// The "Content" child of each scroll area, which is the parent of that section's pooled
        /// item views.
        /// </summary>
        Dictionary<Constants.Gameplay.EquipmentTypes, GameObject> sectionContainersDictionary;

        [SerializeField]
        BoxCollider tapBlocker;

        [SerializeField]
        ScrollWithText shopUpdateTimerScroll;

        [SerializeField]
        tk2dUIItem closeButton;

        public tk2dUIItem CloseButton
        {
            get { return closeButton; }
        }

        [SerializeField]
        EquipmentSectionPanels infoPanels;

        public EquipmentSectionPanels InfoPanels
        {
            get { return infoPanels; }
        }

        [SerializeField]
        tk2dUIItem instantRefreshButton;

        public tk2dUIItem InstantRefreshButton
        {
            get { return instantRefreshButton; }
        }

        [SerializeField]
        tk2dSprite instantRefreshButtonSprite;

        [SerializeField]
        tk2dSprite instantRefreshButtonCostSprite;

        [SerializeField]
        tk2dTextMesh instantRefreshButtonCostText;

        [SerializeField]
        ScrollWithText instantRefreshButtonTextScroll;

        [SerializeField]
        tk2dTiledSprite tabsBorderSprite;

        Constants.Gameplay.EquipmentTypes currentEquipmentSection;

        public Constants.Gameplay.EquipmentTypes CurrentEquipmentSection
        {
            get { return currentEquipmentSection; }
        }

        /// <summary>
        /// Needs Init first, because the dictionaries it reads are created there.
        /// </summary>
        public void SetCurrentSection(Constants.Gameplay.EquipmentTypes newSection, bool ringsAvailable)
        {
            currentEquipmentSection = newSection;

            // Each tab's visual state and its scroll area are updated together, so exactly one
            // section's list stays visible.
            foreach (var item in SectionToggleButtonsDictionary)
            {
                switch (item.Key)
                {
                    case Constants.Gameplay.EquipmentTypes.Swords:
                        item.Value.State = (item.Key == currentEquipmentSection) ? ToggleButton.States.Active : ToggleButton.States.Unactive;
                        break;

                    // The rings tab shows Locked instead of Unactive when rings are unavailable,
                    // but an active rings section still shows Active.
                    case Constants.Gameplay.EquipmentTypes.Rings:

                        if (item.Key == currentEquipmentSection)
                            item.Value.State = ToggleButton.States.Active;
                        else
                        {
                            if (ringsAvailable)
                                item.Value.State = ToggleButton.States.Unactive;
                            else
                                item.Value.State = ToggleButton.States.Locked;
                        }

                        break;

                    // Init only adds Swords and Rings, so any other key here means the dictionary
                    // was filled elsewhere.
                    default:
                        throw new Exception("Armor is not here anymore");
                }

                sectionScrollbarsDictionary[item.Key].gameObject.SetActive(item.Key == currentEquipmentSection);
            }

            infoPanels.SetRingEnabled(ringsAvailable);
        }

       /// <summary>
       /// Must run before every other public method; the dictionaries, pools and layout are all
       /// created here, and it reads the camera rect, balance data and ring data from MainManager
       /// at call time.
       /// </summary>
       public void Init(Func<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger> getActualDamageMethod)
        {
            SectionToggleButtonsDictionary = new Dictionary<Constants.Gameplay.EquipmentTypes, ToggleButton>();
            SectionToggleButtonsDictionary.Add(Constants.Gameplay.EquipmentTypes.Swords, transform.Find("SwordItemsToggleButton").GetComponent<ToggleButton>());
            SectionToggleButtonsDictionary.Add(Constants.Gameplay.EquipmentTypes.Rings, transform.Find("RingItemsToggleButton").GetComponent<ToggleButton>());

            sectionScrollbarsDictionary = new Dictionary<Constants.Gameplay.EquipmentTypes, tk2dUIScrollableArea>();
            sectionScrollbarsDictionary.Add(Constants.Gameplay.EquipmentTypes.Swords, transform.Find("SwordItemsScrollableArea").GetComponent<tk2dUIScrollableArea>());
            sectionScrollbarsDictionary.Add(Constants.Gameplay.EquipmentTypes.Rings, transform.Find("RingItemsScrollableArea").GetComponent<tk2dUIScrollableArea>());

            sectionContainersDictionary = new Dictionary<Constants.Gameplay.EquipmentTypes, GameObject>();
            sectionContainersDictionary.Add(Constants.Gameplay.EquipmentTypes.Swords, transform.Find("SwordItemsScrollableArea/Content").gameObject);
            sectionContainersDictionary.Add(Constants.Gameplay.EquipmentTypes.Rings, transform.Find("RingItemsScrollableArea/Content").gameObject);

            // Puts the section at the world origin while keeping its depth, so the camera-rect
            // coordinates used below line up with local space.
            transform.position = new Vector3(0f, 0f, transform.position.z);
            // Stretches the tap blocker over the whole camera rect, keeping its depth.
            tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, tapBlocker.size.z);
            // Places the close button in the top-right corner, inset by its own half-size plus the
            // UI screen offset.
            closeButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - closeButton.GetComponent<Collider>().bounds.extents.x - Constants.UI.UIScreenOffset, MainManager.Instance.GlobalCameraRect.yMax - closeButton.GetComponent<Collider>().bounds.extents.y - Constants.UI.UIScreenOffset, closeButton.transform.position.z);

            int sectionId = 0;
            foreach (var toggle in SectionToggleButtonsDictionary)
            {
                toggle.Value.Init();
                toggle.Value.AssociatedData = toggle.Key;

                // Tabs start at the left camera edge and each next one moves right by three
                // quarters of a tab width, so neighbours overlap by a quarter; with a width of 4,
                // centres land at xMin+2 and xMin+5. Order follows the dictionary's enumeration.
                toggle.Value.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + toggle.Value.GetBounds().extents.x + sectionId * (toggle.Value.GetBounds().size.x * 0.75f), -0.1f, toggle.Value.transform.localPosition.z);
                sectionId++;
            }

            // The border runs along the bottom edge of the swords tab.
            tabsBorderSprite.transform.localPosition = new Vector3(0f, SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Swords].transform.localPosition.y - SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Swords].GetBounds().extents.y, tabsBorderSprite.transform.localPosition.z);
            // The tiled sprite width is the camera width times 100, rounded up; its height is
            // kept.
            tabsBorderSprite.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100), tabsBorderSprite.dimensions.y);          

            SwordItemsPoolList = new List<EquipmentItem>();

            // One view per possible slot, free plus purchasable, so PostInitSwordItems never needs
            // to create views.
            for (var i = 0; i < MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MaxFreeSlots + MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MaxAdditionalSlotsToBuy; i++)
            {
                var newSwordItemGO = (GameObject)Instantiate(MainManager.Instance.EquipmentItemPrefab);
                var newSwordItemScript = newSwordItemGO.GetComponent<EquipmentItem>();

                
                newSwordItemScript.Init();

                newSwordItemScript.transform.SetParent(sectionContainersDictionary[Constants.Gameplay.EquipmentTypes.Swords].transform, false);
                // Rows stack downward from the tab's bottom edge: row 0 has its top touching the
                // tab, and each next row is 2.68 lower. The same 2.68 sets ContentLength in
                // PostInitSwordItems, so the two must stay equal.
                newSwordItemScript.transform.localPosition = new Vector3(0f,
                    SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Swords].transform.localPosition.y -
                    SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Swords].GetBounds().extents.y - newSwordItemScript.GetBounds().extents.y - i * 2.68f,
                    newSwordItemScript.transform.localPosition.z);
               
                // Views start hidden; PostInitSwordItems decides which to show.
                newSwordItemGO.SetActive(false);
                SwordItemsPoolList.Add(newSwordItemScript);
            }

            var swordTopMask = transform.Find("SwordItemsScrollableArea/Masks/TopMask").GetComponent<tk2dUIMask>();
            
            // The top mask spans from the tab's bottom edge up to the top of the camera, hiding
            // rows scrolled above the list.
            swordTopMask.transform.localPosition = new Vector3(swordTopMask.transform.localPosition.x, SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Swords].transform.localPosition.y - SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Swords].GetBounds().extents.y, swordTopMask.transform.localPosition.z);
            swordTopMask.size = new Vector2(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.yMax - swordTopMask.transform.localPosition.y);
            swordTopMask.Build();
            // The visible list height runs from the tab's bottom edge down to the bottom of the
            // camera.
            sectionScrollbarsDictionary[Constants.Gameplay.EquipmentTypes.Swords].VisibleAreaLength = SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Swords].transform.localPosition.y - SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Swords].GetBounds().extents.y - MainManager.Instance.GlobalCameraRect.yMin;

            var swordsScrollbarCollider = sectionScrollbarsDictionary[Constants.Gameplay.EquipmentTypes.Swords].GetComponent<Collider>() as BoxCollider;
            // The touch collider matches that visible area; its center is placed at yMin plus half
            // its height, so it covers yMin up to the tab's bottom edge.
            swordsScrollbarCollider.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, sectionScrollbarsDictionary[Constants.Gameplay.EquipmentTypes.Swords].VisibleAreaLength);
            swordsScrollbarCollider.center = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin + swordsScrollbarCollider.size.y / 2f, 0f);

            RingItemsPoolList = new List<EquipmentItem>();

            // The pool size is fixed here, so PostInitRingItems expects RingsDataDictionary to
            // have no more entries than it had at this point.
            for (var i = 0; i < MainManager.Instance.RingsDataDictionary.Count; i++)
            {
                var newRingItemGO = (GameObject)Instantiate(MainManager.Instance.EquipmentItemPrefab);
                var newRingItemScript = newRingItemGO.GetComponent<EquipmentItem>();

                newRingItemScript.Init();

                newRingItemScript.transform.SetParent(sectionContainersDictionary[Constants.Gameplay.EquipmentTypes.Rings].transform, false);
                // Same row layout as the swords list, measured from the rings tab.
                newRingItemScript.transform.localPosition = new Vector3(0f,
                    SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Rings].transform.localPosition.y -
                    SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Rings].GetBounds().extents.y - newRingItemScript.GetBounds().extents.y - i * 2.68f,
                    newRingItemScript.transform.localPosition.z);

                newRingItemGO.SetActive(false);
                RingItemsPoolList.Add(newRingItemScript);
            }

            var ringsTopMask = transform.Find("RingItemsScrollableArea/Masks/TopMask").GetComponent<tk2dUIMask>();

            // Same mask and scroll-area sizing as the swords section, measured from the rings tab.
            ringsTopMask.transform.localPosition = new Vector3(ringsTopMask.transform.localPosition.x, SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Rings].transform.localPosition.y - SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Rings].GetBounds().extents.y, ringsTopMask.transform.localPosition.z);
            ringsTopMask.size = new Vector2(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.yMax - ringsTopMask.transform.localPosition.y);
            ringsTopMask.Build();
            sectionScrollbarsDictionary[Constants.Gameplay.EquipmentTypes.Rings].VisibleAreaLength = SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Rings].transform.localPosition.y - SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Rings].GetBounds().extents.y - MainManager.Instance.GlobalCameraRect.yMin;

            var ringsScrollbarCollider = sectionScrollbarsDictionary[Constants.Gameplay.EquipmentTypes.Rings].GetComponent<Collider>() as BoxCollider;
            ringsScrollbarCollider.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, sectionScrollbarsDictionary[Constants.Gameplay.EquipmentTypes.Rings].VisibleAreaLength);
            ringsScrollbarCollider.center = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin + ringsScrollbarCollider.size.y / 2f, 0f);


            infoPanels.Init(getActualDamageMethod, SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Swords]);

            // The cost text sits half a coin-sprite width right of center, and the sprite is then
            // placed just left of the text's estimated bounds, so the pair stays together for any
            // text length.
            instantRefreshButtonCostText.text = 20.ToString();
            instantRefreshButtonCostText.transform.localPosition = new Vector3(instantRefreshButtonCostSprite.GetBounds().extents.x, instantRefreshButtonCostText.transform.localPosition.y, instantRefreshButtonCostText.transform.localPosition.z);
            instantRefreshButtonCostSprite.transform.localPosition = new Vector3(instantRefreshButtonCostText.transform.localPosition.x - instantRefreshButtonCostText.GetEstimatedMeshBoundsForString(instantRefreshButtonCostText.text).extents.x - instantRefreshButtonCostSprite.GetBounds().extents.x, instantRefreshButtonCostSprite.transform.localPosition.y, instantRefreshButtonCostSprite.transform.localPosition.z);

            

            // The text scroll is optional, so the localized label is only set when one is
            // assigned.
            if (instantRefreshButtonTextScroll != null)
                instantRefreshButtonTextScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NewSwordsNow));
        }

        /// <summary>
        /// Unity stops a component's coroutines when its GameObject is deactivated, so each enable
        /// starts one fresh ambient loop.
        /// </summary>
        void OnEnable()
        {
            StartCoroutine(AmbientSoundsCoroutine());
        }

        /// <summary>
        /// Waits 4–6 seconds, then repeatedly plays one of three ambient sounds chosen at random
        /// and waits 15–30 seconds.
        /// </summary>
        IEnumerator AmbientSoundsCoroutine()
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(4f, 6f));

            while (true)
            {
                // The integer Random.Range excludes its maximum, so this yields 1, 2 or 3 and
                // every case is covered.
                switch (UnityEngine.Random.Range(1, 4))
                {
                    case 1:
                        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.EquipmentAmbient1);
                        break;
                    case 2:
                        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.EquipmentAmbient2);
                        break;
                    case 3:
                        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.EquipmentAmbient3);
                        break;
                }

                yield return new WaitForSeconds(UnityEngine.Random.Range(15f, 30f));
            }
        }

        /// <summary>
        /// Binds pool views to stock entries in enumeration order, giving slots numbered from 1.
        /// The stock dictionary must have no more entries than SwordItemsPoolList, which is indexed
        /// by counter.
        /// </summary>
        public void PostInitSwordItems(int unlockedSwordSlots, Dictionary<string, EquipmentData> swordsPackInStockDictionary)
        {
            var counter = 0;
            var visibleSlots = 0;
            SwordItemsDictionary = new Dictionary<string, EquipmentItem>();

            foreach (var item in swordsPackInStockDictionary)
            {
                var swordItem = SwordItemsPoolList[counter];
                swordItem.SectionType = Constants.Gameplay.EquipmentTypes.Swords;

                swordItem.SlotNumber = counter + 1;
                // With F = MaxFreeSlots and A = MaxAdditionalSlotsToBuy: below F unlocked, only
                // slots up to the unlocked count show; from F to F+A unlocked, one more slot shows
                // as well. With F=3 and A=2, 2 unlocked shows slots 1–2 and 3 unlocked shows 1–4.
                // Above F+A, no slot shows.
                if (unlockedSwordSlots < MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MaxFreeSlots && swordItem.SlotNumber <= unlockedSwordSlots ||
                    unlockedSwordSlots >= MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MaxFreeSlots && unlockedSwordSlots <= MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MaxFreeSlots
                    + MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MaxAdditionalSlotsToBuy && swordItem.SlotNumber <= unlockedSwordSlots + 1)
                {
                    swordItem.gameObject.SetActive(true);
                    visibleSlots++;
                }
                else
                    swordItem.gameObject.SetActive(false);

                // Keys must be unique; the dictionary comes from another dictionary's keys, so Add
                // cannot hit a duplicate.
                SwordItemsDictionary.Add(item.Key, swordItem);
                
                counter++;
            }

            // Hides pool views left over when the stock has fewer entries than the pool.
            for (var i = counter; i < SwordItemsPoolList.Count; i++)
            {
                SwordItemsPoolList[i].gameObject.SetActive(false);
            }

            // Only shown rows count, at the 2.68 row height used in Init; 4 visible slots give a
            // content length of 10.72.
            sectionScrollbarsDictionary[Constants.Gameplay.EquipmentTypes.Swords].ContentLength = visibleSlots * 2.68f;
        }

        /// <summary>
        /// Shows one view per ring entry, with no locking by slot, and keys RingItemsDictionary by
        /// the same keys as RingsDataDictionary.
        /// </summary>
        public void PostInitRingItems()
        {
            var counter = 0;
            RingItemsDictionary = new Dictionary<string, EquipmentItem>();

            foreach (var item in MainManager.Instance.RingsDataDictionary)
            {
                var ringItem = RingItemsPoolList[counter];
                ringItem.gameObject.SetActive(true);
                ringItem.SectionType = Constants.Gameplay.EquipmentTypes.Rings;

                ringItem.SlotNumber = counter + 1;

                RingItemsDictionary.Add(item.Key, ringItem);

                counter++;

            }


            for (var i = counter; i < RingItemsPoolList.Count; i++)
            {
                RingItemsPoolList[i].gameObject.SetActive(false);
            }

            // Content length is every ring row at 2.68 each, so 3 rings give 8.04.
            sectionScrollbarsDictionary[Constants.Gameplay.EquipmentTypes.Rings].ContentLength = counter * 2.68f;
        }

        /// <summary>
        /// Sets every section's scroll position back to 0.
        /// </summary>
        public void ResetScrollbarValues()
        {
            foreach (var sectionScrollbarScript in sectionScrollbarsDictionary)
            {
                sectionScrollbarScript.Value.Value = 0f;
            }
        }

        public void SetCriticalDamageText(BigInteger criticalMultipler, BigInteger criticalChance)
        {
        }

        /// <summary>
        /// Hours is the TimeSpan hours component, so whole days are not shown: 26 hours left
        /// displays as 02:00:00. Each part is padded to two digits.
        /// </summary>
        public void SetShopUpdateTimerText(TimeSpan timeLeft)
        {
            shopUpdateTimerScroll.SetText(
                MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NewStuffIn) + "\n" +
                timeLeft.Hours.ToString("00") + ":" +
                timeLeft.Minutes.ToString("00") + ":" +
                timeLeft.Seconds.ToString("00"));
        }

        /// <summary>
        /// Hiding the GameObject removes both the button and its input.
        /// </summary>
        public void SetInstantRefreshAvailable(bool available)
        {
            instantRefreshButton.gameObject.SetActive(available);
        }
    }
