/*
 * Shows a player's name, lineage, vocation, level and experience as text. Initialize stores the
 * player and fills the fields, and Refresh can be called again later to show changed values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon
{
  public class AttributeModel : MonoBehaviour
  {
    [SerializeField]
    private Text m_name;

    [SerializeField]
    private Text m_lineage;

    [SerializeField]
    private Text m_vocation;

    [SerializeField]
    private Text m_level;

    [SerializeField]
    private Text m_experience;

    private Player m_player;

    public void Initialize(Player player)
    {
      m_player = player;
      Refresh();
    }

    public void Refresh()
    {
      m_name.text = m_player.displayName;
      m_lineage.text = m_player.lineageData.characteristic.display;
      m_vocation.text = m_player.vocationData.characteristic.display;
      m_level.text = "Level: " + m_player.level;
      // N0 formats with group separators and no decimals, so 12345 shows as 12,345.
      m_experience.text = "Experience: " + m_player.experience.ToString("N0");
    }
  }
}
