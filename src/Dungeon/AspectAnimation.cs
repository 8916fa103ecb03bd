using UnityEngine;

namespace Dungeon
{
    // Animated user interface material of a damage aspect (or the default one): a copy of the material
    // whose phase runs from 0 to 1 at the given speed.
    public class AspectAnimation : ScriptableObject
    {
        public enum Size
        {
            SMALL,
            MEDIUM,
            LARGE
        }

        private const string PHASE_PROPERTY = "_Phase";

        [SerializeField]
        private Material m_material;

        [SerializeField]
        private float m_speed;

        private Material m_uiMaterial;
        private float m_phase;

        public Material uiMaterial { get { return m_uiMaterial; } }

        /// <summary>
        /// Must run before Animate or uiMaterial is used. It works on a copy, so the asset's
        /// material is never changed.
        /// </summary>
        public void Initialze()
        {
            m_uiMaterial = new Material(m_material);
            m_phase = 0f;
            m_uiMaterial.SetFloat(PHASE_PROPERTY, m_phase);
        }

        public void Animate()
        {
            // Repeat wraps the phase into [0, 1). At speed 0.5, one cycle takes 2 seconds.
            m_phase = Mathf.Repeat(m_phase + Time.deltaTime * m_speed, 1f);
            m_uiMaterial.SetFloat(PHASE_PROPERTY, m_phase);
        }
    }
}
