/*
 * A serialized asset that holds the shared parts of one armor type: its plunder data, gadget data
 * and biped sprites. Each is exposed read-only. ArmorData refers to one of these and adds an
 * origin and a boost.
 */
using QuareVia;
using UnityEngine;

namespace Dungeon
{
    public class ArmorBase : ScriptableObject
    {
        public const string DATA_FOLDER = "Plunders/Armors";

        [SerializeField]
        private PlunderData m_plunder = null;

        [SerializeField]
        private GadgetData m_gadget = null;

        [SerializeField]
        [Header("Biped")]
        private BipedArmor m_sprites = null;

        public PlunderData plunder { get { return m_plunder; } }
        public GadgetData gadget { get { return m_gadget; } }

        public BipedArmor sprites { get { return m_sprites; } }
    }
}
