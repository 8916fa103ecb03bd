/*
 * Holds the shared weapon definition, plunder and gadget data, assault, biped sprites and
 * animation, that PrimaryData assets point to and add their own origin and boost to.
 */
using UnityEngine;

namespace Dungeon
{
    public class PrimaryBase : ScriptableObject
    {
        public const string DATA_FOLDER = "Plunders/Primaries";

        [SerializeField]
        PlunderData m_plunder;

        [SerializeField]
        GadgetData m_gadget;

        [SerializeField, Header("Assault")]
        AssaultData m_assault;

        [SerializeField, Header("Biped")]
        BipedWeapon m_sprites;

        [SerializeField]
        string m_animation;

        /// <summary>
        /// New assets show the trail by default, unlike SecondaryData, whose flag defaults to
        /// false.
        /// </summary>
        [SerializeField]
        bool m_showTrail = true;

        public PlunderData plunder { get { return m_plunder; } }
        public GadgetData gadget { get { return m_gadget; } }
        public AssaultData assault { get { return m_assault; } }
        public BipedWeapon sprites { get { return m_sprites; } }
        public string animation { get { return m_animation; } }
        public bool showTrail { get { return m_showTrail; } }
    }
}
