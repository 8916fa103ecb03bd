using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;
using FunTileCore;
using FunSound;

/// <summary>
/// Primary game scene controller.
/// </summary>
namespace Dungeon
{
    /// <summary>
    /// Game scene sub-objects.
    /// </summary>
    public class GameScene : MonoBehaviour
    {
        /// <summary>
        /// Colors used to display tiles on the minimap.
        /// </summary>
        public static Color MINIMAP_WALL_COLOR = new Color(0.75f, 0.75f, 0.75f, 1f);
        public static Color MINIMAP_FLOOR_COLOR = new Color(0.25f, 0.25f, 0.25f, 1f);
        public static Color MINIMAP_DOOR_COLOR = Color.green;
        public static Color MINIMAP_STASH_COLOR = Color.cyan;
        public static Color MINIMAP_DROP_COLOR = Color.yellow;

        /// <summary>
        /// Depth of grid-based rendering for the floor.
        /// </summary>
        public const int FLOOR_DEPTH = 0;

        /// <summary>
        /// Depth of grid-based rendering for furniture.
        /// </summary>
        public const int FURNITURE_DEPTH = 1;

        /// <summary>
        /// Depth of grid-based rendering for items.
        /// </summary>
        public const int ITEM_DEPTH = 2;

        /// <summary>
        /// Depth of grid-based rendering for the walls.
        /// </summary>
        public const int WALL_DEPTH = 3;

        /// <summary>
        /// Depth of grid-based rendering for the ceiling.
        /// </summary>
        public const int CEILING_DEPTH = 4;

        /// <summary>
        /// Colliding depths.
        /// </summary>
        public const int PIECE_COLLIDER_DEPTH = 12;
        /// <summary>
        /// Collider depths start at 12, above the grid depths 0 to 4, so their mask bits never
        /// overlap the tile layer bits.
        /// </summary>
        public const int STASH_COLLIDER_DEPTH = 13;
        public const int DOOR_COLLIDER_DEPTH = 14;
        public const int VISIBLE_COLLIDER_DEPTH = 15;

        /// <summary>
        /// Alignment masks for colliders.
        /// </summary>
        public const ushort FLOOR_COLLIDER_MASK = (ushort)(1 << FLOOR_DEPTH);
        public const ushort FURNITURE_COLLIDER_MASK = (ushort)(1 << FURNITURE_DEPTH);
        public const ushort ITEM_COLLIDER_MASK = (ushort)(1 << ITEM_DEPTH);
        public const ushort WALL_COLLIDER_MASK = (ushort)(1 << WALL_DEPTH);
        public const ushort CEILING_COLLIDER_MASK = (ushort)(1 << CEILING_DEPTH);
        /// <summary>
        /// PIECE_COLLIDER_DEPTH is 12, so this mask is 1 &lt;&lt; 12 = 0x1000. The depths run up to
        /// 15, which gives 0x8000, the highest bit a ushort holds. A depth of 16 or more would
        /// shift past the ushort range and the cast would leave 0.
        /// </summary>
        public const ushort PIECE_COLLIDER_MASK = (ushort)(1 << PIECE_COLLIDER_DEPTH);
        public const ushort STASH_COLLIDER_MASK = (ushort)(1 << STASH_COLLIDER_DEPTH);
        public const ushort DOOR_COLLIDER_MASK = (ushort)(1 << DOOR_COLLIDER_DEPTH);
        public const ushort VISIBLE_COLLIDER_MASK = (ushort)(1 << VISIBLE_COLLIDER_DEPTH);
        /// <summary>
        /// Blocking set for movement: the five grid depths (0x001F), pieces (0x1000) and doors
        /// (0x4000), giving 0x501F. Stash and visibility colliders are deliberately left out, so
        /// they do not block a move.
        /// </summary>
        public const ushort MOVE_COLLIDER_MASK = (ushort)(FLOOR_COLLIDER_MASK | FURNITURE_COLLIDER_MASK | ITEM_COLLIDER_MASK | WALL_COLLIDER_MASK | CEILING_COLLIDER_MASK | PIECE_COLLIDER_MASK | DOOR_COLLIDER_MASK);

        /// <summary>
        /// Filler tile for collision overlay.
        /// </summary>
        public const uint FILLER_TILE = 4u;

        /// <summary>
        /// Maximum sound sources to build.
        /// </summary>
        private const int SOUNDS_MAX = 4;

        /// <summary>
        /// Level tile manager.
        /// </summary>
        public static TileManager tileManager = null;

        /// <summary>
        /// Singleton scene and arena.
        /// </summary>
        static GameScene s_instance = null;
        static ArenaInterface s_arena = null;

        public static bool levelInitialized
        {
            get
            {
                // True only after Start has finished, because the instance is stored as its last
                // step.
                return (s_instance != null);
            }
        }

        /// <summary>
        /// Instance and arena access.
        /// </summary>
        public static GameScene instance
        {
            get
            {
                return s_instance;
            }
        }

        /// <summary>
        /// Active (replacement) arena.
        /// </summary>
        ArenaInterface m_activeArena = null;

        /// <summary>
        /// Access the camera position.
        /// </summary>
        public Vector3 cameraPos
        {
            get
            {
                return m_mapCamera.transform.position;
            }
        }

        /// <summary>
        /// Player access.
        /// </summary>
        public Player player
        {
            get
            {
                return m_activePlayer;
            }
        }

        /// <summary>
        /// Player save.
        /// </summary>
        PlayerSave m_activeSave = null;

        /// <summary>
        /// Most recent action (managed by this script).
        /// </summary>
        public Piece.Action lastAction
        {
            get
            {
                return m_lastAction;
            }
        }

        #region UI

        /// <summary>
        /// Camera.
        /// </summary>
        [HeaderAttribute("UI")]
        [SerializeField]
        Camera m_mapCamera = null;

        /// <summary>
        /// Map state handler.
        /// </summary>
        [SerializeField]
        SceneModel m_sceneModel = null;

        /// <summary>
        /// Fade overlay.
        /// </summary>
        [SerializeField]
        Image m_fadeInImage = null;

        /// <summary>
        /// Fade duration.
        /// </summary>
        [SerializeField]
        float m_fadeDuration = 0f;

        /// <summary>
        /// Damaged overlay.
        /// </summary>
        [SerializeField]
        Image m_damagedImage = null;

        /// <summary>
        /// Map sub-model.
        /// </summary>
        [SerializeField]
        MapModel m_mapModel = null;

        /// <summary>
        /// Menu sub-model.
        /// </summary>
        [SerializeField]
        MenuModel m_menuModel = null;

        /// <summary>
        /// HUD sub-model.
        /// </summary>
        [SerializeField]
        HudModel m_hudModel = null;

        /// <summary>
        /// HUD map image.
        /// </summary>
        [SerializeField]
        Image m_hudMapImage = null;

        /// <summary>
        /// Settings popup.
        /// </summary>
        [HeaderAttribute("Popups")]
        [SerializeField]
        GameSettingsModel m_settingsModel = null;

        /// <summary>
        /// MiniMap popup.
        /// </summary>
        [SerializeField]
        MiniMapModel m_miniMapModel = null;

        /// <summary>
        /// Window popup.
        /// </summary>
        [SerializeField]
        SummaryModel m_summaryModel = null;

        /// <summary>
        /// GameInfo popup.
        /// </summary>
        [SerializeField]
        GameInfoModel m_gameInfoModel = null;

        /// <summary>
        /// Chooser popup.
        /// </summary>
        [SerializeField]
        ChooserModel m_chooserModel = null;

        /// <summary>
        /// LevelUp popup.
        /// </summary>
        [SerializeField]
        LevelUpModel m_levelUpModel = null;

        /// <summary>
        /// Defeat popup.
        /// </summary>
        [SerializeField]
        PopupTwoModel m_defeatModel = null;

        /// <summary>
        /// Reward popup window.
        /// </summary>
        [SerializeField]
        RewardPopupModel m_rewardModel = null;

        /// <summary>
        /// Error popup.
        /// </summary>
        [SerializeField]
        PopupOneModel m_okPopup = null;

        /// <summary>
        /// Exit popup.
        /// </summary>
        [SerializeField]
        PopupTwoModel m_exitPopup = null;

        /// <summary>
        /// Effect animations.
        /// </summary>
        [HeaderAttribute("Effects")]
        [SerializeField]
        EffectAnim m_dropEffect = null;
        [SerializeField]
        EffectAnim m_levelEffect = null;
        [SerializeField]
        EffectAnim m_starEffect = null;
        [SerializeField]
        EffectAnim m_lootEffect = null;
        [SerializeField]
        EffectAnim m_missionEffect = null;
        [SerializeField]
        EffectAnim m_questEffect = null;

        /// <summary>
        /// Drop effect access.
        /// </summary>
        public EffectAnim dropEffect
        {
            get
            {
                return m_dropEffect;
            }
        }

        /// <summary>
        /// Active fade timer.
        /// </summary>
        float m_fadeTime = 0f;

        /// <summary>
        /// Previous action for modifying scene.
        /// </summary>
        Piece.Action m_lastAction = Piece.Action.NONE;

        /// <summary>
        /// Audio sources.
        /// </summary>
        [HeaderAttribute("Audio")]
        [SerializeField]
        SoundSource m_ambientSource = null;
        [SerializeField]
        SoundSource m_combatSource = null;
        [SerializeField]
        SoundClip m_combatSound = null;
        [SerializeField]
        SoundClip m_bossSound = null;
        [SerializeField]
        SoundClip m_defeatSound = null;

        /// <summary>
        /// Combat song selector.
        /// </summary>
        public enum Combat
        {
            NONE,
            MONSTERS,
            BOSS
        }

        /// <summary>
        /// Noise level.
        /// </summary>
        public enum Noise
        {
            QUIET,
            NOISY
        }

        /// <summary>
        /// Scene selection.
        /// </summary>
        [HeaderAttribute("Scenes")]
        [SerializeField]
        string m_saveExit = null;

        /// <summary>
        /// Most recent combat music setting.
        /// </summary>
        Combat m_combatMode = Combat.NONE;

        /// <summary>
        /// Most recent target.
        /// </summary>
        Piece m_setupTarget = null;

        /// <summary>
        /// Cached targets count for sub-menus.
        /// </summary>
        int m_setupTargets = 0;

        /// <summary>
        /// Cached attackers flag for sub-menus.
        /// </summary>
        bool m_setupAttackers = false;

        /// <summary>
        /// HP fade damage effect.
        /// </summary>
        float m_damagedCurrentAlpha = 0f;
        float m_damagedEndAlpha = 0f;

        /// <summary>
        /// Degraded item name.
        /// </summary>
        string m_degradedItem = "";

        /// <summary>
        /// Track upcoming levelup and autoexit requests.
        /// </summary>
        bool m_showLevelUp = false;
        bool m_autoExit = false;

        /// <summary>
        /// Rotating sound sources for effects and warnings.
        /// </summary>
        SoundSource[] m_soundSources = null;
        int m_soundIndex = 0;

        /// <summary>
        /// Debug display options.
        /// </summary>
        [HeaderAttribute("Debug")]
        [SerializeField]
        Text m_fpsText = null;
        [SerializeField]
        Text m_pathTimeText = null;
        bool m_fpsShow = false;
        float m_fpsDelta = 0f;

        #endregion

        #region Game

        /// <summary>
        /// Initial counts.
        /// </summary>
        int m_difficulty = 0;
        int m_initialStars = 0;
        int m_initialMonsters = 0;
        int m_initialTreasure = 0;
        int m_remainingTreasure = 0;
        QuestTracker m_activeQuest = null;
        MissionTracker m_activeMission = null;

        /// <summary>
        /// Pathing data.
        /// </summary>
        int m_arenaPathRange = 0;
        PathData.Vision m_arenaPathFOV = PathData.Vision.FOV_360;

        /// <summary>
        /// Map zoom distance.
        /// </summary>
        public int zoomDistance
        {
            get
            {
                return m_mapModel.zoomDistance;
            }
        }

        /// <summary>
        /// Dialog Chooser.
        /// </summary>
        public ChooserModel chooserModel
        {
            get
            {
                return m_chooserModel;
            }
        }

        /// <summary>
        /// Active player.
        /// </summary>
        Player m_activePlayer = null;

        /// <summary>
        /// Determine whether line-of-sight applies to current arena.
        /// </summary>
        public bool arenaLOS
        {
            get
            {
                // With no active arena, line of sight is on by default.
                return (m_activeArena != null ? m_activeArena.enableLOS : true);
            }
        }

        /// <summary>
        /// Retrieve arena pathfinding range.
        /// </summary>
        public int arenaPathRange
        {
            get
            {
                return m_arenaPathRange;
            }
        }

        /// <summary>
        /// Retrieve arena pathfinding field-of-view.
        /// </summary>
        public PathData.Vision arenaPathFOV
        {
            get
            {
                return m_arenaPathFOV;
            }
        }

        /// <summary>
        /// Retrieve current arena region.
        /// </summary>
        public RegionData arenaRegion
        {
            get
            {
                // Null when no arena is active.
                return (m_activeArena != null ? m_activeArena.region : null);
            }
        }

        /// <summary>
        /// Minimap access.
        /// </summary>
        public TileMiniMap miniMap
        {
            get
            {
                return m_miniMapModel.miniMap;
            }
        }

        /// <summary>
        /// Determine whether a mission is active.
        /// </summary>
        public bool missionActive
        {
            get
            {
                return (m_activeMission != null);
            }
        }

        /// <summary>
        /// Center HUD and popup minimaps on a map position.
        /// </summary>
        public Int2 miniMapTransform
        {
            set
            {
                // sizeDelta is set to the minimap width and height in Start, so one local unit is
                // one minimap pixel. The extra 0.5 centers on the middle of the cell: map position
                // (10, 4) gives local position (-10.5, -4.5).
                m_hudMapImage.rectTransform.localPosition = new Vector3(-value.x - 0.5f, -value.y - 0.5f, 0f);
                m_miniMapModel.miniMapTransform = value;
            }
        }

        #endregion

        #region Unity

        /// <summary>
        /// Reset camera positioning.
        /// </summary>
        void Awake()
        {
            // The shutdown handler is registered in Awake, so cleanup runs at any transition,
            // including an early pop from Start.
            m_sceneModel.Initialize(ShutdownHandler);

            // The fade overlay covers the scene from the first frame. It is faded out only after
            // the player is created in Update.
            m_fadeInImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Prepare scene.
        /// </summary>
        void Start()
        {
            // Hide mouse pointer.
            Cursor.visible = false;

            // Setup models (early interface access).
            m_mapModel.SetupCamera();
            m_menuModel.SetupMenu();

            // Setup popup handling.
            InterfaceStack.SetOverlayHandler(PopupEvent);

            // Overwrite player restrictions and load arena.
            if (s_arena != null)
            {
                // The save and arena are read only when SetArena stored an arena. Otherwise both
                // stay null, and the check below leaves the scene.
                m_activeSave = Master.instance.GetPlayerSave();
                m_activeArena = s_arena;
            }

            // Check objects.
            if (m_activeSave == null || m_activeArena == null)
            {
                // Unexpected transition.
                InterfaceStack.PopScene();
                // Leaving here keeps s_instance unset, so Update never gets past its
                // levelInitialized check for this scene.
                return;
            }

            // Construct tile manager first for arena assets.
            tileManager = new GameObject("TileManager").AddComponent<TileManager>();

            // Load arena content.
            m_activeArena.LoadTileStack(tileManager, m_mapCamera);

            // Validate minimap and refresh UI.
            m_miniMapModel.Initialize("Areas Visited", tileManager.tileLayer.stack);
            TileMiniMap miniMap = m_miniMapModel.miniMap;
            m_hudMapImage.sprite = miniMap.sprite;
            m_hudMapImage.rectTransform.sizeDelta = new Vector2(miniMap.width, miniMap.height);

            // Initialize damage alpha.
            FlashDamageAlpha(1, 1, 1);

            // Initialize pathing data.
            m_arenaPathRange = Master.instance.monsterPathRange;
            m_arenaPathFOV = PathData.Vision.FOV_270;

            // Read initial settings.
            m_difficulty = Master.instance.GetGameSetting(GameSave.Setting.DIFFICULTY);

            // Initialize score and hud based on mode.
            if (m_activeArena is DungeonData)
            {
                m_mapModel.ShowHudMap(true);
                // Star lookup keys on the arena name. The star count stays at or above 0 only in
                // dungeon mode, and that enables the star checks later.
                m_initialStars = Master.instance.GetDungeonStars(s_arena.name);
            }
            else
            {
                m_mapModel.ShowHudMap(false);
                // -1 marks a scene without stars. PieceDestroyed and the HUD both check for values
                // of 0 or more.
                m_initialStars = -1;

                // Adjust pathing for arena mode.
                m_arenaPathRange *= 2;
                // Arena mode doubles the monster path range (for example 8 becomes 16) and narrows
                // the view from 270 to 180 degrees.
                m_arenaPathFOV = PathData.Vision.FOV_180;
            }

            // Create quest and mission tracker.
            m_activeQuest = QuestNode.GetQuestTracker(m_activeArena);
            m_activeMission = MissionList.GetMissionTracker(m_activeArena);

            // Prepare sound.
            m_soundSources = Master.instance.CreateSources(m_sceneModel.gameObject, Master.Effect.DUNGEON, SOUNDS_MAX);
            // The round-robin index restarts at the first source created for this scene.
            m_soundIndex = 0;

            // Debug read-outs.
            m_fpsShow = Debug.isDebugBuild;
            m_fpsText.enabled = m_fpsShow;
            m_pathTimeText.enabled = m_fpsShow;

            // Final instance store.
            s_instance = this;
        }

        /// <summary>
        /// Map updates.
        /// </summary>
        void Update()
        {
            // Update fps counter regardless.
            if (m_fpsShow)
            {
                // Exponential moving average of frame time with weight 0.1. m_fpsDelta starts at
                // 0, so with steady 20 ms frames the first reading is 2 ms (500 fps). It reaches
                // about 20 ms (50 fps) after a few dozen frames.
                m_fpsDelta += (Time.deltaTime - m_fpsDelta) * 0.1f;
                float msec = m_fpsDelta * 1000f;
                float fps = 1f / m_fpsDelta;
                m_fpsText.text = string.Format("{0:0.0} ms\n{1:0.} fps", msec, fps);
                m_pathTimeText.text = string.Format("{0:00.00} ms old\n{1:00.00} ms new", Monster.averagePathTime * 1000f, PathGrid.averagePathTime * 1000f);
            }

            // Wait for content.
            if (!levelInitialized || InterfaceStack.inTransition)
            {
                return;
            }

            // Alpha fade...
            if (m_fadeTime > 0f)
            {
                Color col = m_fadeInImage.color;
                // m_fadeTime runs from 1 down to 0 over m_fadeDuration seconds. With a 0.5 s
                // duration and 16 ms frames, each frame removes 0.032. A zero duration makes the
                // step infinite, so the overlay hides on the first frame.
                m_fadeTime -= Time.deltaTime / m_fadeDuration;
                if (m_fadeTime <= 0f)
                {
                    m_fadeTime = 0f;
                    // The overlay is switched off rather than left at zero alpha. It was activated
                    // in Awake to cover the scene until the player exists.
                    m_fadeInImage.gameObject.SetActive(false);
                }
                col.a = m_fadeTime;
                m_fadeInImage.color = col;
            }

            // State changes...
            bool firstStart = false;

            // Test player for first update.
            if (m_activePlayer == null)
            {
                // Originally based on a time which repeated levels.
                int seed = (int)System.DateTime.Now.Ticks;
                // The seed is reset before the player, quest populations and horde are created, so
                // all random placement below uses it. The cast keeps only the low 32 bits of the
                // tick count.
                UnityEngine.Random.InitState(seed);

                // Create player handled deletion of old instances.
                RoleLocation start = RoleStart.GetStartCell();
                // Player creation happens on the first Update rather than in Start. It is retried
                // each frame until it succeeds; a null result leaves the scene instead.
                m_activePlayer = Player.Create(start, m_activeSave);
                if (m_activePlayer == null)
                {
                    // Non operational.
                    InterfaceStack.PopScene();
                    return;
                }

                // Setup minimum potion dailogs.
                m_activePlayer.inventory.SetMinimumPotions(Master.instance.minimumPotions);

                // Track camera from new player.
                CameraFollow follow = m_mapCamera.gameObject.AddComponent<CameraFollow>();
                m_activePlayer.SetFollowCamera(follow);

                // Force tile creation before piece sightings.
                tileManager.tileLayer.ForceUpdate();

                // Initialize HUD with pieces.
                m_hudModel.Initialize(m_activePlayer, m_initialStars, (Stash.stashes.Count > 0), m_activeMission, m_activeQuest);

                // Find quest and mission populations.
                List<RoleLocation> positions = new List<RoleLocation>();
                List<MonsterEntry> entries = new List<MonsterEntry>();
                if (m_activeQuest != null)
                {
                    m_activeQuest.Populate(positions, entries);
                }
                if (m_activeMission != null)
                {
                    m_activeMission.Populate(positions, entries);
                }

                // Generate horde around player.
                m_activeArena.PopulateHorde(m_activePlayer, ref positions, ref entries);

                // Play ambient music.
                m_activeArena.PlayAmbient(m_ambientSource);

                // Start alpha fade.
                m_fadeTime = 1f;

                // First pass only to reset last player action.
                firstStart = true;

                // Store monster count.
                m_initialMonsters = Monster.monsters.Count;

                // Start remaining treasure count.
                RefreshRemainingTreasure();
                // The initial treasure count is taken after the quest, mission and horde
                // population, so it includes stashes created during that step.
                m_initialTreasure = m_remainingTreasure;

                // Initialize sight and movable pieces.
                UpdateSight();
            }

            // Update hp alpha damage.
            if (m_damagedCurrentAlpha > m_damagedEndAlpha)
            {
                Color col = m_damagedImage.color;
                // The step is per frame, not per second, so the fade speed follows the frame rate.
                // Max stops the alpha at the end value instead of passing it.
                m_damagedCurrentAlpha = Mathf.Max(m_damagedEndAlpha, m_damagedCurrentAlpha - 0.01f);
                col.a = m_damagedCurrentAlpha;
                m_damagedImage.color = col;
            }

            // Determine last player action for initialization and restart.
            if (firstStart)
            {
                // Forcing MOVE on the first pass sends the frame through the "changed or last
                // action" refresh below. That way targets, actions and HUD get filled once even
                // with no input.
                m_lastAction = Piece.Action.MOVE;
            }

            // Update all drops.
            Drop.AnimateAll();

            // Update all non-player pieces.
            bool changed = Piece.UpdateAllButPlayer(m_activePlayer);

            // Increase player timer waiting for a move trigger.
            bool wait = m_activePlayer.PieceUpdate();
            // While the player timer is still waiting, only targets and HUD refresh. Popups, input
            // and the last action are left untouched until the wait ends.
            if (wait)
            {
                m_mapModel.UpdateTargets(m_activePlayer.mapPosition);
                UpdateHud();
                return;
            }

            // When player turn changes, store variables for next pass and end turn.
            bool pause = m_activePlayer.PauseEffectUpdate();
            if (pause)
            {
                // The turn ends here: the action is cleared and buttons come back. The next frame
                // therefore starts from NONE.
                m_activePlayer.StopUpdate();
                m_lastAction = Piece.Action.NONE;
                m_mapModel.EnableButtons(true);
                return;
            }

            // Handle level up or autoexit.
            if (InterfaceStack.overlayCount <= 0)
            {
                // Show level up?
                if (m_showLevelUp)
                {
                    // Open to direct increment buttons.
                    m_levelUpModel.Open(m_activePlayer);
                    // Only one popup opens per pass. Once it is open, overlayCount is above zero,
                    // so the remaining requests wait in this order: level up, quest, mission,
                    // broken item, auto exit.
                    m_showLevelUp = false;
                }
                // Quest reward?
                else if (m_activeQuest != null && m_activeQuest.completed && !m_activeQuest.rewarded)
                {
                    // Open reward dialog.
                    m_activeQuest.UpdateReward(player);
                    // UpdateReward runs before Open so the dialog shows the reward computed for
                    // the current player. UpdateFulfilled is the callback that marks it rewarded
                    // and stops this branch from reopening.
                    m_rewardModel.Open("Quest", m_activeQuest.reward, m_activeQuest.UpdateFulfilled);
                }
                // Mission reward?
                else if (m_activeMission != null && m_activeMission.completed && !m_activeMission.rewarded)
                {
                    // Open reward dialog.
                    m_activeMission.UpdateReward(player);
                    m_rewardModel.Open("Mission", m_activeMission.reward, m_activeMission.UpdateFulfilled);
                }
                // Broken item?
                else if (!String.IsNullOrEmpty(m_degradedItem))
                {
                    // Open degraded dialog.
                    m_okPopup.Open("Item Broken!", "Your " + m_degradedItem + " is damaged beyond use!\n\nRepair items at the store to keep them in good condition.", null, Color.green, "Continue", PopupModel.Close.YES, null, PopupModel.Close.YES);
                    // Setting null is enough to clear the request, because the check above treats
                    // null and empty the same way.
                    m_degradedItem = null;
                }
                // Exit game when autosave is set.
                else if (m_autoExit)
                {
                    // Save game and automatically replace scene (saving).
                    SaveAccepted();
                    // Auto exit is tested last, so pending level ups, rewards and broken item
                    // notices are all shown before the save and scene change.
                    m_autoExit = false;
                }
            }

            // Handle any changes of non-player update.
            if (changed || m_lastAction != Piece.Action.NONE)
            {
                m_mapModel.UpdateTargets(m_activePlayer.mapPosition);
                RefreshActions();
                UpdateHud();
            }

            // Test any keypress to detect player action.
            Piece.Action action = Piece.Action.NONE;
            ConfirmationData data = null;
            if (!m_activePlayer.destroyQueued && InterfaceStack.overlayCount <= 0)
            {
                action = m_menuModel.CheckActions(out data);

                // Request popups sometimes come back disguised as idle.
                if (action == Piece.Action.IDLE && data != null)
                {
                    // An IDLE carrying confirmation data is turned into NONE. The else branch
                    // below then shows data as a popup instead of advancing the player.
                    action = Piece.Action.NONE;
                }
            }

            // Select idle action on button press (default primary or secondary).
            if (action != Piece.Action.NONE)
            {
                // Query player idle click to advance timers.
                m_activePlayer.CheckUpdate(false, true);

                // Reset menus and timers.
                if (m_lastAction == Piece.Action.NONE)
                {
                    // Buttons are disabled only on the first frame of an action (previous action
                    // NONE). They are re-enabled when input stops, and the timer is stopped then
                    // too.
                    m_mapModel.EnableButtons(false);
                }
            }
            else
            {
                // Clean up menus and timers.
                if (m_lastAction != Piece.Action.NONE)
                {
                    m_mapModel.EnableButtons(true);
                    m_activePlayer.StopUpdate();
                }

                // Handle warning popup.
                if (data != null)
                {
                    // The data is only set when overlayCount was zero, so this popup never stacks
                    // on top of another one.
                    m_okPopup.Open(data.heading, data.details, null, Color.green, "Continue", PopupModel.Close.YES, null, PopupModel.Close.YES);
                }
            }

            // Store for next update and player actions.
            m_lastAction = action;
        }

        #endregion

        #region Interface

        /// <summary>
        /// Set arena manually (scene skipping for asset bundles).
        /// </summary>
        public static void SetArena(ArenaInterface arena)
        {
            // Validate player save.
            if (Master.instance.GetPlayerSave() == null)
            {
                // The arena is refused when no player save exists, so Start never runs with an
                // arena but no save.
                Debug.LogError("GameScene arena player not set");
                return;
            }

            // Validate arena.
            if (arena == null)
            {
                Debug.LogError("GameScene arena set null");
                return;
            }

            // Store in background for scene use.
            s_arena = arena;
        }

        /// <summary>
        /// Clear arena data.
        /// </summary>
        public static void ClearArena()
        {
            // Once cleared, the next game scene leaves at once unless SetArena is called again
            // first.
            s_arena = null;
        }

        #endregion

        #region Public

        /// <summary>
        /// Play an event sound.
        /// </summary>
        public void PlaySound(SoundClip clip)
        {
            m_soundSources[m_soundIndex].Play(clip);
            // Round-robin over SOUNDS_MAX sources: indices run 0, 1, 2, 3, 0. A fifth overlapping
            // sound restarts the oldest source. The array from CreateSources must hold at least
            // SOUNDS_MAX entries.
            if (++m_soundIndex >= SOUNDS_MAX)
            {
                m_soundIndex = 0;
            }
        }

        /// <summary>
        /// Damaged overlay alpha fade when health drops.
        /// </summary>
        public void FlashDamageAlpha(int hitPoints, int hitPointsMax, int potions)
        {
            // Fade from initial hp to zero when hp and no potions remain.
            if (potions > 0 || hitPoints >= hitPointsMax)
            {
                // The flash only appears once no potions remain and hit points are below maximum.
                // The Start call with (1, 1, 1) therefore returns here and leaves both alphas at
                // 0.
                return;
            }

            // Calculate new damage level.
            float damageScale = (hitPointsMax > 0 ? (float)hitPoints / (float)hitPointsMax : 0f);

            // Fade current color to reduce color when hp lost.
            float alpha = 1.0f;
            // Example: 30 of 100 hit points gives damageScale 0.3 and damageLevel 0.7. A zero
            // maximum gives a scale of 0, which means full strength.
            float damageLevel = (1f - damageScale);

            // Finalize damage level and alpha.
            m_damagedEndAlpha = Mathf.Clamp(damageLevel, 0f, 1f);
            // Current alpha always restarts at 1. Update then lowers it by 0.01 per frame to the
            // end alpha: from 1 to 0.7 takes 30 frames.
            m_damagedCurrentAlpha = Mathf.Clamp(alpha, m_damagedEndAlpha, 1f);

            // Apply color change.
            Color col = m_damagedImage.color;
            col.a = m_damagedCurrentAlpha;
            m_damagedImage.color = col;
        }

        /// <summary>
        /// Update HUD for hit point and exp refreshes.
        /// </summary>
        public void UpdateHud()
        {
            m_hudModel.Refresh();
        }

        /// <summary>
        /// Recompute line-of-sight and refresh hotspots from player.
        /// </summary>
        public void UpdateSight()
        {
            // Setup sight with new player position here.
            m_mapModel.SetLineOfSight();

            // HotSpots may have just appeared or disappeared.
            RefreshActions();
        }

        /// <summary>
        /// Player hit experience level.
        /// </summary>
        public void PlayerLevelUp()
        {
            if (player != null)
            {
                // Add sparkle effect.
                player.PlayPauseEffect(m_levelEffect);

                // Generate popup at end of next player timer wait.
                m_showLevelUp = true;

                // Update experience immediately and until popup.
                UpdateHud();
            }
        }

        /// <summary>
        /// Receive notification player gadget became degraded.
        /// </summary>
        public void PlayerGadgetDegraded(Gadget gadget)
        {
            if (gadget == null)
            {
                Debug.LogError("Degraded gadget empty");
                return;
            }
            if (player != null)
            {
                // Sometimes multiples are destroyed together.
                if (!String.IsNullOrEmpty(m_degradedItem))
                {
                    // Only one name is held. A second break before the popup shows replaces the
                    // first, so only the latest name is displayed.
                    Debug.LogError("Degraded gadget replaced before shown: " + m_degradedItem);
                }
                // The display name is taken before the gadget is removed from the inventory.
                m_degradedItem = gadget.slotInterface.slotDisplayName;
                player.inventory.RemoveUnusable(gadget);
            }
        }

        /// <summary>
        /// Player killed.
        /// </summary>
        public void PlayerKilled()
        {
            DefeatConfirmation();

            // Stop sounds and play theme.
            m_combatSource.Stop();
            m_ambientSource.Stop();
            Master.instance.PlayTheme(m_defeatSound);
        }

        /// <summary>
        /// Process exit heading from map.
        /// </summary>
        public void PlayerExit()
        {
            // The exit is not immediate: Update performs it once no overlay is open and all
            // earlier popups have been shown.
            m_autoExit = true;
        }

        /// <summary>
        /// Handle idle collision feedback.
        /// </summary>
        public void MoveCollision(ushort colliders)
        {
        }

        /// <summary>
        /// Picked up plunder.
        /// </summary>
        public void RefreshPlunder(Plunder plunder)
        {
            // Add to inventory.
            m_mapModel.ShowPlunder(plunder);

            // Add to folio.
            Master.instance.AddFolioPlunder(plunder);
        }

        /// <summary>
        /// Deletion of piece.
        /// </summary>
        public void PieceDestroyed(Piece piece)
        {
            // Validate.
            if (player != null && piece != null)
            {
                // Test for monster.
                if (piece is Monster)
                {
                    // Check for player advance before exp gain for folio monster solution.
                    int prevExperience = player.experience;

                    // Process common experience gain.
                    if (piece is Monster)
                    {
                        // Add monster experience.
                        player.AddExperience((piece as Monster).experience);

                        // Check for remaining monsters when there's a star count.
                        if (Monster.monsters.Count == 1 && m_initialStars >= 0)
                        {
                            // Indicate last monster destroyed.
                            player.PlayPauseEffect(m_starEffect);

                            // Display star (when it wasn't already set).
                            if (m_initialStars < 3)
                            {
                                // The count of 1 tested above treats the piece being destroyed as
                                // the last monster, so it must still be listed when this runs. An
                                // m_initialStars of -1 (non-dungeon arena) skips the star path. An
                                // earned star is only shown when fewer than 3 were already held.
                                m_hudModel.CompleteStar();
                            }
                        }
                    }

                    // Update HUD.
                    UpdateHud();

                    // Try mission tracker complete.
                    if (m_activeMission != null && !m_activeMission.completed && m_activeMission.UpdateCompletion(player, piece))
                    {
                        player.PlayPauseEffect(m_missionEffect);
                        m_hudModel.CompleteMission();
                    }

                    // Try quest tracker complete.
                    if (m_activeQuest != null && !m_activeQuest.completed && m_activeQuest.UpdateCompletion(player, piece))
                    {
                        player.PlayPauseEffect(m_questEffect);
                        m_hudModel.CompleteQuest();
                    }

                    // Process exp gain for folio monster total.
                    Master.instance.UpdateFolioExperience(player.experience - prevExperience);
                }
                // Stash only triggers loot completion.
                else if (piece is Stash)
                {
                    // Refresh contents and check for all loot found.
                    RefreshRemainingTreasure();
                    // Once every stash is emptied, the count is set to -1.
                    // RefreshRemainingTreasure then returns early and the loot effect fires only
                    // once.
                    if (m_remainingTreasure == 0)
                    {
                        // Mark flag to clear and don't revisit.
                        m_remainingTreasure = -1;

                        // Indicate last loot found.
                        player.PlayPauseEffect(m_lootEffect);
                        m_hudModel.CompleteLoot();
                    }
                }

                // Refresh mission/quest targets.
                m_mapModel.UpdateTargets(player.mapPosition);
            }
        }

        /// <summary>
        /// Relay from npc directly to trackers.
        /// </summary>
        public void NpcActivated(Npc npc)
        {
            // Validate.
            if (player != null && npc != null)
            {
                // Try mission tracker complete.
                if (m_activeMission != null && !m_activeMission.completed && m_activeMission.UpdateCompletion(player, npc))
                {
                    // NPC cannot add exp and therefore wouldn't add flare.
                    m_hudModel.CompleteMission();
                }

                // Try quest tracker complete.
                if (m_activeQuest != null && !m_activeQuest.completed && m_activeQuest.UpdateCompletion(player, npc))
                {
                    // NPC cannot add exp and therefore wouldn't add flare.
                    m_hudModel.CompleteQuest();
                }
            }
        }

        /// <summary>
        /// Configure effects for completion event.
        /// </summary>
        public enum Tracked
        {
            NONE,       // current is null or otherwise unspecified.
            MISSION,    // current is known mission tracker.
            QUEST       // current is known quest tracker.
        }
        public void NpcFulfilled(Tracked tracked)
        {
            // Validate.
            if (player != null)
            {
                // Track specific trackers known to have been complete.
                if (tracked == Tracked.MISSION)
                {
                    player.PlayPauseEffect(m_missionEffect);
                }
                else if (tracked == Tracked.QUEST)
                {
                    player.PlayPauseEffect(m_questEffect);
                }
                else
                {
                    // NONE lands here and plays no effect.
                    Debug.LogError("Unexpected NPC fulfill tracker: " + tracked);
                }
            }
        }

        /// <summary>
        /// Determine whether target has an action handled.
        /// </summary>
        public bool TargetActionAvailable(Piece target)
        {
            return m_menuModel.AvailableAction(target);
        }

        /// <summary>
        /// Respond to change in target (including null).
        /// </summary>
        public void RefreshTarget(Piece target, int targets, bool attackers, bool boss)
        {
            // Store new target and counts for later availability checks.
            m_setupTarget = target;
            m_setupTargets = targets;
            m_setupAttackers = attackers;

            // Pass target for idle rotation to camera (media and rotate targets).
            m_mapModel.SetupTarget(m_setupTarget);

            // Configure action menu each.
            RefreshActions();

            // Handle changes to combat music.
            if (m_setupAttackers && boss)
            {
                if (m_combatMode != Combat.BOSS)
                {
                    // The first entry into combat fades ambient to 0 over one second.
                    if (m_combatMode == Combat.NONE)
                    {
                        // Suppress combat music during ambient music to emphasize it.
                        SettingScene.FadeVolume(Master.Mixer.AMBIENT, 0f, 1f);
                    }
                    // Changing the music mode only when it differs avoids restarting the track
                    // every time the target refreshes. Ambient is faded only when coming from
                    // NONE; switching between MONSTERS and BOSS leaves it silent.
                    m_combatSource.Play(m_bossSound);
                    m_combatMode = Combat.BOSS;
                }
            }
            else if (m_setupAttackers)
            {
                if (m_combatMode != Combat.MONSTERS)
                {
                    // This matches the boss branch: ambient is muted only on the first step from
                    // NONE into combat.
                    if (m_combatMode == Combat.NONE)
                    {
                        // Suppress combat music during ambient music to emphasize it.
                        SettingScene.FadeVolume(Master.Mixer.AMBIENT, 0f, 1f);
                    }
                    m_combatSource.Play(m_combatSound);
                    m_combatMode = Combat.MONSTERS;
                }
            }
            else if (!m_setupAttackers && m_combatMode != Combat.NONE)
            {
                // Restore ambient music from suppression to emphasize it.
                SettingScene.FadeVolume(Master.Mixer.AMBIENT, SettingScene.GetVolume(Master.Mixer.AMBIENT), 1f);
                // Ambient returns to the volume stored in the settings rather than to full volume.
                m_combatSource.Stop();
                m_combatMode = Combat.NONE;
            }
        }

        /// <summary>
        /// Force action update.
        /// </summary>
        public void RefreshActions()
        {
            m_menuModel.SetupAction(m_activePlayer, m_setupTarget, m_setupTargets);
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Settings button.
        /// </summary>
        public void ButtonShowSettings()
        {
            m_settingsModel.Open("Settings", m_mapModel, m_menuModel, m_combatMode);
        }

        /// <summary>
        /// Map button.
        /// </summary>
        public void ButtonShowMiniMap()
        {
            m_miniMapModel.Open(player.mapPosition);
        }

        /// <summary>
        /// Window button.
        /// </summary>
        public void ButtonShowSummary()
        {
            m_summaryModel.Open(m_activePlayer);
        }

        /// <summary>
        /// Reveal help popup.
        /// </summary>
        public void ButtonShowHelp()
        {
            m_gameInfoModel.Open();
        }

        /// <summary>
        /// End button.
        /// </summary>
        public void ButtonExit()
        {
            AbandonConfirmation();
        }

        #endregion

        /// <summary>
        /// Cancel tapped buttons when top-most overlay is removed.
        /// </summary>
        void PopupEvent(OverlayInterface overlay, InterfaceStack.OverlayState state, int depth)
        {
            // Only a pop at depth 1 resets the menu inputs; pushes and pops at other depths leave
            // them alone.
            if (state == InterfaceStack.OverlayState.POP && depth == 1)
            {
                // Begin new menu.
                m_menuModel.ResetInputs();
            }
        }

        /// <summary>
        /// Clean-up at a transition boundary.
        /// </summary>
        void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
        {
            // Disable overlay handling.
            InterfaceStack.SetOverlayHandler(null);

            // Stop all audio.
            m_ambientSource.Stop();
            // Overlay handling is detached first, so popups closing during teardown do not call
            // back into this scene.
            m_combatSource.Stop();
            Master.instance.StopTheme();
            // Shared sources are handed back through ref, so the array field is updated along with
            // them.
            Master.instance.DestroySources(ref m_soundSources);

            // Clean up global collection.
            Thing.DestroyThings();

            // Clean up level.
            if (tileManager != null)
            {
                // Things are destroyed before the tile level is unloaded, and the tile manager is
                // destroyed immediately rather than at frame end. The static reference is cleared
                // so nothing reaches a destroyed object.
                tileManager.UnloadLevel();
                // DestroyImmediate removes the object now. UnloadUnusedAssets below can then
                // release the level assets in the same pass.
                GameObject.DestroyImmediate(tileManager.gameObject);
                tileManager = null;
            }

            // Clear arena options.
            ClearArena();

            // Free up any asset bundled resources.
            Resources.UnloadUnusedAssets();

            // Update folio information for new plundered items.
            Master.instance.WriteFolioSave();
        }

        /// <summary>
        /// Map a direction to its index.
        /// </summary>
        int GetDirectionIndex(Int2 dir)
        {
            int directionIndex = 0;
            if (dir == Int2.UP)
            {
                directionIndex = 1;
            }
            else if (dir == Int2.LEFT)
            {
                directionIndex = 2;
            }
            else if (dir == Int2.RIGHT)
            {
                directionIndex = 3;
            }
            return directionIndex;
        }

        /// <summary>
        /// Update player save state tracking successful missions/quest rewards etc.
        /// </summary>
        void SaveAccepted()
        {
            Master.instance.SetPlayerSave(m_activePlayer.GetSave());

            // Double-check quest unfulfilled and update template.
            if (m_activeQuest != null)
            {
                m_activeQuest.UpdateSave();
            }

            // Double-check mission unfulfilled or fulfilled removal.
            bool fulfilled;
            if (m_activeMission != null && m_activeMission.UpdateSave(out fulfilled) && fulfilled)
            {
                // Missions are reloaded only when UpdateSave reports success and the mission was
                // fulfilled, so the finished mission drops out of the list.
                MissionList.ReloadMissions(Master.instance.CurrentGameSave());
            }

            // Check dungeon star collection, abort when not completed in any way.
            DungeonData dungeon = s_arena as DungeonData;
            if (dungeon != null)
            {
                // Revisit stars here regardless of whether completed or forced exit.
                int star = m_initialStars;
                // Clears are counted whenever no monsters remain, even when the star count is
                // already at its cap.
                if (Monster.monsters.Count <= 0)
                {
                    Master.instance.IncrementFolioClears();
                }

                // Increment star count for successful game monster defeat.
                if (star < 3 && Monster.monsters.Count <= 0)
                {
                    // Stars are capped at 3 and are saved only when one is gained. Starting at 2
                    // and clearing every monster stores 3; starting at 3 stores nothing.
                    star += 1;

                    // Store in player save.
                    Master.instance.UpdateDungeonSave(s_arena.name, star);
                }

                // Start collecting results.
                ResultScene.Details details = new ResultScene.Details();
                details.prevStars = m_initialStars;
                details.newStars = star;

                // Enemies destroyed.
                details.totalMonsters = m_initialMonsters;
                // Monsters alive at exit are subtracted from the count taken right after the horde
                // was populated. Monsters added later would make this figure smaller.
                details.defeatedMonsters = (m_initialMonsters - Monster.monsters.Count);

                // Proceed to discovery.
                details.totalTreasure = m_initialTreasure;
                // The -1 marker is clamped to 0 remaining. With 5 initial stashes, found becomes 5
                // instead of 6.
                details.foundTreasure = (m_initialTreasure - Mathf.Max(0, m_remainingTreasure));
                ResultScene.SetStars(ref details);

                // Commit results to save file.
                Master.instance.WriteGameSave();

                // Replace current scene with result scene for info passing.
                InterfaceStack.ReplaceScene(m_saveExit);
            }
            else
            {
                // Save data and pop back one scene.
                Master.instance.WriteGameSave();
                // Non-dungeon arenas skip the result scene and return to the previous scene after
                // saving.
                InterfaceStack.PopScene();            
            }
        }

        /// <summary>
        /// Defeat confirmation.
        /// </summary>
        void DefeatConfirmation()
        {
            // Popup resolution.
            m_defeatModel.Open("Defeated!", "You have been defeated by the Horde!\n\nDo you wish to save your progress or have the Academy teleport you to a store without saving?",
                SaveAccepted, Color.green, "Save", PopupModel.Close.YES,
                TeleportConfirmation, Color.red, "Go To Store", PopupModel.Close.YES, null, PopupModel.Close.NO);
        }

        /// <summary>
        /// Confirm teleport takeover.
        /// </summary>
        void TeleportConfirmation()
        {
            // Slightly less disturbing restart.
            if (m_difficulty < 2)
            {
                // Difficulty 0 and 1 allow abandoning; 2 and above refuse it. Both popups return
                // to DefeatConfirmation, so the defeat choice reopens.
                m_okPopup.Open("Teleport To Store", "Are you sure you wish to abandon progress and teleport to the store without saving?", TeleportAccepted, Color.red, "Abandon", PopupModel.Close.YES, DefeatConfirmation, PopupModel.Close.YES);
            }
            else
            {
                // No confirmation, disabled by dificulty.
                m_okPopup.Open("Abandon Disabled!", "You may not teleport and abandon progress at higher difficulty settings.", DefeatConfirmation, Color.green, "Continue", PopupModel.Close.YES, null, PopupModel.Close.NO);
            }
        }

        /// <summary>
        /// Not saved teleport confirmed.
        /// </summary>
        void TeleportAccepted()
        {
            // The store scene replaces this scene without a save, so progress since the last save
            // is lost.
            InterfaceStack.ReplaceScene(Master.instance.storeScene);
        }

        /// <summary>
        /// Abandon confirmation.
        /// </summary>
        void AbandonConfirmation()
        {
            // Allow new monster restart progress at lower difficulty settings.
            if (m_difficulty < 2)
            {
                // The same difficulty threshold of 2 applies here. Above it, the only ways out are
                // saving or cancelling.
                m_okPopup.Open("Abandon Progress!", "Are you sure you wish to abandon your progress and leave without saving?", AbandonAccepted, Color.red, "Abandon", PopupModel.Close.YES, ExitCancelled, PopupModel.Close.YES);
            }
            // When discouraged from returning to last play area.
            else
            {
                // Force to store or wait?
                m_exitPopup.Open("Abandon Disabled!", "You may not abandon progress at higher difficulty settings.\n\nDo you wish to save your progress?",
                    SaveAccepted, Color.green, "Save", PopupModel.Close.YES,
                    ExitCancelled, Color.red, "Cancel", PopupModel.Close.YES, ExitCancelled, PopupModel.Close.YES);
            }
        }

        /// <summary>
        /// Exit confirmed.
        /// </summary>
        void AbandonAccepted()
        {
            // Quick and ignorant exit - leave game without saving.
            InterfaceStack.PopScene();
        }

        /// <summary>
        /// Exit cancelled.
        /// </summary>
        void ExitCancelled()
        {
            // Do nothing.
        }

        /// <summary>
        /// Retrieve number of uncollected stashes.
        /// </summary>
        void RefreshRemainingTreasure()
        {
            // -1 marks all loot as found; recounting would overwrite that marker with 0. The first
            // count in Update starts from 0, so it does run.
            if (m_remainingTreasure < 0)
            {
                return;
            }

            m_remainingTreasure = 0;
            List<Stash> stashes = Stash.stashes;
            for (int i = 0; i < stashes.Count; ++i)
            {
                Stash stash = stashes[i];
                // Stashes already queued for destruction are excluded, so a stash being removed in
                // this frame no longer counts as remaining.
                if (!stash.destroyQueued && stash.hasPlunder)
                {
                    m_remainingTreasure += 1;
                }
            }
        }
    }
}
