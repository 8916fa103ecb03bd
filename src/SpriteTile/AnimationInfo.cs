/*
 * Read-only access to an animation's tile info array and current frame.
 */
namespace SpriteTile
{
	public class AnimationInfo
	{
		private uint[] m_tileInfoArray = null;
		private int m_frame = 0;
		
		public uint[] tileInfoArray { get { return m_tileInfoArray; } }
		public int frame { get { return m_frame; } }
	}
}
