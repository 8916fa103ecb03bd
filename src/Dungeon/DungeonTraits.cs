/*
 * Defines ScriptableObject assets for skills, equipment slots, traits and vocations, a SkillBoost
 * plunder, and a Decor base class that keeps its live instances in a static list. A SkillBoost
 * does not carry an assault of its own. On each query it asks its SkillBoostData for the boost
 * entry matching a level, and for the assault of the weapon the scene's player has selected in the
 * primary or off-hand slot, then forwards range, roll, damage and animation to that weapon. Its
 * cooldown is reset on creation, started on use and reduced each turn. SlotData, TraitInfo and
 * VocationData each fill a static registry in LoadData or LoadInfo, and their lookups log an error
 * and return null until that has run. Vocations also turn experience into a level, accumulating
 * each level's trait tunes and equipment on the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon
{
    /// <summary>
    /// Plunder asset that ties display data and a description to a list of assaults keyed by unlock
    /// level, plus the animation name and trail flag used when the skill is played.
    /// </summary>
    public class SkillAssaultData : ScriptableObject
    {
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/Skills";

        [SerializeField]
        private PlunderData m_plunder;
        [Header("Skill")]
        [TextArea(2, 5)]
        [SerializeField]
        private string m_description;
        [SerializeField]
        private List<SkillAssaultLevel> m_assaults;

        [Header("Animation")]
        [SerializeField]
        private string m_animation;
        [SerializeField]
        private bool m_showTrail;

        public PlunderData plunder
        {
            get { return m_plunder; }
        }

        public string description
        {
            get { return m_description; }
        }

        public string animation
        {
            get { return m_animation; }
        }

        public bool showTrail
        {
            get { return m_showTrail; }
        }

        /// <summary>
        /// Returns the assault with the highest level not above the requested one and reports that
        /// level. If none qualifies, it falls back to the lowest-level entry, whose level may then
        /// exceed the request. For example, with entries at levels 2 and 5, level 4 gives the
        /// level-2 assault and level 1 falls back to the level-2 entry as well. An empty list gives
        /// null with skillLevel -1.
        /// </summary>
        public AssaultData GetAssault(int level, out int skillLevel)
        {
            AssaultData first = null;
            int firstLevel = -1;
            AssaultData assault = null;
            skillLevel = -1;

            foreach (SkillAssaultLevel test in m_assaults)
            {
                // Strict comparison, so among entries with equal levels the earliest one stays the
                // fallback.
                if (first == null || test.level < firstLevel)
                {
                    first = test.assault;
                    firstLevel = test.level;
                }
                // skillLevel doubles as the best level found so far, so a later entry replaces the
                // pick only when its level is strictly higher.
                if (level >= test.level && skillLevel < test.level)
                {
                    assault = test.assault;
                    skillLevel = test.level;
                }
            }
            // Callers can spot the fallback by comparing the returned skillLevel with the level
            // they asked for, as VocationData.GetLevelAdjustments does with level 0.
            if (assault == null)
            {
                assault = first;
                skillLevel = firstLevel;
            }
            return assault;
        }
    }

    /// <summary>
    /// Skill plunder that boosts whatever assault the player's selected weapon provides. It
    /// forwards range, attack and animation queries to that weapon and adds its own cooldown and
    /// boost entry.
    /// </summary>
    public class SkillBoost : Plunder, SlotInterface, ActionInterface, AssaultInterface
    {
        /// <summary>
        /// Shared resource cache created by SetupFactory. It stays null until SetupFactory has run.
        /// </summary>
        private static PlunderResource<SkillBoost, SkillBoostData> s_resources;

        private SkillBoostData m_data;
        /// <summary>
        /// Per-instance cooldown. It is reset in InitializeSkillBoost, started by UseAction,
        /// reduced by ProcessTurn, tested by both action methods, and its fill is shown by
        /// GetSlotDisplay.
        /// </summary>
        private AssaultCoolDown m_coolDown;
        
        /// <summary>
        /// Private, so instances come only from Factory.
        /// </summary>
        private SkillBoost()
        {
        }

        /// <summary>
        /// Must run before Plunder can build a SkillBoost from SkillBoostData, because it registers
        /// the factory against both types.
        /// </summary>
        public static void SetupFactory()
        {
            s_resources = new PlunderResource<SkillBoost, SkillBoostData>(Factory, SkillBoostData.RESOURCE_FOLDER);
            Plunder.AddFactory(typeof(SkillBoost), typeof(SkillBoostData), s_resources);
        }

        /// <summary>
        /// Uses exact type checks, so a subclass of SkillBoostData or of PlunderSave is rejected. A
        /// null save is accepted because a boost restores no state beyond its data asset. Every
        /// rejection logs an error and returns null.
        /// </summary>
        private static SkillBoost Factory(ScriptableObject data, PlunderSave save)
        {
            SkillBoost boost = null;
            if (data == null)
            {
                Debug.LogError("Skill boost data missing");
            }
            else if (data.GetType() != typeof(SkillBoostData))
            {
                Debug.LogError("Skill boost data mismatch: " + data.GetType().Name);
            }
            else if (save != null && save.GetType() != typeof(PlunderSave))
            {
                Debug.LogError("Skill boost save mismatch: " + save.GetType().Name);
            }
            else
            {
                boost = new SkillBoost();
                boost.InitializeSkillBoost(data as SkillBoostData);
            }
            return boost;
        }

        /// <summary>
        /// The plunder base is set up from the asset name and display data before the data is
        /// stored. The cooldown reset makes a fresh boost usable at once.
        /// </summary>
        private void InitializeSkillBoost(SkillBoostData data)
        {
            InitializePlunder(data.name, data.plunder);
            m_data = data;
            m_coolDown.Reset();
        }

        /// <summary>
        /// Only the type name and asset name are written. Factory resets the cooldown, so a boost
        /// rebuilt from this save starts ready.
        /// </summary>
        public override PlunderSave GetSave()
        {
            return new PlunderSave()
            {
                type = GetType().Name,
                variant = m_data.name
            };
        }

        SlotData.Kind SlotInterface.slot
        {
            get { return m_data.plunder.slot; }
        }

        /// <summary>
        /// A boost has no slot key and always reports the common origin.
        /// </summary>
        string SlotInterface.slotKey
        {
            get { return null; }
        }

        PlunderData.Origin SlotInterface.slotOrigin
        {
            get { return PlunderData.Origin.COMMON; }
        }

        int SlotInterface.slotCost
        {
            get { return m_data.plunder.baseCost; }
        }

        string SlotInterface.slotDisplayName
        {
            get { return m_data.plunder.GetDisplayName(null); }
        }

        /// <summary>
        /// Available only once the player reaches the lowest boost level, because GetSkillBoost
        /// rejects the fallback entry that GetBoostLevel returns below that level.
        /// </summary>
        bool SlotInterface.IsSlotAvailable(int level)
        {
            return ((AssaultInterface)this).GetSkillBoost(level) != null;
        }

        /// <summary>
        /// Builds the slot icon from the boost's own sprite. The aspect badge comes from the attack
        /// aspect if there is one, otherwise from the defense aspect, and is shown only when that
        /// aspect's slotDisplay is set.
        /// </summary>
        SlotDisplay SlotInterface.GetSlotDisplay(int level)
        {
            SlotDisplay display = new SlotDisplay();
            display.icon = m_data.plunder.uiSprite;
            display.material = Master.instance.uiMaterial;
            AssaultSkill skill = m_data.GetBoostLevel(level);
            AspectInfo aspect = null;

            if (skill != null)
            {
                if (skill.attackAspect != null)
                {
                    aspect = skill.attackAspect;
                }
                else if (skill.defenseAspect != null)
                {
                    aspect = skill.defenseAspect;
                }
            }
            if (aspect != null && aspect.slotDisplay)
            {
                display.aspect = aspect.iconSprite;
            }
            else
            {
                display.aspect = null;
            }
            // The cooldown fill and rate text appear only for a positive cooldown. For example, a
            // coolDown of 3 gives the rate "t3". Without one, the icon shows full with no rate.
            if (skill != null && skill.coolDown > 0f)
            {
                display.fill = m_coolDown.fill;
                display.rate = "t" + skill.coolDown;
            }
            else
            {
                display.fill = 1f;
                display.rate = string.Empty;
            }
            return display;
        }

        /// <summary>
        /// With no boost entries at all, the detail is built with skillLevel -1 and a zero cooldown
        /// and gets no skill section.
        /// </summary>
        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            AssaultSkill skill = m_data.GetBoostLevel(level);
            int skillLevel = -1;
            float coolDown = 0f;

            if (skill != null)
            {
                skillLevel = skill.level;
                coolDown = skill.coolDown;
            }
            SlotDetail detail = new SlotDetail(this, level, skillLevel, coolDown, false, m_data.description);

            if (skill != null)
            {
                detail.SetSkill(skill);
            }
            return detail.text;
        }

        /// <summary>
        /// Adds one icon-only value for each aspect the boost entry has, attack first. The list is
        /// empty when there is no entry.
        /// </summary>
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
            List<SlotValueData> list = new List<SlotValueData>();
            AssaultSkill skill = m_data.GetBoostLevel(level);

            if (skill != null)
            {
                if (skill.attackAspect != null)
                {
                    SlotValueData value = new SlotValueData(skill.attackAspect.iconSprite, string.Empty);
                    list.Add(value);
                }
                if (skill.defenseAspect != null)
                {
                    SlotValueData value = new SlotValueData(skill.defenseAspect.iconSprite, string.Empty);
                    list.Add(value);
                }
            }
            return list;
        }

        /// <summary>
        /// The action targets another piece rather than the actor.
        /// </summary>
        bool ActionInterface.selfAction
        {
            get { return false; }
        }

        SlotDisplay ActionInterface.GetActionDisplay(int level)
        {
            return ((SlotInterface)this).GetSlotDisplay(level);
        }

        /// <summary>
        /// Guards run in order: the actor must be a Player, the chosen weapon must supply an
        /// assault, the target must be assaultable, the boost must be unlocked, the weapon must
        /// return assault data, the cooldown must be idle, and the target must be in range by path
        /// distance. Only the first two failures log an error. Every failure returns false with
        /// default-constructed roll and damage data.
        /// </summary>
        bool ActionInterface.ActionAvailable(Character actor, Attributes actorStats, Piece target, Attributes targetStats, out AssaultRollData rollData, out AssaultDamageData damageData)
        {
            if ((actor as Player) == null)
            {
                Debug.LogError("Skill boost actor not player: " + actor.name);
            }
            else if (m_data.GetPlayerAssault(actor as Player) == null)
            {
                Debug.LogError("Skill boost has no assault: " + name);
            }
            else if (target != null && target.assaultable)
            {
                AssaultSkill boost = m_data.GetBoostLevel(actor.level);

                // The level test rejects the fallback entry GetBoostLevel returns when the actor
                // is below every boost level.
                if (boost != null && boost.level <= actor.level)
                {
                    AssaultInterface assault = m_data.GetPlayerAssault(actor as Player);

                    if (assault != null)
                    {
                        AssaultData data = assault.GetAssaultData(actor.level);

                        if (data != null && m_coolDown.cooling == false)
                        {
                            float distance = actor.mapPosition.PathDistanceTo(target.mapPosition);

                            if (data.AssaultInRange(target, distance))
                            {
                                // The roll uses the weapon's assault data with this boost passed
                                // as the assault source. Damage combines the weapon's boostData
                                // with this skill's boost entry.
                                rollData = data.CalculateAttack(this, actor.level, actorStats, targetStats);
                                damageData = data.damage.CalculateDamage(actorStats, assault.boostData, boost, targetStats);
                                return true;
                            }
                        }
                    }
                }
            }
            rollData = new AssaultRollData();
            damageData = new AssaultDamageData();
            return false;
        }

        /// <summary>
        /// Repeats the player, assault, target and cooldown checks and logs any failure. Boost
        /// level and range are not tested here; those are checked only in ActionAvailable.
        /// </summary>
        Piece.Action ActionInterface.UseAction(Character actor, Piece target)
        {
            if ((actor as Player) == null)
            {
                Debug.LogError("Skill boost actor not player: " + actor.name);
            }
            else if (m_data.GetPlayerAssault(actor as Player) == null)
            {
                Debug.LogError("Skill boost has no assault: " + name);
            }
            else if (target == null || target.assaultable == false)
            {
                Debug.LogError("Skill boost target invalid: " + name);
            }
            else if (m_coolDown.cooling)
            {
                Debug.LogError("Skill boost cooling down: " + name);
            }
            else
            {
                AssaultSkill boost = m_data.GetBoostLevel(actor.level);
                // The cooldown starts before the assault is handled. A missing boost entry starts
                // a zero cooldown.
                m_coolDown.Start(boost != null ? boost.coolDown : 0f);
                // Passes this boost, so the assault handling reads SkillBoost's AssaultInterface
                // members, which forward to the weapon.
                return actor.HandleAssaultAction(target, this);
            }
            return Piece.Action.NONE;
        }

        /// <summary>
        /// Read from the current scene player's weapon, not from the actor passed to the action
        /// methods. Null when no matching weapon assault exists.
        /// </summary>
        BoostData AssaultInterface.boostData
        {
            get
            {
                AssaultInterface assault = m_data.GetPlayerAssault(GameScene.instance.player);
                return assault != null ? assault.boostData : null;
            }
        }

        /// <summary>
        /// Null when the level is below every boost entry, or when there are no entries at all.
        /// </summary>
        AssaultSkill AssaultInterface.GetSkillBoost(int level)
        {
            AssaultSkill boost = m_data.GetBoostLevel(level);
            return boost != null && boost.level <= level ? boost : null;
        }

        /// <summary>
        /// Forwards to the weapon's assault data only while the boost is unlocked at this level.
        /// </summary>
        AssaultData AssaultInterface.GetAssaultData(int level)
        {
            if (((AssaultInterface)this).GetSkillBoost(level) != null)
            {
                AssaultInterface assault = m_data.GetPlayerAssault(GameScene.instance.player);

                if (assault != null)
                {
                    return assault.GetAssaultData(level);
                }
            }
            return null;
        }

        /// <summary>
        /// Animation and trail come from the weapon. Without a matching weapon, the outputs are an
        /// empty name and false, and the method returns false.
        /// </summary>
        bool AssaultInterface.GetAnimation(out string animation, out bool showTrail)
        {
            AssaultInterface assault = m_data.GetPlayerAssault(GameScene.instance.player);

            if (assault != null)
            {
                return assault.GetAnimation(out animation, out showTrail);
            }
            animation = string.Empty;
            showTrail = false;
            return false;
        }

        /// <summary>
        /// Nothing to clear; the cooldown is already started in UseAction.
        /// </summary>
        void AssaultInterface.AssaultComplete()
        {
        }

        public override SlotInterface slotInterface
        {
            get { return this; }
        }
        
        /// <summary>
        /// Advances the cooldown by the time this turn consumed and returns what Reduce reports.
        /// </summary>
        public override bool ProcessTurn(float turnDeltaTime)
        {
            return m_coolDown.Reduce(turnDeltaTime);
        }
    }

    /// <summary>
    /// Asset for a skill boost: display data, a description, which weapon it boosts, and the boost
    /// entries keyed by level.
    /// </summary>
    public class SkillBoostData : ScriptableObject
    {
        /// <summary>
        /// PRIMARY selects the primary slot and requires a COMBAT attack. SECONDARY selects the
        /// off-hand slot and requires an AIM attack.
        /// </summary>
        public enum Weapon
        {
            PRIMARY = 0,
            SECONDARY = 1
        }

        /// <summary>
        /// Same folder as SkillAssaultData. Resources.LoadAll filters by type, so each loader picks
        /// up only its own assets.
        /// </summary>
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/Skills";

        [SerializeField]
        private PlunderData m_plunder;
        [Header("Skill")]
        [SerializeField]
        [TextArea(2, 5)]
        private string m_description;
        [SerializeField]
        private Weapon m_weapon;
        [SerializeField]
        private List<AssaultSkill> m_boosts;

        public PlunderData plunder
        {
            get { return m_plunder; }
        }

        public string description
        {
            get { return m_description; }
        }

        /// <summary>
        /// Same rule as SkillAssaultData.GetAssault: the highest entry not above the level, else
        /// the lowest entry. For example, with boosts at 3 and 6, level 7 gives 6, and level 2
        /// falls back to 3, which callers reject by checking level &lt;= requested. An empty list
        /// gives null.
        /// </summary>
        public AssaultSkill GetBoostLevel(int level)
        {
            AssaultSkill first = null;
            AssaultSkill boost = null;

            foreach (AssaultSkill test in m_boosts)
            {
                if (first == null || test.level < first.level)
                {
                    first = test;
                }
                if (level >= test.level)
                {
                    if (boost == null || boost.level < test.level)
                    {
                        boost = test;
                    }
                }
            }
            return boost != null ? boost : first;
        }

        /// <summary>
        /// Returns the selected weapon's assault only if it implements AssaultInterface, has
        /// assault data at the player's level, and attacks with the kind this boost requires. Null
        /// otherwise. Errors are logged for a missing player, missing assault data, or a primary
        /// slot without an assault. An off-hand slot without an assault, or a kind mismatch,
        /// returns null silently.
        /// </summary>
        public AssaultInterface GetPlayerAssault(Player player)
        {
            if (player != null)
            {
                SlotData.Kind slot = m_weapon == Weapon.PRIMARY ? SlotData.Kind.PRIMARY : SlotData.Kind.OFF_HAND;
                // The selection index is required by the call but not used here.
                int index;
                Plunder selected = player.inventory.GetSlotSelection(slot, out index);

                if (selected is AssaultInterface)
                {
                    AssaultInterface assault = selected as AssaultInterface;
                    AssaultData data = assault.GetAssaultData(player.level);

                    if (data != null)
                    {
                        if (m_weapon == Weapon.PRIMARY && data.attack == TraitInfo.Kind.COMBAT)
                        {
                            return assault;
                        }
                        else if (m_weapon == Weapon.SECONDARY && data.attack == TraitInfo.Kind.AIM)
                        {
                            return assault;
                        }
                    }
                    else
                    {
                        Debug.LogError("Skill boost assault data missing: " + selected.name);
                    }
                }
                else if (m_weapon == Weapon.PRIMARY)
                {
                    Debug.LogError("Skill boost primary assault missing");
                }
            }
            else
            {
                Debug.LogError("Skill boost player missing");
            }
            return null;
        }
    }

    /// <summary>
    /// Per-slot-kind display text, equip and clear prompts and default item, kept in a static
    /// registry keyed by kind.
    /// </summary>
    public class SlotData : ScriptableObject
    {
        public enum Kind
        {
            NONE = 0,
            HELMET = 1,
            ARMOR = 2,
            BOOT = 3,
            PRIMARY = 4,
            OFF_HAND = 5,
            RING = 6,
            POTION = 7,
            SCROLL = 8,
            SKILL = 9,
            QUEST_ITEM = 10,
            SKILL_STRONG = 11
        }

        public const string RESOURCE_FOLDER = "Dungeon/Characters/Slots";

        /// <summary>
        /// Filled by LoadData and never cleared, so a second LoadData call logs every kind as a
        /// duplicate.
        /// </summary>
        private static Dictionary<Kind, SlotData> s_data = new Dictionary<Kind, SlotData>();

        [SerializeField]
        private Kind m_kind;
        [SerializeField]
        private string m_display;
        [SerializeField]
        private string m_equipText;
        [SerializeField]
        private string m_clearText;
        [SerializeField]
        private ScriptableObject m_defaultItem;

        public Kind kind
        {
            get { return m_kind; }
        }

        public string display
        {
            get { return m_display; }
        }

        public string equipText
        {
            get { return m_equipText; }
        }

        public string clearText
        {
            get { return m_clearText; }
        }

        public ScriptableObject defaultItem
        {
            get { return m_defaultItem; }
        }

        /// <summary>
        /// Loads every SlotData asset in the folder. Assets of kind NONE are rejected, and for
        /// duplicate kinds the first asset loaded is kept. Afterwards, each enum kind other than
        /// NONE that is still absent is logged.
        /// </summary>
        public static void LoadData()
        {
            SlotData[] loaded = Resources.LoadAll<SlotData>(RESOURCE_FOLDER);

            foreach (SlotData data in loaded)
            {
                if (data.kind == Kind.NONE)
                {
                    Debug.LogError("Slot data kind NONE");
                }
                else if (s_data.ContainsKey(data.m_kind) == false)
                {
                    s_data.Add(data.m_kind, data);
                }
                else
                {
                    Debug.LogError("Duplicate slot data: " + data.m_kind);
                }
            }
            foreach (Kind test in Enum.GetValues(typeof(Kind)))
            {
                if (test != Kind.NONE && s_data.ContainsKey(test) == false)
                {
                    Debug.LogError("Missing slot data: " + test);
                }
            }
        }

        /// <summary>
        /// Logs and returns null for an unregistered kind, including every kind before LoadData has
        /// run.
        /// </summary>
        public static SlotData GetData(Kind kind)
        {
            if (s_data.ContainsKey(kind))
            {
                return s_data[kind];
            }
            Debug.LogError("No slot data: " + kind);
            return null;
        }
    }

    /// <summary>
    /// Serializable pair of a trait kind and an integer adjustment. VocationLevel hands lists of
    /// these to Attributes.TuneTraits.
    /// </summary>
    [System.Serializable]
    public struct TraitTune
    {
        [SerializeField]
        private TraitInfo.Kind m_trait;
        [SerializeField]
        private int m_tune;

        public TraitTune(TraitInfo.Kind trait, int tune)
        {
            m_trait = trait;
            m_tune = tune;
        }

        public TraitInfo.Kind trait
        {
            get { return m_trait; }
        }

        public int tune
        {
            get { return m_tune; }
        }
    }

    /// <summary>
    /// Display data for one trait kind: label, colour, icon and a scaled-value flag, kept in a
    /// static registry.
    /// </summary>
    public class TraitInfo : ScriptableObject
    {
        public enum Kind
        {
            NONE = 0,
            HEALTH = 1,
            SPEED = 2,
            COMBAT = 3,
            AIM = 4,
            DEFENSE = 5,
            MAGIC = 6,
            DISPEL = 7,
            DAMAGE_HEALTH = 8,
            DAMAGE_MAGIC = 9,
            DAMAGE_AIM = 10,
        }

        public const string RESOURCE_FOLDER = "Dungeon/Characters/Traits";

        private static Dictionary<Kind, TraitInfo> s_dataAll = new Dictionary<Kind, TraitInfo>();

        [SerializeField]
        private Kind m_kind;
        [SerializeField]
        private string m_label;
        [SerializeField]
        private Color m_color;
        [SerializeField]
        private Sprite m_iconSprite;
        [SerializeField]
        private bool m_scaledValue;

        public Kind kind
        {
            get { return m_kind; }
        }

        public string label
        {
            get { return m_label; }
        }

        public Color color
        {
            get { return m_color; }
        }

        public Sprite iconSprite
        {
            get { return m_iconSprite; }
        }

        public bool scaledValue
        {
            get { return m_scaledValue; }
        }

        /// <summary>
        /// Same loading rules as SlotData.LoadData: NONE is rejected, the first duplicate is kept,
        /// and missing kinds are reported.
        /// </summary>
        public static void LoadInfo()
        {
            TraitInfo[] loaded = Resources.LoadAll<TraitInfo>(RESOURCE_FOLDER);

            foreach (TraitInfo info in loaded)
            {
                if (info.kind == Kind.NONE)
                {
                    Debug.LogError("Trait kind NONE");
                }
                else if (s_dataAll.ContainsKey(info.m_kind) == false)
                {
                    s_dataAll.Add(info.m_kind, info);
                }
                else
                {
                    Debug.LogError("Duplicate info: " + info.m_kind);
                }
            }
            foreach (Kind test in Enum.GetValues(typeof(Kind)))
            {
                if (test != Kind.NONE && s_dataAll.ContainsKey(test) == false)
                {
                    Debug.LogError("Missing info: " + test);
                }
            }
        }

        /// <summary>
        /// Logs and returns null when the kind is absent, including before LoadInfo has run.
        /// </summary>
        public static TraitInfo GetInfo(Kind kind)
        {
            if (s_dataAll.ContainsKey(kind))
            {
                return s_dataAll[kind];
            }
            Debug.LogError("No trait: " + kind);
            return null;
        }
    }

    /// <summary>
    /// One item to ready at game start together with its auto-use flag. Read by
    /// VocationData.InitialSave.
    /// </summary>
    [System.Serializable]
    public class VocationReady
    {
        [SerializeField]
        private ScriptableObject m_plunder;
        [SerializeField]
        private bool m_autoUse;

        public ScriptableObject plunder
        {
            get { return m_plunder; }
        }

        public bool autoUse
        {
            get { return m_autoUse; }
        }
    }

    /// <summary>
    /// What one vocation level grants: trait adjustments and equipment assets.
    /// </summary>
    [System.Serializable]
    public class VocationLevel
    {
        [SerializeField]
        private List<TraitTune> m_traitTunes;
        [SerializeField]
        private List<ScriptableObject> m_equipment;

        public List<TraitTune> traitTunes
        {
            get { return m_traitTunes; }
        }

        public List<ScriptableObject> equipment
        {
            get { return m_equipment; }
        }

        public void TuneAttributes(Attributes tune)
        {
            tune.TuneTraits(m_traitTunes);
        }

        /// <summary>
        /// Appends to the caller's list. Assets that Plunder.GetByData does not resolve are
        /// skipped.
        /// </summary>
        public void AddEquipment(List<Plunder> equipment)
        {
            foreach (ScriptableObject plunderData in m_equipment)
            {
                Plunder plunder = Plunder.GetByData(plunderData);

                if (plunder != null)
                {
                    equipment.Add(plunder);
                }
            }
        }
    }

    /// <summary>
    /// Vocation asset with a characteristic, starting equipment and readied items, and one
    /// VocationLevel per character level from 0 to the maximum.
    /// </summary>
    public class VocationData : ScriptableObject
    {
        public const string RESOURCE_FOLDER = "Dungeon/Characters/Vocations";

        /// <summary>
        /// Both are filled together in LoadData. The list is sorted by characteristic display name,
        /// and the dictionary is keyed by asset name.
        /// </summary>
        private static List<VocationData> s_vocations = new List<VocationData>();
        private static Dictionary<string, VocationData> s_byName = new Dictionary<string, VocationData>();

        [Header("Base")]
        [SerializeField]
        private CharacteristicData m_characteristic;
        [SerializeField]
        private List<ScriptableObject> m_startEquipment;
        [SerializeField]
        private List<VocationReady> m_startReadied;
        [Header("Levels")]
        [SerializeField]
        private List<VocationLevel> m_levels;

        public string key
        {
            get { return name; }
        }

        public CharacteristicData characteristic
        {
            get { return m_characteristic; }
        }

        /// <summary>
        /// Duplicates by asset name are skipped, keeping the first. The sort reads
        /// characteristic.display, so every vocation needs a characteristic.
        /// </summary>
        public static void LoadData()
        {
            VocationData[] loaded = Resources.LoadAll<VocationData>(RESOURCE_FOLDER);

            foreach (VocationData data in loaded)
            {
                if (s_byName.ContainsKey(data.name) == false)
                {
                    s_vocations.Add(data);
                    s_byName.Add(data.name, data);
                }
                else
                {
                    Debug.LogError("Duplicate vocation: " + data.name);
                }
            }
            s_vocations.Sort(new System.Comparison<VocationData>(
                (a, b) => { return a.characteristic.display.CompareTo(b.characteristic.display); }
                ));
        }

        /// <summary>
        /// Returns a copy, so callers cannot reorder the static list. Counting from s_byName works
        /// because the list and dictionary always grow together.
        /// </summary>
        public static List<VocationData> GetVocations()
        {
            List<VocationData> list = new List<VocationData>();
            
            for (int i = 0; i < s_byName.Count; i++)
            {
                list.Add(s_vocations[i]);
            }
            return list;
        }

        public static VocationData GetVocation(string name)
        {
            if (s_byName.ContainsKey(name))
            {
                return s_byName[name];
            }
            Debug.LogError("No vocation: " + name);
            return null;
        }

        /// <summary>
        /// Total experience needed to reach a level, with the threshold for the next level in
        /// nextExperience. Each step's cost grows by 2000 + i*1000. For example, level 0 needs 0
        /// with next 2000, level 1 needs 2000 with next 7000, and level 2 needs 7000 with next
        /// 16000. Levels above the maximum are clamped, the maximum level reports next as -1, and a
        /// negative level needs 0.
        /// </summary>
        public static int GetExperienceFromLevel(int level, out int nextExperience)
        {
            if (level > Character.MAXIMUM_LEVEL)
            {
                level = Character.MAXIMUM_LEVEL;
            }
            int experience = 0;
            int levelUp = 2000;

            for (int i = 1; i <= level; i++)
            {
                experience += levelUp;
                levelUp += 2000 + i * 1000;
            }
            if (level < Character.MAXIMUM_LEVEL)
            {
                nextExperience = experience + levelUp;
            }
            else
            {
                nextExperience = -1;
            }
            return experience;
        }

        /// <summary>
        /// Clears tune and replaces the caller's equipment list. It then applies each level's tunes
        /// and equipment from level 0 upward, stopping at the first level whose successor needs
        /// more experience than given. For example, 8000 experience applies levels 0, 1 and 2 and
        /// returns 2, since level 3 needs 16000. With fewer entries than expected, it returns the
        /// entry count.
        /// </summary>
        public int GetLevelFromExperience(int experience, Attributes tune, ref List<Plunder> equipment)
        {
            int level = 0;

            tune.Clear();
            equipment = new List<Plunder>();

            // Expects exactly one entry for each level from 0 through the maximum. Any other count
            // is only logged.
            if (m_levels.Count != (Character.MAXIMUM_LEVEL + 1))
            {
                Debug.LogError("VocationData level count does not match player maximum + 1: " + m_levels.Count);
            }
            for (; level < m_levels.Count; level++)
            {
                m_levels[level].TuneAttributes(tune);
                m_levels[level].AddEquipment(equipment);
                int nextExperience;
                if (level == Character.MAXIMUM_LEVEL || experience < GetExperienceFromLevel(level + 1, out nextExperience))
                {
                    break;
                }
            }
            return level;
        }

        /// <summary>
        /// Returns the text for a level's trait increases, if that level exists. It also reports
        /// which skill among level 0's equipment unlocks at this level. Each skill kind is queried
        /// at level 0, whose fallback yields its lowest level, and that level is compared with the
        /// requested one. The first match wins. m_levels[0] is read whatever the level, so the list
        /// must be non-empty.
        /// </summary>
        public string GetLevelAdjustments(int level, out PlunderData skillData)
        {
            SlotDetail detail = new SlotDetail();

            if (level >= 0 && level < m_levels.Count)
            {
                detail.SetTraits("Increases", m_levels[level].traitTunes);
            }
            skillData = null;

            foreach (ScriptableObject data in m_levels[0].equipment)
            {
                if (data is SkillAspectData)
                {
                    SkillAspectData skill = data as SkillAspectData;
                    SkillAspectLevel aspect = skill.GetAspectLevel(0);

                    if (aspect != null)
                    {
                        if (level == aspect.level)
                        {
                            skillData = skill.plunder;
                            break;
                        }
                    }
                }
                else if (data is SkillAssaultData)
                {
                    SkillAssaultData skill = data as SkillAssaultData;
                    int skillLevel;
                    AssaultData assault = skill.GetAssault(0, out skillLevel);

                    if (assault != null)
                    {
                        if (level == skillLevel)
                        {
                            skillData = skill.plunder;
                            break;
                        }
                    }
                }
                else if (data is SkillBoostData)
                {
                    SkillBoostData skill = data as SkillBoostData;
                    AssaultSkill boost = skill.GetBoostLevel(0);

                    if (boost != null)
                    {
                        if (level == boost.level)
                        {
                            skillData = skill.plunder;
                            break;
                        }
                    }
                }
            }
            return detail.text;
        }

        /// <summary>
        /// Builds the starting save in order: an empty potion, an empty treasure holding the
        /// starting gold, then the vocation's start equipment, skipping anything that does not
        /// resolve.
        /// </summary>
        public void InitialSave(out List<PlunderSave> equipment, out List<ReadySave> readied)
        {
            equipment = new List<PlunderSave>();

            Potion emptyPotion = Plunder.GetByData(Master.instance.emptyPotion) as Potion;
            if (emptyPotion != null)
            {
                equipment.Add(emptyPotion.GetSave());
            }
            Treasure emptyTreasure = Plunder.GetByData(Master.instance.emptyTreasure) as Treasure;
            if (emptyTreasure != null)
            {
                // Gold is added before GetSave is called on the treasure.
                emptyTreasure.Add(Master.instance.startGold, 0);
                equipment.Add(emptyTreasure.GetSave());
            }
            foreach (ScriptableObject data in m_startEquipment)
            {
                Plunder plunder = Plunder.GetByData(data);

                if (plunder != null)
                {
                    equipment.Add(plunder.GetSave());
                }
            }
            // One ReadySave is added per configured entry even when its plunder does not resolve;
            // such an entry gets a null plunder and autoUse false.
            readied = new List<ReadySave>();

            foreach (VocationReady data in m_startReadied)
            {
                ReadySave save = new ReadySave();
                Plunder plunder = Plunder.GetByData(data.plunder);
            
                if (plunder != null)
                {
                    save.plunder = plunder.GetSave();
                    save.autoUse = data.autoUse;
                }
                else
                {
                    save.plunder = null;
                    save.autoUse = false;
                }
                readied.Add(save);
            }
        }
    }

    /// <summary>
    /// Abstract Piece for scenery. Each instance adds itself to a shared static list while it is
    /// listed.
    /// </summary>
    public abstract class Decor : Piece
    {
        private static List<Decor> s_decors = new List<Decor>();

        /// <summary>
        /// Guards against adding the same decor twice or removing one that was never added.
        /// </summary>
        private bool m_decorAdded;
        
        protected Decor()
        {
        }
        
        protected void InitializeDecor(string name, QuareVia.Int2 pos)
        {
            InitializePiece(name, pos);
        }
        
        protected override void Release()
        {
            base.Release();
        }

        /// <summary>
        /// The base list is updated first. A repeat add only warns and leaves a single entry.
        /// </summary>
        protected override void ListAdd()
        {
            base.ListAdd();

            if (m_decorAdded == false)
            {
                s_decors.Add(this);
                m_decorAdded = true;
            }
            else
            {
                Debug.LogWarning("Decor not added: " + name);
            }
        }

        /// <summary>
        /// Undoes ListAdd in reverse order: the decor entry is removed before the base removal. A
        /// remove without a prior add only warns.
        /// </summary>
        protected override void ListRemove()
        {
            if (m_decorAdded)
            {
                s_decors.Remove(this);
                m_decorAdded = false;
            }
            else
            {
                Debug.LogWarning("Decor not removed: " + name);
            }
            base.ListRemove();
        }
    }
}
