/*
 * Picks a uniformly random string from a serialized list. It returns an empty string when the list
 * is empty or the chosen entry is null or empty, and it logs the empty-entry case.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class NameData : ScriptableObject
    {
        [SerializeField] private List<string> m_names;

        public string GetName()
        {
            string fullName = string.Empty;
            if (m_names.Count > 0)
            {
                fullName = m_names[Random.Range(0, m_names.Count)];
                if (string.IsNullOrEmpty(fullName))
                {
                    Debug.LogError("NameData " + name + " entry empty");
                    fullName = string.Empty;
                }
            }
            return fullName;
        }
    }
}
