/*
 * Holds the data behind monsters: naming rules, serialized melee settings, an experience estimate
 * per entry, saved win and loss counts, and experience and gold settings for each level.
 * MonsterName builds display names and falls back to the species display name when no first name
 * is set. MonsterEntry turns health, defense, speed and each assault's damage into one experience
 * value, using Attack to rate each assault. MonsterFolioSave keeps victories and defeats per
 * player vocation, writes them to XML and rebuilds its totals when parsed. MonsterLevelList
 * supplies level budgets and rolls gold drops.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using QuareVia;
using FunTileCore;

namespace Dungeon
{
    [Serializable]
    public class MonsterName
    {
        public MonsterName() { }
        public MonsterName(string first, string last)
        {
            m_first = first;
            m_last = last;
        }

        /// <summary>
        /// Names ending in a lowercase s only gain an apostrophe, so Boss gives Boss' and Orc gives
        /// Orc's. Null or empty returns Their.
        /// </summary>
        public static string Posessive(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return "Their";
            }
            if (name.EndsWith("s"))
            {
                return name + "\'";
            }
            else
            {
                return name + "\'s";
            }
        }

        /// <summary>
        /// Plural rules are checked in order: a trailing f becomes ves (Wolf gives Wolves), a
        /// trailing y becomes ies (Harpy gives Harpies), ch or sh add es, and anything else adds s.
        /// Null or empty returns Them.
        /// </summary>
        public static string Plural(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return "Them";
            }
            if (name.EndsWith("f"))
            {
                return name.Substring(0, name.Length - 1) + "ves";
            }
            else if (name.EndsWith("y"))
            {
                return name.Substring(0, name.Length - 1) + "ies";
            }
            else if (name.EndsWith("ch") || name.EndsWith("sh"))
            {
                return name + "es";
            }
            return name + "s";
        }

        /// <summary>
        /// Raw fields with null mapped to empty strings and no species fallback.
        /// </summary>
        public void GetRaw(out string first, out string last)
        {
            first = m_first != null ? m_first : String.Empty;
            last = m_last != null ? m_last : String.Empty;
        }

        public string First(SpeciesInterface species)
        {
            if (!String.IsNullOrEmpty(m_first))
            {
                return m_first;
            }
            return Fallback(species);
        }

        /// <summary>
        /// Joins first and last only when both are set. A last name without a first name goes
        /// through Fallback, which pairs it with the species name.
        /// </summary>
        public string Full(SpeciesInterface species)
        {
            if (!String.IsNullOrEmpty(m_first))
            {
				if (!String.IsNullOrEmpty(m_last))
                {
                    return m_first + " " + m_last;
                }
                else
                {
                    return m_first;
                }
            }
            return Fallback(species);
        }

        /// <summary>
        /// Returns the species display name plus the last name when both exist. When the species
        /// has no display name, it logs an error and returns the last name alone. With neither, it
        /// logs an error and returns Them.
        /// </summary>
        string Fallback(SpeciesInterface species)
        {
            if (species != null && !String.IsNullOrEmpty(species.display))
            {
				if (!String.IsNullOrEmpty(m_last))
                {
                    return species.display + " " + m_last;
                }
                else
                {
                    return species.display;
                }
            }
            else if (!String.IsNullOrEmpty(m_last))
            {
                Debug.LogError("Monster species name missing");
                return m_last;
            }
            else
            {
                Debug.LogError("Monster first, last and species name missing");
            }
            return "Them";
        }

        [Header("Name")]
        [SerializeField] string m_first;
        [SerializeField] string m_last;
    }

    [Serializable]
    public class MonsterMelee
    {
        public AssaultData assault { get { return m_assault; } }
        public BoostData boost { get { return m_boost; } }
        public string animation { get { return m_animation; } }
        public bool showTrail { get { return m_showTrail; } }

        [SerializeField][Header("Assault")] AssaultData m_assault;
        [SerializeField] BoostData m_boost;
        [Header("Animation")][SerializeField] string m_animation;
        [SerializeField] bool m_showTrail;
    }

    public class MonsterEntry
    {
        /// <summary>
        /// Summary of one assault used to estimate experience.
        /// </summary>
        public struct Attack
        {
            const float RANGED_SCALE = 3.5f;
            const int ROLL_BASE = 15;
            const float ROLL_SCALE = 0.1f;
            const float ONGOING_DAMAGE_SCALE = 0.25f;
            const float BOOST_DAMAGE_SCALE = 0.5f;
            const float DAMAGE_EXPERIENCE_SCALE = 0.5f;

            public Attack(Attributes attributes, AssaultData assaultData, AssaultDamageData damageData)
            {
                // Weight is the reciprocal of the cooldown, so a cooldown of 2 gives 0.5 and a
                // cooldown of 0.5 gives 2; zero or negative cooldowns count as 1.
                m_weight = assaultData.coolDown > 0f ? 1f / assaultData.coolDown : 1f;
                m_ranged = assaultData.ranged;
                m_traitValue = attributes.GetTrait(assaultData.attack);
                // Integer division, so a max of 7 and a min of 4 average to 5.
                m_damageAverage = (damageData.normalMax + damageData.normalMin) / 2;
                m_damageOngoing = damageData.normalOngoing;
                // Boost is the average of the critical boost range plus its ongoing boost.
                m_damageBoost = (damageData.criticalBoost.boostMax + damageData.criticalBoost.boostMin) / 2 + damageData.criticalBoost.boostOngoing;
            }

            public float weight { get { return m_weight; } }
            public bool ranged { get { return m_ranged; } }
            public float rangeScale { get { return ranged ? RANGED_SCALE : 1f; } }
            public int traitValue { get { return m_traitValue; } }
            /// <summary>
            /// A trait of 15 gives 1.0, 25 gives 2.0 and 5 gives 0.0; lower traits go negative.
            /// </summary>
            public float traitScale { get { return 1f + (m_traitValue - ROLL_BASE) * ROLL_SCALE; } }
            public int damageAverage { get { return m_damageAverage; } }
            public int damageOngoing { get { return m_damageOngoing; } }
            public int damageBoost { get { return m_damageBoost; } }

            /// <summary>
            /// Worked example with hitPointScale 1: an average of 10, ongoing 4 and boost 6 gives
            /// 10 + 1 + 3 = 14, then 14 * 0.5 = 7 at traitScale 1. A ranged attack with weight 0.5
            /// multiplies this by (2.5 * 0.5) + 1 = 2.25, giving 15.75, truncated to 15.
            /// </summary>
            public int experience
            {
                get
                {
                    int value = (int)(m_damageAverage + m_damageOngoing * ONGOING_DAMAGE_SCALE + m_damageBoost * BOOST_DAMAGE_SCALE);
                    value /= Master.instance.hitPointScale;
                    return (int)(value * DAMAGE_EXPERIENCE_SCALE * traitScale * (((rangeScale - 1f) * weight) + 1f));
                }
            }

            float m_weight;
            bool m_ranged;
            int m_traitValue;
            int m_damageAverage;
            int m_damageOngoing;
            int m_damageBoost;
        }

        const int SPEED_BASE = 10;
        const float SPEED_SCALE = 0.1f;
        const int HEALTH_BASE = 0;
        const float HEALTH_EXPERIENCE_SCALE = 0.75f;
        const int DEFENSE_BASE = 10;
        const float DEFENSE_EXPERIENCE_SCALE = 1f;
        const int EXPERIENCE_BASE = 8;
        const int EXPERIENCE_SCALE = 1;

        /// <summary>
        /// Speed scale is 1 + (speed - 10) * 0.1, so speed 12 gives 1.2. Health experience is 0.75
        /// of the health trait, truncated. Defense is averaged with dispel, then 10 is subtracted,
        /// so values below 10 give negative experience. Each assault uses its first assault data,
        /// with damage calculated from these attributes. Its speed-scaled experience and its weight
        /// are summed.
        /// </summary>
        public MonsterEntry(MonsterTemplate template, Attributes attributes, List<Melee> assaults)
        {
            m_template = template;
            m_speedScale = 1f + (attributes.GetTrait(TraitInfo.Kind.SPEED) - SPEED_BASE) * SPEED_SCALE;
            m_healthTrait = attributes.GetTrait(TraitInfo.Kind.HEALTH);
            m_healthExperience = (int)(m_healthTrait * HEALTH_EXPERIENCE_SCALE);
            int defense = attributes.GetTrait(TraitInfo.Kind.DEFENSE);
            int dispel = attributes.GetTrait(TraitInfo.Kind.DISPEL);
            m_defenseTrait = (defense + dispel) / 2;
            m_defenseExperience = (int)((m_defenseTrait - DEFENSE_BASE) * DEFENSE_EXPERIENCE_SCALE);
            float attackExperienceTotal = 0f;
            float attackWeightTotal = 0f;
            int assaultCount = 0;

            for (int count = 0; count < assaults.Count; count++)
            {
                AssaultInterface assault = assaults[count];
                AssaultData assaultData = assault.GetAssaultData(0);
                AssaultDamageData damageData = assaultData.damage.CalculateDamage(attributes, assault.boostData, null, null);
                Attack attack = new Attack(attributes, assaultData, damageData);
                m_attackLevels.Add(attack);
                attackExperienceTotal += attack.experience * m_speedScale;
                attackWeightTotal += attack.weight;
                assaultCount++;
            }
            // m_attackExperience is still 0 here, so the result is the total divided by the weight
            // sum, times the weight sum over the count, which is the mean. Experiences of 10 and
            // 20 with weights 1 and 0.5 give 30 / 1.5 * 0.75 = 15. Without assaults the value is
            // 0.
            if (assaultCount > 0 && attackWeightTotal > 0f)
            {
                float attackExperienceAverage = attackExperienceTotal / attackWeightTotal;
                float attackWeightAverage = attackWeightTotal / assaultCount;
                m_attackExperience = (int)((attackExperienceAverage - m_attackExperience) * attackWeightAverage);
            }
            else
            {
                m_attackExperience = 0;
            }
            m_level = 0;
        }

        public MonsterTemplate template { get { return m_template; } }
        /// <summary>
        /// Base of 8 plus the health, defense and attack parts.
        /// </summary>
        public int experience { get { return EXPERIENCE_BASE + m_healthExperience + m_defenseExperience + m_attackExperience; } }
        public int level { get { return m_level; } }

        public void SetLevel(int level)
        {
            m_level = level;
        }

        /// <summary>
        /// Fills a debug panel. Each attack shows its weight as a percent, so a melee with weight
        /// 0.5 shows Melee50%.
        /// </summary>
        public void GetDebugDetails(SlotDetail detail)
        {
            detail.SetText("Level", m_level.ToString());
            detail.SetText("Exp", experience.ToString());
            detail.SetText("Health", m_healthTrait.ToString() + "/" + m_healthExperience);
            detail.SetText("Defense", m_defenseTrait.ToString() + "/" + m_defenseExperience);
            detail.SetText("Speed", m_speedScale.ToString("##.##"));
            detail.SetText("Attack", m_attackExperience.ToString());
            for (int count = 0; count < m_attackLevels.Count; count++)
            {
                Attack attack = m_attackLevels[count];
                detail.SetText("Attack" + count, (attack.ranged ? "Range" : "Melee") + (int)(attack.weight * 100f) + "%");
                detail.SetText("  Roll", attack.traitValue + "/" + (int)(attack.traitScale * 100f) + "%");
                detail.SetText("  Damage", attack.experience.ToString());
                detail.SetText("    Average", attack.damageAverage.ToString());
                detail.SetText("    Ongoing", attack.damageOngoing.ToString());
                detail.SetText("    Boosted", attack.damageBoost.ToString());
            }
        }

        MonsterTemplate m_template;
        int m_level;
        List<Attack> m_attackLevels = new List<Attack>();
        float m_speedScale;
        int m_healthTrait;
        int m_healthExperience;
        int m_defenseTrait;
        int m_defenseExperience;
        int m_attackExperience;
    }

    /// <summary>
    /// Win and loss counts for one monster, kept per player vocation key, with running totals
    /// across all vocations.
    /// </summary>
    public class MonsterFolioSave
    {
        public MonsterFolioSave() { }

        public string key { get { return m_key; } }
        public int allVictories { get { return m_allVictories; } }
        public int allDefeats { get { return m_allDefeats; } }

        /// <summary>
        /// Logs an error and returns null when the entry or its template key is missing.
        /// </summary>
        public static MonsterFolioSave Create(MonsterEntry monster)
        {
            MonsterFolioSave folio = null;

            if (monster == null)
            {
                Debug.LogError("MonsterFolioSave monster missing");
            }
            else if (monster.template.key == null)
            {
                Debug.LogError("MonsterFolioSave monster key missing: " + monster.template.name);
            }
            else
            {
                folio = new MonsterFolioSave();
                folio.m_key = monster.template.key;
                folio.m_allVictories = 0;
                folio.m_allDefeats = 0;
            }
            return folio;
        }


        /// <summary>
        /// Writes only the key and each vocation's own XML; the totals are not written and are
        /// rebuilt by ParseXml.
        /// </summary>
        public System.Xml.XmlElement GetXml(System.Xml.XmlDocument xmlDoc)
        {
            System.Xml.XmlElement xmlMonster = xmlDoc.CreateElement("monster");
            XmlHelper.SetAttribute(xmlDoc, xmlMonster, "key", key);
            System.Xml.XmlElement xmlVocations = XmlHelper.AppendElement(xmlDoc, xmlMonster, "vocations");
            foreach (MonsterVocationSave vocation in m_vocations.Values)
            {
                xmlVocations.AppendChild(vocation.GetXml(xmlDoc));
            }
            return xmlMonster;
        }

        /// <summary>
        /// Any wrong root name, missing key, missing vocations element, child node that is not an
        /// element, or vocation that fails to parse makes the whole result null. A duplicate
        /// vocation key keeps the first record and logs an error, and only kept records count
        /// toward the totals.
        /// </summary>
        public static MonsterFolioSave ParseXml(System.Xml.XmlElement xmlMonster)
        {
            MonsterFolioSave monster = new MonsterFolioSave();
            monster.m_allVictories = 0;
            monster.m_allDefeats = 0;
            if (xmlMonster.Name != "monster")
            {
                Debug.LogError("MonsterFolioSave name mismatch: " + xmlMonster.Name + " != monster");
                return null;
            }
            if (!XmlHelper.GetAttributeString(xmlMonster, "key", out monster.m_key))
            {
                return null;
            }
            XmlElement xmlVocations;
            if (!XmlHelper.GetElement(xmlMonster, "vocations", out xmlVocations))
            {
                Debug.LogError("MonsterFolioSave vocations missing");
                return null;
            }
            monster.m_vocations = new Dictionary<string, MonsterVocationSave>();
            foreach (XmlNode xmlNode in xmlVocations.ChildNodes)
            {
                if (xmlNode == null || xmlNode as XmlElement == null)
                {
                    Debug.LogError("MonsterFolioSave vocation element invalid: " + xmlNode.Name);
                    return null;
                }
                MonsterVocationSave vocation = MonsterVocationSave.ParseXml(xmlNode as XmlElement);
                if (vocation == null)
                {
                    return null;
                }
                if (!monster.m_vocations.ContainsKey(vocation.key))
                {
                    monster.m_vocations.Add(vocation.key, vocation);
                    monster.m_allVictories += vocation.victories;
                    monster.m_allDefeats += vocation.defeats;
                }
                else
                {
                    Debug.LogError("MonsterFolioSave vocation duplicate: " + vocation.key);
                }
            }
            return monster;
        }

        /// <summary>
        /// Finds or creates the record for the player's vocation, then increments both it and the
        /// overall total so the two stay in step.
        /// </summary>
        public void IncrementVictories(Player player)
        {
            MonsterVocationSave vocation;
            if (!m_vocations.ContainsKey(player.vocationData.key))
            {
                vocation = new MonsterVocationSave(player.vocationData.key);
                m_vocations.Add(vocation.key, vocation);
            }
            else
            {
                vocation = m_vocations[player.vocationData.key];
            }
            vocation.IncrementVictories();
            m_allVictories++;
        }

        /// <summary>
        /// Same flow as IncrementVictories, for defeats.
        /// </summary>
        public void IncrementDefeats(Player player)
        {
            MonsterVocationSave vocation;
            if (!m_vocations.ContainsKey(player.vocationData.key))
            {
                vocation = new MonsterVocationSave(player.vocationData.key);
                m_vocations.Add(vocation.key, vocation);
            }
            else
            {
                vocation = m_vocations[player.vocationData.key];
            }
            vocation.IncrementDefeats();
            m_allDefeats++;
        }

        string m_key;
        int m_allVictories;
        int m_allDefeats;
        Dictionary<string, MonsterVocationSave> m_vocations = new Dictionary<string, MonsterVocationSave>();
    }

    [Serializable]
    public class MonsterLevelList
    {
        public MonsterLevelList() { }

        public int experienceMax { get { return m_experienceMax; } }
        /// <summary>
        /// Scaled by EXPERIENCE_BUDGET_SCALE and floored; a budget of 100 at a scale of 1.5 would
        /// give 150.
        /// </summary>
        public int experienceBudget { get { return Mathf.FloorToInt(m_experienceBudget * Master.EXPERIENCE_BUDGET_SCALE); } }
        public int missionExperience { get { return m_missionExperience; } }
        public int missionGold { get { return m_missionGold; } }

        /// <summary>
        /// Clones the empty treasure asset so the shared asset is not changed. The gold roll is
        /// inclusive of m_goldMax because the int Random.Range excludes its upper bound, so the +1
        /// is needed.
        /// </summary>
        public TreasureData GetGoldDrop()
        {
            TreasureData treasure = UnityEngine.Object.Instantiate<TreasureData>(Master.instance.emptyTreasure);
            int gold = UnityEngine.Random.Range(m_goldMin, m_goldMax + 1);
            treasure.Initialize(gold, 0);
            return treasure;
        }

        [SerializeField] int m_experienceMax;
        [SerializeField] int m_experienceBudget;
        [SerializeField] int m_goldMin;
        [SerializeField] int m_goldMax;
        [SerializeField] int m_missionExperience;
        [SerializeField] int m_missionGold;
    }
}
