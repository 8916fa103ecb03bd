/*
 * Drives a three-sprite slime figure. The head, front body and back body are recoloured, moved to
 * a sorting layer or given new sprites together, and the sprites come from a serializable skin.
 * Also defines a serializable pairing of a sex value with the characteristic entry shown for it in
 * a selection list.
 */
using UnityEngine;

namespace Dungeon
{
	public class SlimeModel : AnimationModel
	{
		#region INSPECTOR
		
		[Header("Sprites")]
		[SerializeField] private SpriteRenderer m_head;
		[SerializeField] private SpriteRenderer m_bodyFront;
		[SerializeField] private SpriteRenderer m_bodyBack;
		
		#endregion
		#region PUBLIC
		
		public override void Blackout()
		{
			// Only the tint changes; sprites and sorting layer stay the same, so a later SetSkin
			// keeps the black colour.
			m_head.color = Color.black;
			m_bodyFront.color = Color.black;
			m_bodyBack.color = Color.black;
		}

		public void SetLayer(string layer)
		{
			m_head.sortingLayerName = layer;
			m_bodyFront.sortingLayerName = layer;
			m_bodyBack.sortingLayerName = layer;
		}
		
		public void SetSkin(SlimeSkin skin)
		{
			m_head.sprite = skin.head;
			m_bodyFront.sprite = skin.bodyFront;
			m_bodyBack.sprite = skin.bodyBack;
		}
		
		#endregion
	}
	
	[System.Serializable]
	public class SlimeSkin
	{
		#region CONSTANTS
		
		public Sprite head { get { return m_head; } }
		public Sprite bodyFront { get { return m_bodyFront; } }
		public Sprite bodyBack { get { return m_bodyBack; } }
		
		#endregion
		#region INSPECTOR
		
		[SerializeField] private Sprite m_head;
		[SerializeField] private Sprite m_bodyFront;
		[SerializeField] private Sprite m_bodyBack;
		
		#endregion
	}
	
	//***********************************************************************//
	// CLASS
	//***********************************************************************//
	
	[System.Serializable] public struct CharacterGenderData
	{
		#region CONSTANTS
		
		/// <summary>
		/// CharacterScene adds data to its gender list and reads gender at the chosen index when it
		/// creates the save.
		/// </summary>
		public BipedModel.Sex gender { get { return m_gender; } }
		public CharacteristicData data { get { return m_data; } }
		
		#endregion
		#region INSPECTOR
		
		[SerializeField] private BipedModel.Sex m_gender;
		[SerializeField] private CharacteristicData m_data;
		
		#endregion
	}
}
