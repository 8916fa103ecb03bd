/*
 * Builds the text for a slot's detail panel by appending to one StringBuilder, so the order of
 * calls is the order of the lines. Constructors start with a bold title and then a value, cost or
 * skill header. The Set methods add label lines, sections, coloured paragraphs and trait lists,
 * read from gadgets, boosts, assaults and aspects. The skill constructor records whether it showed
 * a cool-down, so a later SetAttack does not repeat it. text returns the whole result.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Dungeon
{
    // Rich text of a slot's detail panel: a bold title, then "label: value" lines, sections and paragraphs.
    public class SlotDetail
    {
        public enum CoolDown
        {
            HIDE,
            SHOW
        }

        private StringBuilder m_text = new StringBuilder();
        /// <summary>
        /// Set only by the skill constructor; SetAttack reads it to avoid a second Cool Down line.
        /// </summary>
        private bool m_coolDownShown;

        public SlotDetail()
        {
        }

        public SlotDetail(string title)
        {
            m_text.Append("<b>").Append(title).Append("</b>\n");
        }

        public SlotDetail(SlotInterface slot, BoostData boost) :
            this(slot.slotDisplayName)
        {
            // The "n0" format adds group separators in the current culture, so 12500 shows as
            // 12,500 in English.
            SetText("Value", slot.slotCost.ToString("n0"));
        }

        public SlotDetail(SlotInterface slot, int cost) :
            this(slot.slotDisplayName)
        {
            SetText("Cost", cost.ToString("n0"));
        }

        public SlotDetail(SlotInterface slot, int level, int skillLevel, float coolDown, bool self, string description) :
            this(slot.slotDisplayName)
        {
            // A skill above the user's level shows a red requirement in place of its level line:
            // level 3 with skillLevel 5 gives "Requires level 5".
            if (skillLevel > level)
            {
                SetParagraph("Requires level " + skillLevel, Color.red);
            }
            else
            {
                SetText("Level", skillLevel.ToString());
            }
            if (coolDown > 0f)
            {
                SetText("Cool Down", coolDown + " turns");
                m_coolDownShown = true;
            }
            SetText("Target", self ? "Self" : "Enemy");
            // An empty title only inserts a blank line before the description.
            SetSection(string.Empty);
            SetParagraph(description, Color.white);
        }

        public string text
        {
            get { return m_text.ToString(); }
        }

        public void SetText(string label, string value)
        {
            m_text.Append(label).Append(": ").Append(value).Append('\n');
        }

        public void SetSection(string title)
        {
            // No blank line is added at the very start, so a section on an empty detail begins at
            // the top.
            if (m_text.Length > 0)
            {
                m_text.Append('\n');
            }
            if (!string.IsNullOrEmpty(title))
            {
                m_text.Append("<b>").Append(title).Append("</b>\n");
            }
        }

        public void SetParagraph(string text, Color color)
        {
            // Each channel is scaled to 0-255, truncated and written as two hex digits, so
            // Color.red gives <color=#FF0000>; alpha is left out.
            m_text.AppendFormat("<color=#{0:X2}{1:X2}{2:X2}>", (int)(color.r * 255f), (int)(color.g * 255f), (int)(color.b * 255f));
            m_text.Append(text).Append("</color>\n");
        }

        public void SetTraits(string label, List<TraitTune> tunes)
        {
            SetSection(label);
            AddTraits(tunes);
        }

        public void SetGadget(GadgetData gadget, BoostData boost, IEnumerable<TraitTune> baseTraits, int condition)
        {
            if (boost != null)
            {
                SetText("Level", "+" + boost.bonus);
            }
            // The condition line appears only for gadgets whose durability is above 0; the caller
            // supplies the percentage.
            if (gadget.durability > 0)
            {
                SetText("Condition", condition + "%");
            }
            // Lists the gadget tunes, then the extra base traits, then the boost traits, one line
            // each; equal traits are not merged, unlike GetBaseValues, which sums them.
            AddTraits(gadget.GetBaseTraits(baseTraits));
            SetBoostOnly(boost);
        }

        public void SetBoostOnly(BoostData boost)
        {
            if (boost != null)
            {
                AddTraits(boost.baseTraits);
            }
        }

        public void SetResistance(BoostData boost)
        {
            if (boost != null)
            {
                foreach (AspectTune tune in boost.baseResists)
                {
                    AspectResist resist = AspectResist.GetResist(tune.aspect);
                    // Falls back to tune.aspect's ToString when no resist info exists.
                    SetText((resist != null ? resist.label : tune.aspect.ToString()) + " Resist", tune.tune.ToString("+0;-0"));
                }
            }
        }

        public void SetAttack(AssaultData assault, BoostData boost, CoolDown coolDown, int uses = 0, int baseUses = 0)
        {
            SetText("Attack", TraitLabel(assault.attack));
            SetText("Range", assault.ranged ? assault.range.ToString() : "Melee");
            // Shown only when asked for, when the assault has a cool-down, and when the skill
            // constructor has not already shown one.
            if (coolDown == CoolDown.SHOW && assault.coolDown > 0f && !m_coolDownShown)
            {
                SetText("Cool Down", assault.coolDown + " turns");
            }
            // The uses line appears only when there is a base count: uses 2 with baseUses 5 gives
            // "Uses: 2/5".
            if (baseUses > 0)
            {
                SetText("Uses", uses + "/" + baseUses);
            }
            if (boost != null && boost.criticalAssault != null)
            {
                SetText("Critical", boost.criticalAssault.damage.aspect.label);
            }
        }

        public void SetDamage(AssaultDamage damage, Attributes attributes, BoostData boost)
        {
            // Damage is worked out from the given attributes and boost, with null for the two
            // other inputs, and yields the normal, ongoing and critical figures shown below.
            AssaultDamageData data = damage.CalculateDamage(attributes, boost, null, null);

            SetText("Damage", data.normalMin + "-" + data.normalMax + " " + damage.aspect.label);
            if (data.normalOngoing > 0)
            {
                SetText("Ongoing", data.normalOngoing.ToString());
            }
            if (boost != null && boost.criticalAssault != null)
            {
                SetText("Critical Damage", data.criticalBoost.boostMin + "-" + data.criticalBoost.boostMax);
            }
        }

        public void SetHeal(int uses, int cost)
        {
            SetText("Uses", uses.ToString());
            SetText("Cost", cost.ToString("n0"));
        }

        public void SetSkill(AssaultSkill skill)
        {
            if (skill.attackAspect != null)
            {
                SetOngoing("Attack", skill.attackAspect);
            }
            if (skill.defenseAspect != null)
            {
                SetOngoing("Defense", skill.defenseAspect);
            }
        }

        public void SetOngoing(string label, AspectInfo info)
        {
            SetText(label, info.label);
            // Duration and trait lines appear only for ongoing aspects.
            if (info.isOngoing)
            {
                SetText("Duration", info.ongoingData.duration + " turns");
                AddTraits(info.ongoingData.tunes);
            }
        }

        private void AddTraits(IEnumerable<TraitTune> tunes)
        {
            foreach (TraitTune tune in tunes)
            {
                SetText(TraitLabel(tune.trait), tune.tune.ToString("+0;-0"));
            }
        }

        private static string TraitLabel(TraitInfo.Kind kind)
        {
            TraitInfo info = TraitInfo.GetInfo(kind);
            // Missing trait info falls back to the kind's enum name.
            return info != null ? info.label : kind.ToString();
        }
    }
}
