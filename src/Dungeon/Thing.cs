/*
 * Serves as the base for named dungeon objects, which join a static list on ListAdd and leave it
 * on Release. DestroyThings releases every registered thing, walking backwards because the base
 * Release removes each thing from that list. A flag guards against adding or removing twice,
 * logging a warning instead. Subclasses extend these hooks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public abstract class Thing
    {
        private static List<Thing> s_things = new List<Thing>();

        private string m_name;
        private bool m_thingAdded;

        protected Thing()
        {
            // do nothing
        }

        public string name { get { return m_name; } }

        public static void DestroyThings()
        {
            for (int i = s_things.Count - 1; i >= 0; i--)
                s_things[i].Release();
        }

        /// <summary>
        /// Wraps Unity's Object.Instantiate and DestroyImmediate for subclasses, since Thing itself
        /// is not a Unity Object.
        /// </summary>
        protected static Object Instantiate(Object original)
        {
            return Object.Instantiate(original);
        }

        protected static void DestroyImmediate(Object obj)
        {
            Object.DestroyImmediate(obj);
        }

        protected void InitializeThing(string name)
        {
            m_name = name;
        }

        protected virtual void Release()
        {
            ListRemove();
        }

        protected virtual void ListAdd()
        {
            if (!m_thingAdded)
            {
                s_things.Add(this);
                m_thingAdded = true;
            }
            else
                Debug.LogWarning("Thing not added: " + name);
        }

        protected virtual void ListRemove()
        {
            if (m_thingAdded)
            {
                s_things.Remove(this);
                m_thingAdded = false;
            }
            else
                Debug.LogWarning("Thing not removed: " + name);
        }

        public virtual void UpdateHitPoints(int points)
        {
            // do nothing
        }
    }
}
