/*
 * UI material modifier that copies a source material's shader keywords onto the material Unity UI
 * passes in, then returns that same material. With no source set, it changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuareVia
{
    public class MaterialRefresh : MonoBehaviour, IMaterialModifier
    {
        private Material m_sourceMaterial = null;
        public void Initialize(Material sourceMaterial)
        {
            m_sourceMaterial = sourceMaterial;
        }
        public Material GetModifiedMaterial(Material baseMaterial)
        {
            if (m_sourceMaterial != null)
            {
                baseMaterial.shaderKeywords = m_sourceMaterial.shaderKeywords;
            }
            return baseMaterial;
        }
    }
}
