/*
 * Holds the shared shield definition, plunder, gadget, shielding and biped sprites, that
 * ShieldData assets reference and pair with an optional boost.
 */
using UnityEngine;

namespace Dungeon
{
    public class ShieldBase : ScriptableObject
    {
        public const string DATA_FOLDER = "Plunders/OffHands/Shields";

        [SerializeField]
        PlunderData m_plunder;

        [SerializeField]
        GadgetData m_gadget;

        /// <summary>
        /// Its base traits feed the shield's detail text, slot values and base traits.
        /// </summary>
        [SerializeField, Header("Shielding")]
        ShieldingData m_shielding;

        [SerializeField, Header("Biped")]
        BipedWeapon m_sprites;

        public PlunderData plunder { get { return m_plunder; } }
        public GadgetData gadget { get { return m_gadget; } }
        public ShieldingData shielding { get { return m_shielding; } }
        public BipedWeapon sprites { get { return m_sprites; } }
    }
}
