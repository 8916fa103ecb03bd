/*
 * Holds integer traits and aspect resists as two dictionaries with an entry for every enum value,
 * NONE included. Values change only by adding signed tunes: one at a time, from lists, or from
 * another Attributes. Modifiers therefore stack by summation, and Clear resets everything to zero.
 * The copy constructor starts from zero and adds the source, giving independent dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class Attributes
    {
        private Dictionary<TraitInfo.Kind, int> m_traits = new Dictionary<TraitInfo.Kind, int>();
        private Dictionary<AspectInfo.Kind, int> m_resists = new Dictionary<AspectInfo.Kind, int>();

        public Attributes()
        {
            Clear();
        }

        public Attributes(Attributes attributes)
        {
            Clear();
            TuneAttributes(attributes);
        }

        private void _ForceCompile()
        {
            List<TraitTune> traits = new List<TraitTune>();
            traits.Clear();

            List<AspectTune> resists = new List<AspectTune>();
            resists.Clear();
        }

        /// <summary>
        /// Seeds every defined kind with 0, so GetTrait and GetResist find a key and the += in the
        /// tune methods never meets a missing entry.
        /// </summary>
        public void Clear()
        {
            m_traits.Clear();
            foreach (TraitInfo.Kind kind in Enum.GetValues(typeof(TraitInfo.Kind)))
            {
                m_traits.Add(kind, 0);
            }

            m_resists.Clear();
            foreach (AspectInfo.Kind kind in Enum.GetValues(typeof(AspectInfo.Kind)))
            {
                m_resists.Add(kind, 0);
            }
        }

        public int GetTrait(TraitInfo.Kind trait)
        {
            return m_traits[trait];
        }

        /// <summary>
        /// Adds the signed tune, so 3 followed by -1 leaves 2. The return value is always true.
        /// </summary>
        public bool TuneTrait(TraitInfo.Kind trait, int tune)
        {
            m_traits[trait] += tune;

            return true;
        }

        public bool TuneTrait(TraitTune tune)
        {
            m_traits[tune.trait] += tune.tune;

            return true;
        }

        public void TuneTraits(IEnumerable<TraitTune> tunes)
        {
            foreach (TraitTune tune in tunes)
            {
                TuneTrait(tune);
            }
        }

        public int GetResist(AspectInfo.Kind aspect)
        {
            return m_resists[aspect];
        }

        public bool TuneResist(AspectTune tune)
        {
            m_resists[tune.aspect] += tune.tune;

            return true;
        }

        public void TuneResists(IEnumerable<AspectTune> tunes)
        {
            foreach (AspectTune tune in tunes)
            {
                TuneResist(tune);
            }
        }

        /// <summary>
        /// Adds the other object's value for every kind into this one and leaves the argument
        /// unchanged.
        /// </summary>
        public void TuneAttributes(Attributes tune)
        {
            foreach (TraitInfo.Kind kind in Enum.GetValues(typeof(TraitInfo.Kind)))
            {
                m_traits[kind] += tune.GetTrait(kind);
            }

            foreach (AspectInfo.Kind kind in Enum.GetValues(typeof(AspectInfo.Kind)))
            {
                m_resists[kind] += tune.GetResist(kind);
            }
        }
    }
}
