/*
 * Base for one live mission instance, holding its position in MissionList's active list, its
 * display title, level and arena. Subclass constructors must call InitializeItem and supply the
 * template, reward, tracker and save. The protected Substitute helpers replace angle-bracket
 * tokens in template text through ReplaceToken. When asked for color, they wrap each replacement
 * in a Unity rich-text color tag.
 */
using UnityEngine;

namespace Dungeon
{
    public abstract class MissionItem
    {
        public enum Color
        {
            NO,
            YES
        }

        /// <summary>
        /// Color names inserted into "&lt;color=...&gt;" tags when a substitution is asked for
        /// Color.YES.
        /// </summary>
        protected const string AREA_COLOR   = "aqua";
        protected const string BREED_COLOR  = "red";
        protected const string NAME_COLOR   = "yellow";
        protected const string NUMBER_COLOR = "lime";
        protected const string PLUNDER_COLOR = "orange";

        // RUNTIME

        private int m_index;

        private string         m_title;
        private int            m_level;
        private ArenaInterface m_arena;

        //-----
        // INTERFACE
        //-----

        protected MissionItem() {}

        public int index { get { return m_index; } }

        public string title { get { return m_title; } }
        /// <summary>
        /// Virtual so a subclass can report a level other than the one stored at initialization.
        /// </summary>
        public virtual int level { get { return m_level; } }
        public ArenaInterface arena { get { return m_arena; } }

        public abstract MissionTemplate template { get; }

        public abstract Reward GetReward(VocationData vocation, MissionData.View view);
        public abstract MissionTracker GetTracker();
        public abstract MissionSave GetSave();

        /// <summary>
        /// Without this call every field keeps its default, and the index, title and arena would be
        /// empty.
        /// </summary>
        protected void InitializeItem(int index, string title, int level, ArenaInterface arena)
        {
            m_index = index;
            m_title = title;
            m_level = level;
            m_arena = arena;
        }

        /// <summary>
        /// MissionList.RemoveMission calls this for each item that shifts down after a removal,
        /// keeping index equal to the list position that ValidateMission checks.
        /// </summary>
        public void FixIndex(int index) { m_index = index; }

        protected string SubstituteSpeciesAndRegion(string text, string species, Color color)
        {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }

            // A null arena still produces readable text by using the fallback "this region".
            string region = (arena != null) ? arena.display : "this region";
            text = ReplaceToken(text, "<region>", region, (color == Color.YES) ? AREA_COLOR : null);
            // The possessive form is derived from the plain region text, and the color tag then
            // wraps the whole derived word.
            text = ReplaceToken(text, "<region's>", MonsterName.Posessive(region), (color == Color.YES) ? AREA_COLOR : null);

            // An empty species falls back to "monster", so "<breeds>" becomes MonsterName.Plural
            // of "monster".
            string breed = string.IsNullOrEmpty(species) ? "monster" : species;
            text = ReplaceToken(text, "<breed>", breed, (color == Color.YES) ? BREED_COLOR : null);
            text = ReplaceToken(text, "<breeds>", MonsterName.Plural(breed), (color == Color.YES) ? BREED_COLOR : null);

            return text;
        }

        protected string SubstituteName(string text, MonsterName monsterName, SpeciesInterface species, Color color)
        {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }

            // Without a name, both the first and the full forms become "someone".
            string first = (monsterName != null) ? monsterName.First(species) : "someone";
            string name = (monsterName != null) ? monsterName.Full(species) : "someone";

            text = ReplaceToken(text, "<first>", first, (color == Color.YES) ? NAME_COLOR : null);
            text = ReplaceToken(text, "<first's>", MonsterName.Posessive(first), (color == Color.YES) ? NAME_COLOR : null);
            text = ReplaceToken(text, "<name>", name, (color == Color.YES) ? NAME_COLOR : null);
            text = ReplaceToken(text, "<name's>", MonsterName.Posessive(name), (color == Color.YES) ? NAME_COLOR : null);

            return text;
        }

        protected string SubstitutePlunder(string text, Plunder plunder, Color color)
        {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }

            // A null plunder is shown as "reward".
            string name = (plunder != null) ? plunder.slotInterface.slotDisplayName : "reward";
            text = ReplaceToken(text, "<plunder>", name, (color == Color.YES) ? PLUNDER_COLOR : null);

            return text;
        }

        /// <summary>
        /// Every occurrence of the token is replaced. For example, token "&lt;breed&gt;" with
        /// replace "rat" and color "red" gives "&lt;color=red&gt;rat&lt;/color&gt;". An empty
        /// replacement deletes the token, and text without the token comes back unchanged.
        /// </summary>
        protected string ReplaceToken(string text, string token, string replace, string color)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(token) || !text.Contains(token)) {
                return text;
            }

            if (!string.IsNullOrEmpty(replace)) {
                string colored = string.IsNullOrEmpty(color) ? replace : ("<color=" + color + ">" + replace + "</color>");
                return text.Replace(token, colored);
            }

            return text.Replace(token, string.Empty);
        }
    }
}
