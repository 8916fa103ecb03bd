/*
 * Runs the region map scene. Start checks that region data and a player save exist, fills the
 * header, collects the player's quest items and then builds the map model for the chosen region
 * and junction. Static fields keep the selection, the live instance and session flags across scene
 * loads. The static entry points (InitializeRegion, RefreshMap, the Show methods, CheckAppUnlock)
 * do their work only while an instance is registered. Start also offers a game-services
 * connection, once until the flag is reset, and shows store warnings when no overlay is open.
 * ShutdownHandler unregisters the instance, tears down the tab bar and stops the theme.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon
{
    public class RegionScene : MonoBehaviour
    {
        [SerializeField]
        private SceneModel m_sceneModel;

        [SerializeField]
        private Text m_playerName;

        [SerializeField]
        private Text m_playerDetails;

        [SerializeField]
        private Text m_regionName;

        [SerializeField]
        private Text m_starCount;

        [SerializeField]
        private RectTransform m_regionRect;

        [TextArea(2, 5)]
        [SerializeField]
        private string m_storyText;

        [SerializeField]
        private float m_storyTime;

        [SerializeField]
        private TabBarModel m_tabBar;

        [SerializeField]
        private PopupOneModel m_warningPopup;

        [SerializeField]
        private PopupTwoModel m_connectPopup;

        [SerializeField]
        private GraduationModel m_graduationModel;

        [SerializeField]
        private EndGameModel m_endGameModel;

        [SerializeField]
        private PopupWaitModel m_waitingPopup;

        [SerializeField]
        private GameObject m_legendPopup;

        /// <summary>
        /// Region to open. It is set through SetLoadRegion before the scene starts, and Start pops
        /// the scene if it is still null.
        /// </summary>
        private static RegionData    s_regionData;
        /// <summary>
        /// Set when the player picks Dismiss on the connect prompt. Nothing in this class clears
        /// it, so the prompt stays suppressed for the rest of the running session.
        /// </summary>
        private static bool          s_dismissedDisconnect;
        /// <summary>
        /// Makes Start attempt the game-services connection only on its first run after the flag
        /// was cleared. ShutdownHandler clears it only on a pop or when moving to the settings or
        /// game scene, so returning from a pushed scene such as the store does not prompt again.
        /// </summary>
        private static bool          s_gameServicesUpdated;
        /// <summary>
        /// Registered in Start only after the region and save checks pass, and cleared first thing
        /// in ShutdownHandler. Every static entry point tests it before touching instance fields.
        /// </summary>
        private static RegionScene   s_instance;

        /// <summary>
        /// Junction to start the map at, always set together with s_regionData.
        /// </summary>
        private static string        s_junctionName = string.Empty;

        /// <summary>
        /// The instantiated map prefab for the current region. InitializeRegion destroys it and
        /// replaces it on each call.
        /// </summary>
        private RegionModel      m_regionModel;
        /// <summary>
        /// Limits the store warning popup to one showing per scene instance.
        /// </summary>
        private bool             m_storeChecked;
        /// <summary>
        /// Quest items rebuilt from the save once in Start, then handed to every region model this
        /// instance creates.
        /// </summary>
        private List<QuestItem>  m_questItems = new List<QuestItem>();

        public static RegionData data
        {
            get { return s_regionData; }
        }

        /// <summary>
        /// Also called from InitializeRegion, so the statics always match the region being shown
        /// and a later reload of the scene reopens it.
        /// </summary>
        public static void SetLoadRegion(RegionData regionData, string junctionName)
        {
            s_regionData = regionData;
            s_junctionName = junctionName;
        }

        private void Awake()
        {
            // Hooks ShutdownHandler into the scene model, which passes it the stack mode and the
            // next scene name.
            m_sceneModel.Initialize(ShutdownHandler);
        }

        private void Start()
        {
            // Without a region there is nothing to build, so the scene is popped and Start ends
            // before registering the instance.
            if (s_regionData == null)
            {
                Debug.LogError("MapScene region data missing");
                InterfaceStack.PopScene();
                return;
            }

            PlayerSave playerSave = Master.instance.GetPlayerSave();
            if (playerSave == null)
            {
                Debug.LogError("MapScene save data missing");
                InterfaceStack.PopScene();
                return;
            }

            m_playerName.text = playerSave.playerName;
            LineageData lineage = LineageData.GetLineage(playerSave.lineage);
            VocationData vocation = VocationData.GetVocation(playerSave.vocation);
            // Gives for example "Lvl:5 " followed by the lineage display text and the vocation
            // display text.
            m_playerDetails.text = "Lvl:" + playerSave.CalculateLevel() + " " + lineage.characteristic.display + " " + vocation.characteristic.display;

            // Every saved plunder is rebuilt just to find the quest items; all other kinds are
            // dropped here.
            foreach(PlunderSave ps in playerSave.plunders)
            {
                Plunder plunder = Plunder.GetBySave(ps);
                if (plunder is QuestItem)
                {
                    m_questItems.Add(plunder as QuestItem);
                }
            }

            // Must come before InitializeRegion, which refuses to run while no instance is
            // registered.
            s_instance = this;
            InitializeRegion(s_regionData, s_junctionName);

            if (!s_gameServicesUpdated)
            {
                s_gameServicesUpdated = true;
                if (Master.instance.gameServicesEnabled)
                {
                    ConnectGameServices();
                }
            }

            // Runs after the map exists. It may be skipped here if an overlay is open; the
            // graduation and induction handlers call it again later.
            CheckStoreWarnings();

            if (Master.instance.shouldShowNativeRating)
            {
                Master.instance.ShowNativeRating();
            }
        }

        /// <summary>
        /// Can be called while the scene is live to switch to another region or junction without
        /// reloading. It records the selection, saves it as the last map and writes the game save,
        /// updates the header, swaps the map model and reinitializes the tab bar. With no instance
        /// it logs and returns before saving anything.
        /// </summary>
        public static void InitializeRegion(RegionData region, string junction)
        {
            if (s_instance == null)
            {
                Debug.LogError("RegionScene instance empty");
                return;
            }

            SetLoadRegion(region, junction);

            Master.instance.SetLastMapSave(region, junction);
            Master.instance.WriteGameSave();

            s_instance.m_regionName.text = region.displayName;

            int stars = Master.instance.GetTotalStars();
            // The star total is always shown against a fixed 135.
            s_instance.m_starCount.text = stars + "/" + 135;

            if (s_instance.m_regionModel != null)
            {
                // DestroyImmediate removes the old map now rather than at the end of the frame, so
                // two map models never coexist in the region rect.
                DestroyImmediate(s_instance.m_regionModel.gameObject);
            }

            s_instance.m_regionModel = Instantiate(region.mapModel);

            // The model gets the layout rect, the region, the start junction and the quest items
            // gathered in Start.
            s_instance.m_regionModel.Initialize(s_instance.m_regionRect, region, junction, s_instance.m_questItems);

            s_instance.m_tabBar.Initialize();
        }

        /// <summary>
        /// Clearing the instance first makes any static call made during teardown a logged no-op.
        /// </summary>
        private void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
        {
            s_instance = null;

            m_tabBar.Uninitialize();

            // Leaving by a pop also clears the game arena; a push keeps it for the return trip.
            if (mode == InterfaceStack.StackMode.POP)
            {
                GameScene.ClearArena();
            }

            if ((mode == InterfaceStack.StackMode.POP) ||
                (nextScene == Master.instance.settingScene) ||
                (nextScene == Master.instance.gameScene))
            {
                s_gameServicesUpdated = false;
            }

            Master.instance.StopTheme();
        }

        /// <summary>
        /// Plays the current region model's theme. It logs an error instead when the scene is not
        /// live.
        /// </summary>
        public static void MapTabOpened()
        {
            if (s_instance != null)
            {
                Master.instance.PlayTheme(s_instance.m_regionModel.themeClip);
            }
            else
            {
                Debug.LogError("RegionScene inactive for map open");
            }
        }

        /// <summary>
        /// Asks the region model to redraw its junction views, for example after progress changes.
        /// </summary>
        public static void RefreshMap()
        {
            if (s_instance != null)
            {
                s_instance.m_regionModel.RefreshJunctionViews();
            }
            else
            {
                Debug.LogError("RegionScene inactive for refresh");
            }
        }

        /// <summary>
        /// GraduatedHandler runs when the graduation view finishes; it restores the theme and
        /// retries the store warnings.
        /// </summary>
        public static void ShowGraduation()
        {
            if (s_instance != null)
            {
                s_instance.m_graduationModel.Open(s_instance.GraduatedHandler);
            }
        }

        /// <summary>
        /// False whenever no instance is registered, so callers can poll it safely from any scene.
        /// </summary>
        public static bool ShowingGraduation()
        {
            return (s_instance != null) && (s_instance.m_graduationModel.isActiveAndEnabled);
        }

        public static void ShowInduction()
        {
            if (s_instance != null)
            {
                // Passes the serialized story text and display time; InductedHandler runs when the
                // view finishes.
                s_instance.m_endGameModel.Open(s_instance.m_storyText, s_instance.m_storyTime, s_instance.InductedHandler);
            }
        }

        public static bool ShowingInduction()
        {
            return (s_instance != null) && (s_instance.m_endGameModel.isActiveAndEnabled);
        }

        /// <summary>
        /// An information popup with no action handler; its only button closes it.
        /// </summary>
        public static void ShowFinishLessons()
        {
            if (s_instance != null)
            {
                s_instance.m_warningPopup.Open(
                    "Finish Lessons", 
                    "Complete prior dungeons with at least one star to access this one.\n\nDefeat all monsters and exit, saving progress, for a star.",                     
                    null,
                    Color.green,
                    "Continue",
                    PopupModel.Close.YES);
            }
        }

        /// <summary>
        /// Returns true at once when the app is unlocked. Otherwise it returns false and, while the
        /// scene is live, explains why. If billing is not ready it shows an unavailable message. If
        /// billing is ready it shows the price with a Purchase button that starts OnPurchaseUnlock.
        /// With no instance it returns false without a popup.
        /// </summary>
        public static bool CheckAppUnlock()
        {
            if (Master.instance.appUnlocked)
            {
                return true;
            }

            if (s_instance != null)
            {
                if (!Master.instance.billingReady)
                {
                    s_instance.m_warningPopup.Open(
                        "Unlock App",
                        "Purchase of the full version unlock is currently unavailable. Please try again later.",
                        null,
                        Color.green,
                        "Continue",
                        PopupModel.Close.YES);
                }
                else
                {
                    s_instance.m_warningPopup.Open(
                        "Unlock App",
                        "You must purchase a one time full version unlock for " + Master.instance.appUnlockPrice + " to continue your travels.",
                        s_instance.OnPurchaseUnlock,
                        Color.green,
                        "Purchase",
                        PopupModel.Close.YES);
                }
            }
            return false;
        }

        public void ButtonShowLegend()
        {
            m_legendPopup.SetActive(true);
        }

        public void ButtonCloseLegend()
        {
            m_legendPopup.SetActive(false);
        }


        // game services methods

        private void ConnectGameServices()
        {
            // Already connected goes straight to the success path, which pushes updates to the
            // game services.
            if (Master.instance.gameServicesConnected)
            {
                ConnectResult(Master.ConnectResult.SUCCESS);
                return;
            }

            // Respects an earlier Dismiss choice so the prompt is not repeated this session.
            if (s_dismissedDisconnect)
            {
                Debug.LogWarning("Disconnect ignored due to user dismissal");
                return;
            }

            // Connect starts a connection attempt; Dismiss sets the session-long suppression flag.
            m_connectPopup.Open(
                "Disconnected!",
                "Do you wish to try connecting to update leaderboards and achievements?\nChoose Dismiss to ignore this warning this session.",
                ConnectAccepted,
                Color.green,
                "Connect",
                PopupModel.Close.YES,
                ConnectDismissed,
                Color.red,
                "Dismiss",
                PopupModel.Close.YES);
        }

        private void ConnectAccepted()
        {
            // ConnectResult is passed as the callback, so the outcome is handled there.
            Master.instance.StartGameServiceConnection(ConnectResult);
        }

        private void ConnectDismissed()
        {
            s_dismissedDisconnect = true;
        }

        /// <summary>
        /// Failure only informs the player. s_gameServicesUpdated is already set, so no retry
        /// happens until ShutdownHandler clears it.
        /// </summary>
        private void ConnectResult(Master.ConnectResult result)
        {
            if (result == Master.ConnectResult.SUCCESS)
            {
                Master.instance.UpdateGameServices();
            }
            else
            {
                m_warningPopup.Open(
                    "Connect failed!",
                    "A connection could not be made. Leaderboards and achievements updates will be tried again later.",
                    null,                        
                    Color.green,
                    "OK",
                    PopupModel.Close.YES);
            }
        }


        // store warnings methods

        private void CheckStoreWarnings()
        {
            // The overlay check runs before m_storeChecked is set, so a check skipped here is
            // still available to a later call.
            if (InterfaceStack.overlayCount > 0)
            {
                return; // only check when going back.
            }

            if (m_storeChecked)
            {
                return;
            }
            m_storeChecked = true;

            // By default the popup has a cancel path whose handler does nothing, so declining just
            // closes it.
            PopupModel.Handler warningHandler = WarningCancelled;
            PopupModel.Close warningClose = PopupModel.Close.YES;

            string warningTitle = string.Empty;
            string warningText = string.Empty;

            bool tooMany;
            bool noPotions;
            bool potions;
            bool repair;
            if (CheckWarnings(out tooMany, out noPotions, out potions, out repair))
            {
                warningTitle = "Warning!";

                if (tooMany)
                {
                    // Too many items is treated as mandatory. The cancel handler is dropped and
                    // its close mode set to NO, unlike the other warnings.
                    warningTitle = "Too Many Items!";
                    warningText = "You have more than " + Inventory.SLOT_MAXIMUM + " of at least one item type. You must sell extras at the store.";

                    warningHandler = null;
                    warningClose = PopupModel.Close.NO;
                }
                else
                {
                    // With both flags set the text reads "...your minimum potion and maximum
                    // degradation limit...".
                    if (potions || repair)
                    {
                        string attentionText = string.Empty;
                        if (potions)
                        {
                            attentionText += "minimum potion";
                        }
                        if (repair)
                        {
                            if (potions)
                            {
                                attentionText += " and ";
                            }
                            attentionText += "maximum degradation";
                        }

                        warningText = "You have exceeded your " + attentionText + " limit. Do you wish to go to the store?";
                    }
                    else
                    {
                        if (noPotions)
                        {
                            warningText = "You have zero potions. It is recommended you go to the store?";
                        }
                        else
                        {
                            Debug.LogError("Warning triggered without potion or repair set");
                        }
                    }
                }
            }

            // The popup opens only when both a title and a text were produced. When CheckWarnings
            // returns false, both stay empty and nothing is shown.
            if (!string.IsNullOrEmpty(warningTitle) && !string.IsNullOrEmpty(warningText))
            {
                // Go To Store pushes the store scene; the second handler and close mode come from
                // the branch above.
                m_warningPopup.Open(warningTitle, warningText, GoToStore, Color.green, "Go To Store", PopupModel.Close.YES, warningHandler, warningClose);
            }
        }

        /// <summary>
        /// Static, so it also works when no region scene is live. It walks every saved plunder.
        /// Potions and treasure are summed into fresh empty containers, degradable gadgets below
        /// the repair setting are flagged, and items are counted per slot kind. It returns true
        /// when too many items, low potions or repair is flagged. zeroPotions is reported without
        /// affecting the return value.
        /// </summary>
        public static bool CheckWarnings(out bool warnTooMany, out bool zeroPotions, out bool warnPotions, out bool warnRepair)
        {
            bool result = false;

            PlayerSave playerSave = Master.instance.GetPlayerSave();
            int minPotions = Master.instance.GetGameSetting(GameSave.Setting.WARN_POTIONS);
            int minRepair = Master.instance.GetGameSetting(GameSave.Setting.WARN_REPAIR);

            // Every out parameter must be assigned before any return, including the early return
            // for a missing save.
            warnRepair = warnPotions = zeroPotions = warnTooMany = false;

            if (playerSave == null)
            {
                return result;
            }

            // Fresh containers built from Master's empty potion and treasure templates act as
            // running totals, so the save's separate stacks are combined.
            Potion inventoryPotion = Plunder.GetByData(Master.instance.emptyPotion) as Potion;
            Treasure inventoryTreasure = Plunder.GetByData(Master.instance.emptyTreasure) as Treasure;

            Dictionary<SlotData.Kind, int> typeCounts = new Dictionary<SlotData.Kind, int>();

            foreach (PlunderSave plunderSave in playerSave.plunders)
            {
                Plunder plunder = Plunder.GetBySave(plunderSave);

                if (plunder is Potion)
                {
                    inventoryPotion.Add(plunder as Potion);
                }
                else if (plunder is Treasure)
                {
                    inventoryTreasure.Add(plunder as Treasure);
                }
                else if (plunder is Gadget)
                {
                    Gadget g = plunder as Gadget;
                    // Condition is compared with the WARN_REPAIR game setting; a gadget that
                    // cannot degrade never triggers it.
                    if (g.canDegrade && (g.condition < minRepair))
                    {
                        warnRepair = result = true;
                    }
                }

                // A save that rebuilds to null is skipped for slot counting.
                if (plunder != null)
                {
                    SlotData.Kind slot = plunder.slotInterface.slot;
                    if (slot == SlotData.Kind.NONE)
                    {
                        // A NONE slot is expected only for treasure; anything else is logged as an
                        // error and not counted.
                        if (!(plunder is Treasure))
                        {
                            Debug.LogError("Warning plunder slot NONE: " + plunder.name);
                        }
                    }
                    else if (slot != SlotData.Kind.QUEST_ITEM)
                    {
                        PlunderData.Origin origin = plunder.slotInterface.slotOrigin;
                        // Quest and mission items, like quest-item slots above, never count toward
                        // the per-kind limit.
                        if (!((origin == PlunderData.Origin.QUEST) || (origin == PlunderData.Origin.MISSION)))
                        {
                            if (typeCounts.ContainsKey(slot))
                            {
                                // The first item of a kind records 1, and each later one is
                                // pre-incremented. The flag trips on the item that takes the count
                                // past Inventory.SLOT_MAXIMUM, that is, holding SLOT_MAXIMUM + 1
                                // of one kind.
                                if (++typeCounts[slot] > Inventory.SLOT_MAXIMUM)
                                {
                                    warnTooMany = result = true;
                                }
                            }
                            else
                            {
                                typeCounts.Add(slot, 1);
                            }
                        }
                    }
                }
            }

            // The summed potion is raised to Master's minimumPotions before the warning check.
            // With a minimum of 3 and a save holding 1 use, the comparison below sees 3 uses.
            int maxPotions = Master.instance.minimumPotions;
            if (inventoryPotion.uses < maxPotions)
            {
                inventoryPotion.Add(maxPotions - inventoryPotion.uses);
            }

            // Compared with the player's WARN_POTIONS setting. If this flag is set, zeroPotions
            // cannot also be set.
            if (inventoryPotion.uses < minPotions)
            {
                warnPotions = result = true;
            }
            else
            {
                if ((inventoryPotion.uses < 1) && (inventoryTreasure.convertedGold > 0))
                {
                    zeroPotions = true;
                    // do not flag result - don't complain if they aren't shopping.
                }
            }

            return result;
        }

        /// <summary>
        /// Does nothing; it serves as the cancel handler so declining a store warning only closes
        /// the popup.
        /// </summary>
        private void WarningCancelled()
        {

        }

        /// <summary>
        /// A push rather than a replace, so this scene stays underneath. ShutdownHandler then keeps
        /// the game-services flag, and Start runs its checks again on return.
        /// </summary>
        public void GoToStore() 
        {
            InterfaceStack.PushScene(Master.instance.storeScene);
        }

        /// <summary>
        /// Restores the region theme after the graduation view. It also retries the store warnings
        /// that Start skips while an overlay is open; m_storeChecked prevents a second popup.
        /// </summary>
        private void GraduatedHandler()
        {
            Master.instance.PlayTheme(m_regionModel.themeClip);
            CheckStoreWarnings();
        }

        /// <summary>
        /// Same follow-up as GraduatedHandler, used after the induction view closes.
        /// </summary>
        private void InductedHandler()
        {
            Master.instance.PlayTheme(m_regionModel.themeClip);
            CheckStoreWarnings();
        }

        private void OnPurchaseUnlock()
        {
            // The waiting popup stays up until OnPurchaseUnlockResult closes it.
            m_waitingPopup.Open("Purchasing the full version unlock, allowing travel beyond the academy map.", "Purchase in progress...");
            Master.instance.PurchaseUnlockApp(OnPurchaseUnlockResult);
        }

        private void OnPurchaseUnlockResult(Master.PurchaseResult result)
        {
            // Closed before either result popup, so the two popups are never open together.
            m_waitingPopup.Close();

            if (result == Master.PurchaseResult.SUCCESS)
            {
                m_warningPopup.Open(
                    "Unlock App",
                    "You have unlocked the full version and may travel now.",
                    null,
                    Color.green,
                    "Continue",
                    PopupModel.Close.YES);
            }
            else
            {
                m_warningPopup.Open(
                    "Unlock App",
                    "Your purchase could not be completed. Please try again later.",
                    null,
                    Color.red,
                    "Continue",
                    PopupModel.Close.YES);
            }
        }

    }
}
