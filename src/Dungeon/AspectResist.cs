/*
 * Maps each aspect kind to a resist asset holding its label, icon and text offset, kept in a
 * static dictionary. LoadResists must run before GetResist. It reads every AspectResist under the
 * resource folder, rejects NONE, keeps the first asset for each kind and logs later ones as
 * duplicates. It then logs every non-NONE kind left without an asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class AspectResist : ScriptableObject
    {
        public const string RESOURCE_FOLDER = "Dungeon/Aspects/Resists";

        [Header("Setup")]
        [SerializeField]
        AspectInfo.Kind m_kind = AspectInfo.Kind.NONE;

        [SerializeField]
        string m_label = null;

        [SerializeField]
        Sprite m_iconSprite = null;

        [SerializeField]
        float m_textOffsetY = 0f;

        public AspectInfo.Kind kind { get { return m_kind; } }
        public string label { get { return m_label; } }
        public Sprite iconSprite { get { return m_iconSprite; } }
        public float textOffsetY { get { return m_textOffsetY; } }

        /// <summary>
        /// s_data is not cleared here, so a second call logs every asset as a duplicate.
        /// </summary>
        public static void LoadResists()
        {
            AspectResist[] list = Resources.LoadAll<AspectResist>(RESOURCE_FOLDER);
            foreach (AspectResist resist in list)
            {
                if (resist.kind == AspectInfo.Kind.NONE)
                {
                    Debug.LogError("Aspect resist kind NONE");
                }
                else if (!s_data.ContainsKey(resist.kind))
                {
                    s_data.Add(resist.kind, resist);
                }
                else
                {
                    Debug.LogError("Duplicate aspect resist: " + resist.kind);
                }
            }

            foreach (AspectInfo.Kind kind in Enum.GetValues(typeof(AspectInfo.Kind)))
            {
                if (kind != AspectInfo.Kind.NONE && !s_data.ContainsKey(kind))
                {
                    Debug.LogError("Missing aspect resist: " + kind);
                }
            }
        }

        /// <summary>
        /// NONE returns null without a log. Any other kind without a loaded asset logs an error and
        /// also returns null, so callers must handle null.
        /// </summary>
        public static AspectResist GetResist(AspectInfo.Kind kind)
        {
            if (kind == AspectInfo.Kind.NONE)
            {
                return null;
            }

            if (s_data.ContainsKey(kind))
            {
                return s_data[kind];
            }

            Debug.LogError("No aspect resist: " + kind);
            return null;
        }

        static Dictionary<AspectInfo.Kind, AspectResist> s_data = new Dictionary<AspectInfo.Kind, AspectResist>();
    }
}
