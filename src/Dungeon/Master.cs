/*
 * Central controller that stays alive across scenes. It holds the tuning, sprites, scene names and
 * audio assets set in the inspector, loads the static game data over many frames, and owns the
 * four save slots and the collection folio. It also wraps achievements, leaderboards and the
 * rating prompt. Start registers the singleton, the first Update starts InitializationRoutine, and
 * `initialized` becomes true only after every loading step and the folio read have run. Most save
 * accessors go through CurrentGameSave; when no slot is selected they log an error and return a
 * neutral default such as 0, false or null. Difficulty read from the current save drives the
 * scaling properties and DifficultyTune. A pending service-connection request is resolved by the
 * connect or disconnect callback, or by a timeout that Update polls.
 */
using QuareVia;
using FunSound;
using SA.Common.Pattern;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SocialPlatforms;

namespace Dungeon {
    /// <summary>
    /// Other code reaches it through the static `instance`. Because Start calls DontDestroyOnLoad,
    /// one object keeps its loaded data, save slots and audio sources for the whole session.
    /// </summary>
    public class Master : MonoBehaviour {
		// Animation data

        public const float ANIMATION_SPEED_SCALE = 1.25f;

        public const float MOVE_SPEED_DEFAULT = 10.0f;
        public const float MOVE_SPEED_SCALE = 5.625f;
        public const float TURN_TIME_SCALE = 2.5f;
        public const float DEATH_SPEED_SCALE = 1.875f;
        public const float TURN_TIME = 0.4f;
        public const float EXPERIENCE_BUDGET_SCALE = 2.0f;
        /// <summary>
        /// Slot files live in Application.persistentDataPath and are named SAVE_FILE_PREFIX, then
        /// the slot index, then ".txt". For example, slot 2 is stored as save_2.txt. Every slot
        /// check in this class tests against this count or against m_gameSaves.Length, which it
        /// sizes.
        /// </summary>
        public const int SAVE_SLOT_COUNT = 4;
        private const string SAVE_FILE_PREFIX = "save_";

        /// <summary>
        /// Effect selects the prefab that CreateSource instantiates, Mixer selects the exposed
        /// mixer parameter that FadeVolume writes, and Sounds selects the inspector clip that
        /// GetSound returns.
        /// </summary>
        public enum Effect { ATTACK, DUNGEON, STEP }
        public enum Mixer { UI, SOUND, AMBIENT, COMBAT, THEME }
        public enum Sounds { REPAIR, LEVEL_UP, KEY_DROP, KEY_PICKUP, COIN_PICKUP, ITEM_PICKUP, POTION_DRINK, POTION_PICKUP, RING_PICKUP, SCROLL_PICKUP };

        /// <summary>
        /// Assigned only at the end of Start, after the aspect materials are initialized. Until
        /// then `instance` is null, `initialized` is false and Update returns at once.
        /// </summary>
        private static Master s_instance = null;

		// Loading data

        [Header("Loading")]
        [SerializeField]
        private string m_connectingText;
        [SerializeField]
        private Color m_connectingColor;
        [SerializeField]
        private string m_loadingText;
        [SerializeField]
        private Color m_loadingColor;

        /// <summary>
        /// These values are combined with the difficulty setting of the current save. With no save
        /// selected that setting reads as 0 and an error is logged.
        /// </summary>
        [Header("Tuning")]
        [SerializeField]
        private float m_tuneHealthGlobalScale;
        [SerializeField]
        private float m_tuneHealthBossScale;
        /// <summary>
        /// Added to the save's difficulty only inside DifficultyTune. The monster range properties
        /// and the potion limits ignore it.
        /// </summary>
        [SerializeField]
        private int m_tuneDifficulty;
        [SerializeField]
        private float m_tuneHealthDifficultyScale;
        [SerializeField]
        private int m_hitPointScale;
        [SerializeField]
        private int m_boostCostScale;
        [SerializeField]
        private int m_boostDurabilityScale;
        /// <summary>
        /// Base values for the three monster properties, each of which adds twice the save
        /// difficulty on top.
        /// </summary>
        [SerializeField]
        private int m_monsterListenRange;
        [SerializeField]
        private int m_monsterPathRange;
        [SerializeField]
        private int m_monsterTrackTurns;
        /// <summary>
        /// Base dungeon length. dungeonLength subtracts one whenever the difficulty is above zero.
        /// </summary>
        [SerializeField]
        private int m_dungeonLength;

        [Header("Characters")]
        [SerializeField]
        private List<TraitTune> m_baseTunes;
        [SerializeField]
        private BipedModel m_playerModel;

        [Header("Inventory")]
        [SerializeField]
        private PotionData m_emptyPotion;
        [SerializeField]
        private TreasureData m_emptyTreasure;
        [SerializeField]
        private int m_startGold;
        /// <summary>
        /// Potion floor that minimumPotions uses only while the academy is not complete.
        /// m_maximumPotions also caps both potion properties.
        /// </summary>
        [SerializeField]
        private int m_academyPotions;
        [SerializeField]
        private int m_maximumPotions;

        [Header("Dungeons")]
        [SerializeField]
        private List<RegionData> m_regions;
        [SerializeField]
        private PlunderList m_plunderList;
        [SerializeField]
        private MonsterList m_monsterList;
        [SerializeField]
        private QuestList m_questList;
        [SerializeField]
        private MissionList m_missionList;
        [SerializeField]
        private EffectAnim m_exitEffect;
        [SerializeField]
        private EffectAnim m_smokeEffect;

        [Header("Sprites")]
        [SerializeField]
        private Sprite m_targetSprite;
        [SerializeField]
        private Sprite m_statBackSprite;
        [SerializeField]
        private Sprite m_statBarSprite;
        [SerializeField]
        private Sprite m_coinSprite;
        [SerializeField]
        private Sprite m_gemSprite;
        [SerializeField]
        private Sprite m_nestRatSprite;
        [SerializeField]
        private Sprite m_nestSpiderActiveSprite;
        [SerializeField]
        private Sprite m_nestSpiderInactiveSprite;
        [SerializeField]
        private Sprite m_mapStarOffSprite;
        [SerializeField]
        private Sprite m_mapStarOnSprite;

        [Header("Aspects")]
        [SerializeField]
        private AspectAnimation m_defaultMaterial;
        [SerializeField]
        private AspectAnimation[] m_aspectMaterials;

        [Header("Scenes")]
        [SerializeField]
        private string m_settingScene;
        [SerializeField]
        private string m_mapScene;
        [SerializeField]
        private string m_storeScene;
        [SerializeField]
        private string m_gameScene;
        /// <summary>
        /// GetDungeonDoors scans this whole list and keeps the entry with the highest levelMin not
        /// above the requested level, so list order does not matter. Among entries with equal
        /// levelMin, the earliest one wins.
        /// </summary>
        [SerializeField]
        private List<DungeonDoors> m_dungeonDoorSprites;

        [Header("Audio")]
        [SerializeField]
        private SoundSource m_themeSource;
        [SerializeField]
        private SoundSource m_uiSource;
        [SerializeField]
        private AudioClip m_graduationTheme;
        [SerializeField]
        private AudioClip m_endGameTheme;
        /// <summary>
        /// FadeVolume writes decibel values to exposed parameters on these three mixers. The UI
        /// parameter is on the master mixer, the sound parameter on the effect mixer, and the
        /// ambient, combat and theme parameters on the music mixer.
        /// </summary>
        [SerializeField]
        private AudioMixer m_masterMixer;
        [SerializeField]
        private AudioMixer m_effectMixer;
        [SerializeField]
        private AudioMixer m_musicMixer;
        [SerializeField]
        private SoundSource m_attackSourcePrefab;
        [SerializeField]
        private SoundSource m_dungeonSourcePrefab;
        [SerializeField]
        private SoundSource m_stepSourcePrefab;

        [Header("Sounds")]
        [SerializeField]
        private SoundClip m_repairSound;
        [SerializeField]
        private SoundClip m_levelUpSound;
        [SerializeField]
        private SoundClip m_keyDropSound;
        [SerializeField]
        private SoundClip m_keyPickupSound;
        [SerializeField]
        private SoundClip m_coinPickupSound;
        [SerializeField]
        private SoundClip m_itemPickupSound;
        [SerializeField]
        private SoundClip m_potionDrinkSound;
        [SerializeField]
        private SoundClip m_potionPickupSound;
        [SerializeField]
        private SoundClip m_ringPickupSound;
        [SerializeField]
        private SoundClip m_scrollPickupSound;

        // Library data

        private bool m_initializing = false;
        /// <summary>
        /// Together with m_initializing, this lets Update start InitializationRoutine exactly once
        /// and then wait. m_initialized turns true only on the routine's last step, and it gates
        /// the connect-timeout check and aspect animation in Update.
        /// </summary>
        private bool m_initialized = false;

        // Purchase data

        public delegate void PurchaseHandler(PurchaseResult result);
        public enum PurchaseResult { SUCCESS, FAILURE };

        /// <summary>
        /// Purchase state. ForceBillingDisabled resets all four values during initialization,
        /// PurchaseUnlockApp sets m_appUnlocked, and the appUnlocked, billingReady and
        /// billingEnabled properties read them.
        /// </summary>
        private bool m_appUnlocked = false;
        private string m_appUnlockPrice = string.Empty;
        private bool m_billingEnabled = false;
        private bool m_billingDone = false;

        private PurchaseHandler m_purchaseHandler = null;

        // Connection data

        public delegate void ConnectHandler(ConnectResult result);
        public enum ConnectResult { SUCCESS, FAILURE };

        /// <summary>
        /// Turned on by the first StartPlayerConnect that finds a service manager instance. It also
        /// guards the event subscriptions, so the callbacks are added only once.
        /// </summary>
        private bool m_gameServicesEnabled = false;
        /// <summary>
        /// The pending connect request and its deadline in unscaled seconds. Update fails the
        /// request once the deadline passes, and both connection callbacks clear the handler after
        /// calling it.
        /// </summary>
        private ConnectHandler m_connectHandler = null;
        private float m_connectTimeout = 0.0f;
        private const float CONNECT_TIMEOUT_SECONDS = 15.0f;

        // Save data

        private GameSave[] m_gameSaves = new GameSave[SAVE_SLOT_COUNT];
        /// <summary>
        /// Index into m_gameSaves of the selected save, or -1 when none is selected.
        /// CurrentGameSave returns null for any out-of-range value.
        /// </summary>
        private int m_gameSaveSlot = -1;
        /// <summary>
        /// Stays null until LoadFolio finds a file, or until a folio update method creates it
        /// lazily. Read-only folio queries treat null as empty.
        /// </summary>
        private FolioSave m_folioSave = null;

        // Native Rating data

        private const string UNLOCK_APP_ID = "unlock_app";
        /// <summary>
        /// PlayerPrefs countdown for the rating prompt. It starts at RATE_GAMES_INITAL,
        /// UpdateDungeonSave lowers it by one while it is positive, and the prompt is due at
        /// exactly 0. Remind or dismiss sets it to RATE_GAMES_DELAY. Rate or decline sets
        /// RATE_GAMES_STOP (-1), which is never decremented and never equals 0, so the prompt stops
        /// for good.
        /// </summary>
        private const string RATE_GAMES_PREF_KEY = "RateGameDelay";
        private const int RATE_GAMES_INITAL = 5;
        private const int RATE_GAMES_DELAY = 20;
        private const int RATE_GAMES_STOP = -1;

        /* Core methods */

        public static bool initialized {
            // False both before Start has registered the instance and while InitializationRoutine
            // is still running.
            get { return s_instance != null && s_instance.m_initialized; }
        }

        public static Master instance {
            get { return s_instance; }
        }

        /* Scaling properties */

        public int hitPointScale {
            get { return m_hitPointScale; }
        }

        public int boostCostScale {
            get { return m_boostCostScale; }
        }

        public int boostDurabilityScale {
            get { return m_boostDurabilityScale; }
        }

        public int monsterListenRange {
            get {
                // The difficulty comes from the current save; with no save it is 0 and an error is
                // logged. Each difficulty step adds 2 and negative difficulty subtracts: a base of
                // 4 gives 8 at difficulty 2 and 2 at difficulty -1.
                int difficulty = GetGameSetting(GameSave.Setting.DIFFICULTY);
                return m_monsterListenRange + (difficulty * 2);
            }
        }

        public int monsterPathRange {
            get {
                int difficulty = GetGameSetting(GameSave.Setting.DIFFICULTY);
                return m_monsterPathRange + (difficulty * 2);
            }
        }

        public int monsterTrackTurns {
            get {
                int difficulty = GetGameSetting(GameSave.Setting.DIFFICULTY);
                return m_monsterTrackTurns + (difficulty * 2);
            }
        }

        public int dungeonLength {
            get {
                // The difficulty is reduced to 1 or 0, so every positive difficulty shortens the
                // dungeon by exactly one. Zero and negative difficulties leave the base unchanged.
                int difficulty = GetGameSetting(GameSave.Setting.DIFFICULTY) > 0 ? 1 : 0;
                return m_dungeonLength - difficulty;
            }
        }

        /* Player scaling */

        public IEnumerable<TraitTune> playerTunes {
            get { return m_baseTunes; }
        }

        public BipedModel playerModel {
            get { return m_playerModel; }
        }

        public PotionData emptyPotion {
            get { return m_emptyPotion; }
        }

        public TreasureData emptyTreasure {
            get { return m_emptyTreasure; }
        }

        public EffectAnim exitEffect {
            get { return m_exitEffect; }
        }

        public EffectAnim smokeEffect {
            get { return m_smokeEffect; }
        }

        public int startGold {
            get { return m_startGold; }
        }

        public int minimumPotions {
            get {
                // Worked cases with m_academyPotions 3 and m_maximumPotions 5. Academy incomplete
                // at difficulty 2 gives 3 - 1 = 2. Academy incomplete at difficulty -1 gives 3 + 1
                // = 4. Academy complete at difficulty 0 gives 0. The clamp keeps the result
                // between 0 and the maximum.
                int potions = 0;

                int difficulty = GetGameSetting(GameSave.Setting.DIFFICULTY);

                // Only the return value matters here, so the diploma flag from the out parameter
                // is discarded.
                bool garbage;
                bool isAcademyComplete = IsAcademySaveComplete(out garbage);

                if(!isAcademyComplete) {
                    potions = m_academyPotions;

                    // The penalty starts above difficulty 1, so difficulties 0 and 1 keep the full
                    // academy amount.
                    if(difficulty > 1)
                        potions -= (difficulty - 1);
                }

                // This bonus applies whether or not the academy is complete, so negative
                // difficulty always grants at least -difficulty potions, up to the cap.
                if(difficulty < 0)
                    potions += -difficulty;

                return Mathf.Clamp(potions, 0, m_maximumPotions);
            }
        }

        public int maximumPotions {
            get {
                int potions = m_maximumPotions;

                // Each positive difficulty step removes one slot, but the clamp never goes below
                // 1. With a maximum of 5, difficulty 2 gives 3 and difficulty 10 gives 1.
                int difficulty = GetGameSetting(GameSave.Setting.DIFFICULTY);

                if(difficulty > 0)
                    potions -= difficulty;

                return Mathf.Clamp(potions, 1, m_maximumPotions);
            }
        }

        public int warningPotions {
            get { return maximumPotions; }
        }

        /* Sprite properties */

        public Sprite targetSprite {
            get { return m_targetSprite; }
        }

        public Sprite statBackSprite {
            get { return m_statBackSprite; }
        }

        public Sprite statBarSprite {
            get { return m_statBarSprite; }
        }

        public Sprite coinSprite {
            get { return m_coinSprite; }
        }

        public Sprite gemSprite {
            get { return m_gemSprite; }
        }

        public Sprite nestRatSprite {
            get { return m_nestRatSprite; }
        }

        public Sprite nestSpiderActiveSprite {
            get { return m_nestSpiderActiveSprite; }
        }

        public Sprite nestSpiderInactiveSprite {
            get { return m_nestSpiderInactiveSprite; }
        }

        public Sprite mapStarOffSprite {
            get { return m_mapStarOffSprite; }
        }

        public Sprite mapStarOnSprite {
            get { return m_mapStarOnSprite; }
        }

        public AspectAnimation defaultAspect {
            get { return m_defaultMaterial; }
        }

        /// <summary>
        /// Taken from the default aspect, so it depends on m_defaultMaterial being assigned and
        /// initialized, which Start does.
        /// </summary>
        public Material uiMaterial {
            get { return m_defaultMaterial.uiMaterial; }
        }

        /* Scene properties */

        public string settingScene {
            get { return m_settingScene; }
        }

        public string storeScene {
            get { return m_storeScene; }
        }

        public string gameScene {
            get { return m_gameScene; }
        }

        /* Audio properties */

        public AudioClip graduationTheme {
            get { return m_graduationTheme; }
        }

        public AudioClip endGameTheme {
            get { return m_endGameTheme; }
        }

        public bool billingEnabled {
            get { return m_billingEnabled; }
        }

        public bool billingReady {
            // Needs both a completed billing setup and a known price string. An empty price keeps
            // this false even after setup is done.
            get { return (m_billingDone && !string.IsNullOrEmpty(m_appUnlockPrice)); }
        }

        public bool appUnlocked {
            // True whenever billing is disabled, so every unlock gate passes in that case. The
            // purchased flag only matters while billing is enabled.
            get { return (!m_billingEnabled || m_appUnlocked); }
        }

        public string appUnlockPrice {
            get { return m_appUnlockPrice; }
        }

        public bool gameServicesEnabled {
            get { return m_gameServicesEnabled; }
        }

        public bool gameServicesConnected {
            // Reads the live connection state of the service manager singleton on every call; no
            // local copy is kept.
            get { return (Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED); }
        }

        public bool shouldShowNativeRating {
            get {
                // The prompt is due only when the stored countdown is exactly 0. A missing key
                // counts as RATE_GAMES_INITAL, which is not due.
                int rateGames = PlayerPrefs.GetInt(RATE_GAMES_PREF_KEY, RATE_GAMES_INITAL);
                return (rateGames == 0);
            }
        }

        /* Core methods */

        private void Start() {
            // Keeps this object alive through scene loads, since it owns the loaded data and the
            // theme and UI audio sources.
            DontDestroyOnLoad(this);

            Cursor.visible = false;

            m_initializing = false;
            m_initialized = false;

            // Gives the input layer this class's UI playback method, so interface sounds go
            // through m_uiSource.
            InputBase.SetSoundPlayback(PlayUi);

            // The default aspect and every entry in m_aspectMaterials are initialized before
            // s_instance is published, so Update never animates an uninitialized aspect.
            m_defaultMaterial.Initialze();

            for(int i = 0; i < m_aspectMaterials.Length; ++i)
                m_aspectMaterials[i].Initialze();

            s_instance = this;
        }

        private void Update() {
            // Does nothing until Start has registered the instance.
            if(s_instance == null)
                return;

            if(!m_initializing) {
                m_initializing = true;

                // Started by method name, so the string must keep matching InitializationRoutine
                // if that method is renamed. m_initializing is set first so later frames do not
                // start it again.
                StartCoroutine("InitializationRoutine");
            }

            if(m_initialized) {
                // While a request is still pending after CONNECT_TIMEOUT_SECONDS, the request is
                // resolved as a failure through OnServicesDisconnected. That clears the handler,
                // so the check fires only once per request.
                if(m_connectHandler != null && Time.unscaledTime >= m_connectTimeout) {
                    Debug.Log("Services Connect success");
                    OnServicesDisconnected();
                }

                // Aspect animation advances once per frame, and only after initialization has
                // finished.
                for(int i = 0; i < m_aspectMaterials.Length; ++i)
                    m_aspectMaterials[i].Animate();
            }
        }

        public void FadeVolume(Mixer key, float volume, float delay) {
            // Maps a linear volume to decibels as 85 * log10(volume * 10) - 80. Volume 1 gives 5
            // dB, 0.5 gives about -20.6 dB, and 0.1 gives -80 dB. Zero is forced to a gain of 0,
            // which also yields -80 dB. Values between 0 and 0.1 go below -80: for example, 0.01
            // gives -165 dB.
            float gain = volume > 0.0f ? Mathf.Log10(volume * 10.0f) : 0.0f;
            float mute = gain * 85.0f - 80.0f;

            switch(key) {
            case Mixer.UI: m_masterMixer.SetFloat("uiVolume", mute); break;
            case Mixer.SOUND: m_effectMixer.SetFloat("effectVolume", mute); break;
            case Mixer.AMBIENT: m_musicMixer.SetFloat("ambientVolume", mute); break;
            case Mixer.COMBAT: m_musicMixer.SetFloat("combatVolume", mute); break;
            case Mixer.THEME: m_musicMixer.SetFloat("themeVolume", mute); break;
            default: Debug.LogError("Invalid volume fade key: " + key); break;
            }
        }

        public SoundSource[] CreateSources(GameObject parent, Effect effect, int count) {
            // A count below 1 logs an error and returns an empty array rather than null, so
            // callers can still loop over the result.
            if(count < 1) {
                Debug.LogError("Invalid source effect array size: " + effect + "[" + count + "]");
                return new SoundSource[] {};
            }

            SoundSource[] sources = new SoundSource[count];

            for(int i = 0; i < sources.Length; ++i)
                sources[i] = CreateSource(parent, effect);

            return sources;
        }

        public void DestroySources(ref SoundSource[] sources) {
            if(sources != null) {
                // Each element is destroyed through DestroySource, and then the caller's array
                // reference is set to null, so a second call does nothing.
                for(int i = 0; i < sources.Length; ++i)
                    DestroySource(ref sources[i]);

                sources = null;
            }
        }

        public SoundSource CreateSource(GameObject parent, Effect effect) {
            SoundSource source = null;

            switch(effect) {
            // Each effect has its own prefab. An unknown value returns null before any parenting
            // is attempted.
            case Effect.ATTACK: source = Instantiate(m_attackSourcePrefab); break;
            case Effect.DUNGEON: source = Instantiate(m_dungeonSourcePrefab); break;
            case Effect.STEP: source = Instantiate(m_stepSourcePrefab); break;
            default: Debug.LogError("Invalid source effect: " + effect); return null;
            }

            // The new source is parented to the given object, so destroying that object also
            // removes the source.
            if(source != null)
                source.transform.SetParent(parent.transform);
            else
                Debug.LogError("Could not create source effect: " + effect);

            return source;
        }

        public void DestroySource(ref SoundSource source) {
            if(source != null) {
                // DestroyImmediate removes the object within the current frame rather than at the
                // end of it. The caller's reference is then nulled, so repeated calls are
                // harmless.
                DestroyImmediate(source.gameObject);

                source = null;
            }
        }

        public void PlayTheme(AudioClip clip) {
            m_themeSource.Play(clip);
        }

        public void PlayTheme(SoundClip sound) {
            m_themeSource.Play(sound);
        }

        public void StopTheme() {
            m_themeSource.Stop();
        }

        /// <summary>
        /// This is also the callback handed to InputBase in Start.
        /// </summary>
        public void PlayUi(AudioClip clip) {
            m_uiSource.Play(clip);
        }

        public void StopUi() {
            m_uiSource.Stop();
        }

        public void StopSounds() {
            SoundSource.StopAll();
        }

        /// <summary>
        /// Unknown enum values return null at once. A known value whose inspector field is empty is
        /// returned as null after an error is logged.
        /// </summary>
        public SoundClip GetSound(Sounds sound) {
            SoundClip clip = null;

            switch(sound) {
            case Sounds.REPAIR: clip = m_repairSound; break;
            case Sounds.LEVEL_UP: clip = m_levelUpSound; break;
            case Sounds.KEY_DROP: clip = m_keyDropSound; break;
            case Sounds.KEY_PICKUP: clip = m_keyPickupSound; break;
            case Sounds.COIN_PICKUP: clip = m_coinPickupSound; break;
            case Sounds.ITEM_PICKUP: clip = m_itemPickupSound; break;
            case Sounds.POTION_DRINK: clip = m_potionDrinkSound; break;
            case Sounds.POTION_PICKUP: clip = m_potionPickupSound; break;
            case Sounds.RING_PICKUP: clip = m_ringPickupSound; break;
            case Sounds.SCROLL_PICKUP: clip = m_scrollPickupSound; break;
            default: Debug.LogError("Unhandled game sound: " + sound); return null;
            }

            if(clip == null)
                Debug.LogError("Missing game sound: " + sound);

            return clip;
        }

        public Sprite GetDungeonOpenSprite(int levelMin) {
            // GetDungeonDoors returns null when levelMin is below every entry's levelMin. These
            // two getters dereference the result, so levelMin must be at least the smallest
            // configured levelMin.
            DungeonDoors doors = GetDungeonDoors(levelMin);

            return doors.openSprite;
        }

        public Sprite GetDungeonClosedSprite(int levelMin) {
            DungeonDoors doors = GetDungeonDoors(levelMin);

            return doors.closedSprite;
        }

        public bool CreateGameSave(int saveSlot, string name, LineageData lineage, VocationData vocation, BipedModel.Sex sex, int difficulty) {
            // An invalid slot also clears the current selection, so later save calls see no
            // current save.
            if(saveSlot < 0 || saveSlot >= SAVE_SLOT_COUNT) {
                Debug.LogError("Create save slot invalid: " + saveSlot);

                m_gameSaveSlot = -1;
                return false;
            }

            // GameSave.Create can reject the input. In that case the selection is cleared and
            // nothing in the array changes.
            GameSave gameSave = GameSave.Create(name, lineage, vocation, sex, difficulty);

            if(gameSave == null) {
                m_gameSaveSlot = -1;
                return false;
            }

            // An occupied slot is still overwritten in memory; only an error is logged.
            if(m_gameSaves[saveSlot] != null)
                Debug.LogError("Create save slot overwritten: " + saveSlot);

            m_gameSaveSlot = saveSlot;
            m_gameSaves[m_gameSaveSlot] = gameSave;

            // The new save becomes current and missions are reloaded for it. Nothing is written to
            // disk here; that happens only when WriteGameSave is called.
            MissionList.ReloadMissions(gameSave);

            return true;
        }

        public void LoadGameSaves() {
            // Replaces all four in-memory slots. A missing file, unreadable XML or a failed parse
            // leaves that slot null.
            for(int i = 0; i < m_gameSaves.Length; ++i)
                m_gameSaves[i] = LoadSave(SAVE_FILE_PREFIX + i);
        }

        public GameSave CurrentGameSave() {
            if(m_gameSaveSlot < 0 || m_gameSaveSlot >= m_gameSaves.Length)
                return null;

            return m_gameSaves[m_gameSaveSlot];
        }

        public GameSave GetGameSave(int saveSlot) {
            if(saveSlot < 0 || saveSlot >= m_gameSaves.Length) {
                Debug.LogError("Get save slot invalid: " + saveSlot);

                return null;
            }

            return m_gameSaves[saveSlot];
        }

        public bool SetGameSave(int saveSlot) {
            // An empty slot can still be selected. In that case the current save reads as null and
            // missions are reloaded with null.
            if(saveSlot < 0 || saveSlot >= m_gameSaves.Length) {
                Debug.LogError("Set save slot invalid: " + saveSlot);

                return false;
            }

            m_gameSaveSlot = saveSlot;

            GameSave gameSave = m_gameSaves[m_gameSaveSlot];

            MissionList.ReloadMissions(gameSave);

            return true;
        }

        public void DeleteGameSave(int saveSlot) {
            if(saveSlot < 0 || saveSlot >= m_gameSaves.Length) {
                Debug.LogError("Delete save slot invalid: " + saveSlot);

                return;
            }

            // The in-memory slot is cleared only when a save file existed and was deleted. The
            // current selection is left as is, even when it points at this slot.
            if(DeleteSave(SAVE_FILE_PREFIX + saveSlot))
                m_gameSaves[saveSlot] = null;
        }

        public PlayerSave GetPlayerSave() {
            GameSave gameSave = CurrentGameSave();

            // A missing save returns null quietly, while a save without a player logs an error
            // first.
            if(gameSave != null && gameSave.player != null)
                return gameSave.player;

            if(gameSave != null)
                Debug.LogError("Get player save missing");

            return null;
        }

        public void SetPlayerSave(PlayerSave player) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null && player != null)
                gameSave.player = player;
            else
                Debug.LogError("Set player save missing");
        }

        /// <summary>
        /// With no save or no player, an error is logged and a fixed fallback name is returned
        /// instead of null, so display code always gets a string.
        /// </summary>
        public string GetPlayerName() {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null && gameSave.player != null)
                return gameSave.player.playerName;

            Debug.LogError("Get player name save missing");

            return "Alden Marsh";
        }

        public bool IsAcademySaveComplete(out bool hasDiploma) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null)
                return gameSave.IsAcademyComplete(out hasDiploma);

            Debug.LogError("Academy complete save missing");

            hasDiploma = false;
            return false;
        }

        public void HandOutDiploma() {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null) {
                // The diploma is written to disk at once through WriteGameSave, unlike most save
                // setters here, which change only memory.
                gameSave.HandOutDiploma();

                WriteGameSave();
            }
            else
                Debug.LogError("Academy diploma save missing");
        }

        public bool IsHeroSaveComplete(out bool isHero) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null)
                return gameSave.IsHeroComplete(out isHero);

            Debug.LogError("Hero complete save missing");

            isHero = false;
            return false;
        }

        public void InductHero() {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null) {
                // The induction is written to disk at once, the same way as HandOutDiploma.
                gameSave.InductHero();

                WriteGameSave();
            }
            else
                Debug.LogError("Hero induction save missing");
        }

        public void NavigateToLastMap(InterfaceStack.StackMode mode) {
            GameSave gameSave = CurrentGameSave();
            // With no save selected, the first region is loaded with no junction.
            if(gameSave == null) {
                Debug.LogError("Navigate to map save missing");

                NavigateToMap(m_regions[0], string.Empty, mode);
                return;
            }

            // Quest node states are rebuilt before the region is chosen.
            QuestNode.RebuildStates(BoolValidate.NO);

            bool isHero;
            // Only an unlocked app whose academy is complete and whose second out flag is set may
            // leave region 0. Every other case returns to region 0 at the saved junction. When the
            // app is locked, the short circuit skips the IsAcademyComplete call.
            if(!appUnlocked || !gameSave.IsAcademyComplete(out isHero) || !isHero) {
                NavigateToMap(m_regions[0], gameSave.lastJunction, mode);
                return;
            }

            if(!string.IsNullOrEmpty(gameSave.lastMap)) {
                // The saved map is matched against region names in m_regions.
                for(int i = 0; i < m_regions.Count; ++i) {
                    if(gameSave.lastMap == m_regions[i].name) {
                        NavigateToMap(m_regions[i], gameSave.lastJunction, mode);
                        return;
                    }
                }
            }

            Debug.LogError("Get last map save missing");

            // When no region name matches, the second region is used with no junction. This
            // fallback requires m_regions to hold at least two entries.
            NavigateToMap(m_regions[1], string.Empty, mode);
        }

        public void NavigateToMap(RegionData regionData, string junction, InterfaceStack.StackMode mode) {
            if(regionData == null) {
                Debug.LogError("Navigate to map data missing");
                return;
            }

            if(string.IsNullOrEmpty(m_mapScene)) {
                Debug.LogError("Navigate to map scene missing: " + regionData.name);
                return;
            }

            // The region and junction are staged in RegionScene before the map scene is pushed
            // onto or replaces the interface stack. Any other mode logs an error and does not
            // navigate.
            if(mode == InterfaceStack.StackMode.PUSH) {
                RegionScene.SetLoadRegion(regionData, junction);
                InterfaceStack.PushScene(m_mapScene);
            }
            else if(mode == InterfaceStack.StackMode.REPLACE) {
                RegionScene.SetLoadRegion(regionData, junction);
                InterfaceStack.ReplaceScene(m_mapScene);
            }
            else
                Debug.LogError("Navigate to map mode invalid: " + mode);
        }

        public void SetLastMapSave(RegionData regionData, string junctionName) {
            if(regionData == null) {
                Debug.LogError("Set last map region missing");
                return;
            }

            GameSave gameSave = CurrentGameSave();
            if(gameSave != null) {
                gameSave.lastMap = regionData.name;
                // A null junction is stored as an empty string, so later lookups never see null.
                // The save is changed only in memory.
                gameSave.lastJunction = junctionName != null ? junctionName : string.Empty;
            }
            else
                Debug.LogError("Set last map save missing");
        }

        public int GetTotalStars() {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null)
                return gameSave.GetTotalStars();

            Debug.LogError("Get overall stars save missing");

            return 0;
        }

        public int GetDungeonStars(string location) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null)
                return gameSave.GetDungeonStars(location);

            Debug.LogError("Get dungeon stars save missing");

            return 0;
        }

        public void UpdateDungeonSave(string location, int stars) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null) {
                // The stars are recorded under the player's vocation.
                gameSave.UpdateDungeonStars(gameSave.player.vocation, location, stars);
            }
            else
                Debug.LogError("Update dungeon save missing");

            // Every dungeon update counts down the rating prompt, whether or not a save exists.
            // For example, from the initial 5, the fifth update brings the counter to 0 and makes
            // shouldShowNativeRating true.
            int rateGames = PlayerPrefs.GetInt(RATE_GAMES_PREF_KEY, RATE_GAMES_INITAL);
            if(rateGames > 0) {
                PlayerPrefs.SetInt(RATE_GAMES_PREF_KEY, rateGames - 1);
            }
        }

        public bool IsQuestCompleted(QuestInterface quest) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null)
                return gameSave.IsQuestCompleted(quest);

            Debug.LogError("Quest check save missing");

            return false;
        }

        public void CompleteQuest(QuestInterface quest) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null) {
                // Quest node states are rebuilt after the quest is completed, so nodes reflect the
                // new completion at once.
                gameSave.CompleteQuest(quest);

                QuestNode.RebuildStates(BoolValidate.NO);
            }
            else
                Debug.LogError("Complete quest save missing");
        }

        public void ResetQuests() {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null) {
                // Quest node states are rebuilt the same way after all quests are reset.
                gameSave.ResetQuests();

                QuestNode.RebuildStates(BoolValidate.NO);
            }
            else
                Debug.LogError("Reset quests save missing");
        }

        public void UpdateMission(MissionItem mission) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null)
                gameSave.UpdateMission(mission);
            else
                Debug.LogError("Update mission save missing");
        }

        public void RemoveMission(MissionItem mission) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null)
                gameSave.RemoveMission(mission);
            else
                Debug.LogError("Remove mission save missing");
        }

        /// <summary>
        /// With no save this returns 0, so every difficulty-based property falls back to its base
        /// value, and each read logs an error.
        /// </summary>
        public int GetGameSetting(GameSave.Setting setting) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null)
                return gameSave.GetSetting(setting);

            Debug.LogError("Get game setting save missing");

            return 0;
        }

        public void SetGameSetting(GameSave.Setting setting, int value) {
            GameSave gameSave = CurrentGameSave();

            if(gameSave != null)
                gameSave.SetSetting(setting, value);
            else
                Debug.LogError("Set game setting save missing");
        }

        /// <summary>
        /// Worked case with save difficulty 1, m_tuneDifficulty 0, health 100, boss scale 1.5 and
        /// difficulty scale 0.1. For a boss, 150 - 100 = 50 extra, plus 1 * 100 * 0.1 = 10, so 60
        /// is passed for HEALTH after truncation toward zero. For other roles, the global scale is
        /// used in place of the boss scale. The damage traits receive half the difficulty, also
        /// truncated toward zero: 3 gives 1 and -3 gives -1.
        /// </summary>
        public void DifficultyTune(Attributes attributes, Monster.Role role) {
            int difficulty = GetGameSetting(GameSave.Setting.DIFFICULTY);

            difficulty += m_tuneDifficulty;

            int health = attributes.GetTrait(TraitInfo.Kind.HEALTH);
            float scale = role == Monster.Role.BOSS ? m_tuneHealthBossScale : m_tuneHealthGlobalScale;
            float bossHealth = health * scale - health;
            float extraHealth = difficulty * health * m_tuneHealthDifficultyScale;

            attributes.TuneTrait(TraitInfo.Kind.HEALTH, (int)(bossHealth + extraHealth));

            attributes.TuneTrait(TraitInfo.Kind.COMBAT, difficulty);
            attributes.TuneTrait(TraitInfo.Kind.AIM, difficulty);
            attributes.TuneTrait(TraitInfo.Kind.MAGIC, difficulty);

            attributes.TuneTrait(TraitInfo.Kind.DEFENSE, difficulty);
            attributes.TuneTrait(TraitInfo.Kind.DISPEL, difficulty);

            attributes.TuneTrait(TraitInfo.Kind.DAMAGE_HEALTH, difficulty / 2);
            attributes.TuneTrait(TraitInfo.Kind.DAMAGE_AIM, difficulty / 2);
            attributes.TuneTrait(TraitInfo.Kind.DAMAGE_MAGIC, difficulty / 2);
        }

        public void WriteGameSave() {
            // Writes only the selected slot. Use this after any in-memory save change that must
            // persist.
            if(m_gameSaveSlot < 0 || m_gameSaveSlot >= m_gameSaves.Length) {
                Debug.LogError("Write save slot invalid: " + m_gameSaveSlot);

                return;
            }

            WriteGameSave(m_gameSaveSlot);
        }

        public void ClearGameSave() {
            // Deselects the current save and clears missions. The slot's data stays in m_gameSaves
            // and on disk.
            m_gameSaveSlot = -1;

            MissionList.ReloadMissions(null);
        }

        public bool AddFolioPlunder(Plunder plunder) {
            // The folio is created on first write. Read-only queries such as CheckFolioPlunder and
            // GetFolioMonster never create it.
            if(m_folioSave == null)
                m_folioSave = new FolioSave();

            return m_folioSave.AddPlunder(plunder);
        }

        public bool CheckFolioPlunder(SlotInterface plunder) {
            return m_folioSave == null ? false : m_folioSave.CheckPlunder(plunder);
        }

        public bool UpdateFolioMonster(Player player, MonsterEntry monster, FolioSave.MonsterUpdate action) {
            if(m_folioSave == null)
                m_folioSave = new FolioSave();

            return m_folioSave.UpdateMonster(player, monster, action);
        }

        public MonsterFolioSave GetFolioMonster(MonsterEntry monster) {
            return m_folioSave == null ? null : m_folioSave.GetMonster(monster);
        }

        public bool CheckFolioMonster(MonsterEntry monster) {
            return m_folioSave == null ? false : m_folioSave.CheckMonster(monster);
        }

        public void UpdateFolioExperience(int experience) {
            if(m_folioSave == null)
                m_folioSave = new FolioSave();

            m_folioSave.UpdateExperience(experience);
        }

        public void IncrementFolioClears() {
            if(m_folioSave == null)
                m_folioSave = new FolioSave();

            m_folioSave.IncrementClears();
        }

        public void WriteFolioSave() {
            // Nothing is written while no folio exists. XML or file errors are logged and not
            // rethrown.
            if(m_folioSave != null) {
                string path = Application.persistentDataPath + "/" + FolioSave.FILE_NAME;

                try {
                    XmlDocument xml = new XmlDocument();
                    xml.AppendChild(m_folioSave.GetXml(xml));
                    xml.Save(path);
                }
                catch(Exception exception) {
                    Debug.LogError("Serialize folio exception: " + exception.Message);
                    Debug.LogException(exception);
                }
            }
        }

        public void PurchaseUnlockApp(PurchaseHandler handler) {
            if(handler == null) {
                Debug.LogError("Purchase unlock handler missing");
                return;
            }

            // Each failed precondition reports FAILURE through the handler. A null handler only
            // logs an error, because there is nothing to notify.
            if(!billingEnabled) {
                Debug.LogError("Purchase unavailable with billing diabled");
                handler(PurchaseResult.FAILURE);
                return;
            }

            if(!m_billingDone) {
                Debug.LogError("Purchase unlock billing uninitialized");
                handler(PurchaseResult.FAILURE);
                return;
            }

            Debug.Log("Original Paid Version");
            // Once billing is enabled and setup is done, the unlock flag is set directly and
            // SUCCESS is reported. No store call is made here.
            m_appUnlocked = true;
            handler(PurchaseResult.SUCCESS);
        }

        public void RestorePurchases(PurchaseHandler handler) {
            if(handler == null) {
                Debug.LogError("Restore purchases handler missing");
                return;
            }

            // Unlike a purchase, a restore with billing disabled reports SUCCESS, matching
            // appUnlocked being true in that state.
            if(!billingEnabled) {
                Debug.LogError("Restore unavailable with billing diabled");
                handler(PurchaseResult.SUCCESS);
                return;
            }

            if(!m_billingDone) {
                Debug.LogError("Restore purchases billing uninitialized");
                handler(PurchaseResult.FAILURE);
                return;
            }

            Debug.Log("Original Paid Version");
            handler(PurchaseResult.SUCCESS);
        }

        public void StartGameServiceConnection(ConnectHandler handler) {
            // Goes through StartPlayerConnect, so the handler is called at once when the service
            // manager is missing or already connected. Otherwise it waits for a callback or the
            // timeout.
            StartPlayerConnect(handler);
        }

        public void UpdateGameServices() {
            // Pushes achievements and scores built from the current save and the folio; either may
            // be null.
            GameServicesUpdate(CurrentGameSave(), m_folioSave);
        }

        public void ShowLeaderboards() {
            // The overlay opens only when services are enabled and connected. Otherwise a warning
            // is logged.
            if(gameServicesEnabled) {
                if(gameServicesConnected) {
                    Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
                }
                else {
                    Debug.LogWarning("Trying to show leaderboards while disconnected");
                }
            }
            else {
                Debug.LogWarning("Trying to show leaderboards while disabled");
            }
        }

        public void ShowAchievements() {
            // Same enabled-and-connected checks as ShowLeaderboards.
            if(gameServicesEnabled) {
                if(gameServicesConnected) {
                    Singleton<UM_GameServiceManager>.Instance.ShowAchievementsUI();
                }
                else {
                    Debug.LogWarning("Trying to show achievements while disconnected");
                }
            }
            else {
                Debug.LogWarning("Trying to show achievements while disabled");
            }
        }

        public void ShowNativeRating() {
            MNRateUsPopup RateDialog = new MNRateUsPopup("Like this game?", "Please rate it to help support further updates!", "Rate Us", "No, Thanks", "Later");
            RateDialog.SetAndroidAppUrl(GetRateUrl());

            // Each choice rewrites the rating countdown. Dismiss shares the remind handler, so
            // closing the dialog postpones the prompt rather than stopping it.
            RateDialog.AddRateUsListener(OnNativeRateUs);
            RateDialog.AddRemindListener(OnNativeRateRemind);
            RateDialog.AddDeclineListener(OnNativeRateDecline);

            RateDialog.AddDismissListener(OnNativeRateRemind);

            RateDialog.Show();
        }

        public string GetRateUrl() {
            string url = string.Empty;
            string platform = "Unknown";

            // The market scheme plus the package id from GetAppId opens the store listing on
            // Android.
            url = "market://details?id=" + GetAppId();
            platform = "Google";

            if(string.IsNullOrEmpty(url))
                Debug.LogError("Rate URL missing for platform: " + platform);

            return url;
        }

        /* Loading routine */

        private IEnumerator InitializationRoutine() {
            // Each step after the first yield runs in its own frame, so the loading screen keeps
            // drawing between steps.
            bool connecting = false;

            Debug.Log("Original Paid Version");
            // Billing state is reset before any data loads, so billingEnabled is false for the
            // rest of the session unless changed later.
            ForceBillingDisabled();

            // A connection attempt with no handler starts here. Because no handler is pending, the
            // Update timeout does not apply and no connect overlay is shown by this call.
            StartPlayerConnect(null);
            connecting = true;

            // Since connecting is always true at this point, the loading text and color are the
            // ones shown.
            yield return null;

            // Start loading screen

            if(!connecting)
                InterfaceStack.ShowLoading(m_connectingText, m_connectingColor);
            else
                InterfaceStack.ShowLoading(m_loadingText, m_loadingColor);

            // Await settings

            SettingScene.InitializeSettings();

            // Settings are initialized before the base data tables load.
            yield return null;

            // Load base data

            TraitInfo.LoadInfo();

            yield return null;

            LineageData.LoadData();

            yield return null;

            VocationData.LoadData();

            yield return null;

            SlotData.LoadData();

            yield return null;

            AspectResist.LoadResists();

            // Create item factories

            yield return null;

            // The item factories are set up after the base data tables load.
            SkillAssault.SetupFactory();

            yield return null;

            SkillAspect.SetupFactory();

            yield return null;

            SkillBoost.SetupFactory();

            yield return null;

            Armor.SetupFactory();

            yield return null;

            Boot.SetupFactory();

            yield return null;

            Helmet.SetupFactory();

            yield return null;

            Potion.SetupFactory();

            yield return null;

            Primary.SetupFactory();

            yield return null;

            QuestItem.SetupFactory();

            yield return null;

            Ring.SetupFactory();

            yield return null;

            Scroll.SetupFactory();

            yield return null;

            Secondary.SetupFactory();

            yield return null;

            Shield.SetupFactory();

            yield return null;

            Treasure.SetupFactory();

            // Create plunder data

            yield return null;

            // Plunder data loads only after every item factory has been set up.
            Plunder.LoadAllData();

            // Create dungeon data

            yield return null;

            // The region list from the inspector is handed over to build the arena list.
            RegionData.BuildArenaList(m_regions);

            // Build monsters

            yield return null;

            // The plunder and monster lists are initialized, the quest graph is built and mission
            // templates are prepared, one per frame and in this order.
            m_plunderList.InitializeLists();

            yield return null;

            m_monsterList.InitializeLists();

            yield return null;

            m_questList.BuildGraph();

            yield return null;

            m_missionList.BuildTemplates();

            // Prepare pools

            yield return null;

            // Both pools are created with fixed sizes before any game scene runs.
            QuareVia.ContainerCache.ContainerPool.Initialize(16, 16);

            yield return null;

            QuareVia.SpriteCache.SpritePool.Initialize(32, 32);

            // Load save file

            yield return null;

            // Only the folio is read here. The game save slots are loaded separately through
            // LoadGameSaves.
            LoadFolio();

            yield return null;

            // Set on the last step, so `initialized` is true only after every step above has run.
            m_initialized = true;
        }

        /* Save methods */

        private GameSave LoadSave(string saveName) {
        	// A missing file is logged as information, not as an error, since an empty slot is
        	// normal.
        	string path = Application.persistentDataPath + "/" + saveName + ".txt";

            if(!FileHelper.FileExists(path)) {
                Debug.Log("Deserialize save not found");
                return null;
            }

            GameSave gameSave = null;
            try {
                XmlDocument xml = XmlHelper.OpenDocument(path);
                // The root node must be an element for parsing to happen. Any other root returns
                // null silently, and an exception returns null after logging.
                if(xml.FirstChild != null && xml.FirstChild is XmlElement) {
                    gameSave = GameSave.ParseXml(xml.FirstChild as XmlElement);
                    if(gameSave == null)
                        Debug.LogError("Deserialize save failed");
                }
            }
            catch(Exception exception) {
                Debug.LogError("Deserialize save exception: " + exception.Message);
                Debug.LogException(exception);
            }

            return gameSave;
        }

        private void WriteGameSave(int saveSlot) {
            // Called only after a slot range check. An empty slot logs an error and writes
            // nothing.
            GameSave gameSave = m_gameSaves[saveSlot];

            if(gameSave != null) {
                string path = Application.persistentDataPath + "/" + SAVE_FILE_PREFIX + saveSlot + ".txt";

                try {
                    XmlDocument xml = new XmlDocument();
                    xml.AppendChild(gameSave.GetXml(xml));
                    xml.Save(path);
                }
                catch(Exception exception) {
                    Debug.LogError("Serialize save exception: " + exception.Message);
                    Debug.LogException(exception);
                }
            }
            else
                Debug.LogError("Write save slot empty: " + saveSlot);
        }

        private bool DeleteSave(string saveName) {
            string path = Application.persistentDataPath + "/" + saveName + ".txt";

            // Returns false when there is no file, which tells DeleteGameSave to leave the slot in
            // memory untouched.
            if(!FileHelper.FileExists(path)) {
                Debug.Log("Delete save not found: " + saveName);
                return false;
            }

            FileHelper.FileDelete(path);
            return true;
        }

        private void LoadFolio() {
            string path = Application.persistentDataPath + "/" + FolioSave.FILE_NAME;

            // With no folio file, m_folioSave stays as it was, and the folio is created lazily by
            // the first update method.
            if(!FileHelper.FileExists(path)) {
                Debug.Log("Deserialize folio not found");
                return;
            }

            try {
                XmlDocument xml = XmlHelper.OpenDocument(path);
                if(xml.FirstChild != null && xml.FirstChild is XmlElement) {
                    m_folioSave = FolioSave.ParseXml(xml.FirstChild as XmlElement);
                    if(m_folioSave == null)
                        Debug.LogError("Deserialize folio failed");
                }
            }
            catch(Exception exception) {
                Debug.LogError("Deserialize folio exception: " + exception.Message);
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Example with entries at levelMin 1, 5 and 10: a request for 7 returns the entry at 5. A
        /// request for 0 returns null.
        /// </summary>
        private DungeonDoors GetDungeonDoors(int levelMin) {
            DungeonDoors match = null;

            foreach(DungeonDoors doors in m_dungeonDoorSprites) {
                if(levelMin >= doors.levelMin) {
                    if(match == null || doors.levelMin > match.levelMin)
                        match = doors;
                }
            }

            return match;
        }

        private void ForceBillingDisabled() {
            m_billingEnabled = false;
            m_appUnlockPrice = string.Empty;
            m_appUnlocked = false;
            m_billingDone = false;
        }

        private void ForcePlayerConnectDisabled() {
            m_gameServicesEnabled = false;
        }

        /* Utility methods */

        private void GameServicesUpdate(GameSave gameSave, FolioSave folioSave) {
            // Nothing is sent unless services are enabled and connected. Each skipped update logs
            // a warning.
            if(!gameServicesEnabled) {
                Debug.LogWarning("Game services update disabled");
                return;
            }

            if(Singleton<UM_GameServiceManager>.Instance.ConnectionSate != UM_ConnectionState.CONNECTED) {
                Debug.LogWarning("Game services update disconnected");
                return;
            }

            if(gameSave != null) {
                int stars = gameSave.GetTotalStars();

                // Star achievements unlock at cumulative thresholds, so a total of 100 stars
                // unlocks both the 45 and the 90 achievements in the same call.
                if(stars >= 45)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("45_stars");

                if(stars >= 90)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("90_stars");

                if(stars >= 135)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("135_stars");

                // Level achievements are cumulative in the same way. For example, level 8 unlocks
                // level_1, level_4 and level_7.
                int level = gameSave.player.CalculateLevel();

                if(level >= 1)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("level_1");

                if(level >= 4)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("level_4");

                if(level >= 7)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("level_7");

                if(level >= 10) {
                    // The level 10 achievement depends on the vocation string. A vocation other
                    // than the three listed unlocks nothing.
                    if(gameSave.player.vocation == "Fighter")
                        Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("level_10_fighter");
                    else if(gameSave.player.vocation == "Ranger")
                        Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("level_10_ranger");
                    else if(gameSave.player.vocation == "Wizard")
                        Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("level_10_wizard");
                }

                if(gameSave.graduated)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("graduation");

                if(gameSave.inducted)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("hero_quest");

                // Only quest items among the player's plunders are counted, grouped by name
                // prefix. Four of one kind unlock that kind's achievement, and an unknown prefix
                // logs a warning.
                int stratsCount = 0;
                int ophurnCount = 0;
                int bohumCount = 0;
                int haturimCount = 0;

                foreach(PlunderSave plunderSave in gameSave.player.plunders) {
                    Plunder plunder = Plunder.GetBySave(plunderSave);

                    if(plunder is QuestItem) {
                        if(plunder.name.StartsWith("StratsGem"))
                            ++stratsCount;
                        else if(plunder.name.StartsWith("OphurnGem"))
                            ++ophurnCount;
                        else if(plunder.name.StartsWith("BohumGem"))
                            ++bohumCount;
                        else if(plunder.name.StartsWith("HaturimGem"))
                            ++haturimCount;
                        else
                            Debug.LogWarning("Game services update QuestItem unexpected: " + plunder.name);
                    }
                }

                if(stratsCount >= 4)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("gems_strats");

                if(ophurnCount >= 4)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("gems_ophurn");

                if(bohumCount >= 4)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("gems_bohum");

                if(haturimCount >= 4)
                    Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("gems_haturim");
            }
            else
                Debug.LogWarning("Game services update save missing");

            if(folioSave != null) {
                // Both leaderboard scores come from the folio, not the current save, so they are
                // submitted even when no save is selected.
                Singleton<UM_GameServiceManager>.Instance.SubmitScore("overall_experience", folioSave.overallExperience, 0);
                Singleton<UM_GameServiceManager>.Instance.SubmitScore("dungeons_cleared", folioSave.overallClears, 0);
            }
            else
                Debug.LogWarning("Game services update folio missing");
        }

        private void StartPlayerConnect(ConnectHandler handler) {
            Debug.Log("Initialize services connection");
            // Without a service manager instance, the handler gets FAILURE at once and services
            // stay disabled.
            if(!Singleton<UM_GameServiceManager>.HasInstance) {
                Debug.Log("Initialize services instance missing");

                if(handler != null)
                    handler(ConnectResult.FAILURE);

                return;
            }

            // Enabling and subscribing happen only on the first call with a manager present, so
            // repeated calls never add duplicate event handlers.
            if(!m_gameServicesEnabled) {
                m_gameServicesEnabled = true;

                Debug.Log("Initialize services callbacks");
                UM_GameServiceManager.OnPlayerConnected += OnServicesConnected;
                UM_GameServiceManager.OnPlayerDisconnected += OnServicesDisconnected;
                UM_GameServiceManager.ActionScoreSubmitted += OnScoreSubmitted;
            }

            // When already connected, the handler is answered at once and no timeout is armed.
            if(Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED) {
                Debug.Log("Initialize services already connected");

                if(handler != null)
                    handler(ConnectResult.SUCCESS);

                return;
            }

            // This replaces any earlier pending handler, which then is never called. The deadline
            // counts in unscaled time, so a paused time scale does not stop it.
            m_connectHandler = handler;
            m_connectTimeout = Time.unscaledTime + CONNECT_TIMEOUT_SECONDS;

            // The connect overlay appears only when a caller is waiting. Both callbacks hide it
            // again.
            if(m_connectHandler != null) {
                Debug.LogWarning("Initialize services loading");
                InterfaceStack.ShowLoading(m_connectingText, m_connectingColor);
            }

            Singleton<UM_GameServiceManager>.Instance.Connect();
        }

        private void OnServicesConnected() {
            Debug.Log("Services Connected");

            // Only a pending request is answered. Connections that happen without a waiting caller
            // just log.
            if(m_connectHandler != null) {
                Debug.Log("Services Connect success");

                InterfaceStack.HideLoading();

                m_connectHandler(ConnectResult.SUCCESS);
                m_connectHandler = null;
            }
        }

        private void OnServicesDisconnected() {
            Debug.Log("Services Disconnected");

            // Resolves a pending request as a failure. Update also calls this when the connect
            // deadline passes.
            if(m_connectHandler != null) {
                Debug.LogError("Services Connect failed");

                InterfaceStack.HideLoading();

                m_connectHandler(ConnectResult.FAILURE);
                m_connectHandler = null;
            }
        }

        private void OnScoreSubmitted(UM_LeaderboardResult result) {
            // A failed score submission is only logged; it is not retried.
            if(result.IsSucceeded == false) {
                Debug.LogError("Score submission failed: " + result.Error.Code + " / " + result.Error.Description);
            }
        }

        private string GetAppId() {
            string id = string.Empty;
            string platform = "Unknown";

            // The package id depends on whether billing is enabled, so the rating link follows the
            // same switch.
            if(instance.billingEnabled) {
                id = "com.renvalorgames.academytrial";
            }
            else {
                id = "com.renvalorgames.academy";
            }

            platform = "Google";

            if(string.IsNullOrEmpty(id))
                Debug.LogError("App ID missing for platform: " + platform);

            return id;
        }

        /* Native Rating methods */

        private void OnNativeRateUs() {
            Debug.Log("Rate Option picked");
            // Sets the stop value, so shouldShowNativeRating never becomes true again and
            // UpdateDungeonSave stops counting down.
            PlayerPrefs.SetInt(RATE_GAMES_PREF_KEY, RATE_GAMES_STOP);
        }

        private void OnNativeRateRemind() {
            Debug.Log("Remind Option picked");
            // Restarts the countdown at RATE_GAMES_DELAY, so 20 more dungeon updates are needed
            // before the prompt is due again.
            PlayerPrefs.SetInt(RATE_GAMES_PREF_KEY, RATE_GAMES_DELAY);
        }

        private void OnNativeRateDecline() {
            Debug.Log("Declined Option picked");
            // Declining stops the prompt for good, the same as rating.
            PlayerPrefs.SetInt(RATE_GAMES_PREF_KEY, RATE_GAMES_STOP);
        }
    }
}
