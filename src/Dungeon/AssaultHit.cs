namespace Dungeon {
	// One hit of an assault on its target: damage in hit points and the aspect it carries.
	public struct AssaultHit {
		private int m_damage;
		private AspectInfo m_aspect;
		
		/// <summary>
		/// Damage at or below zero deals nothing, so only an ongoing aspect then has an effect.
		/// </summary>
		public AssaultHit(int damage, AspectInfo aspect) {
			m_damage = damage;
			m_aspect = aspect;
		}
		
		public int damage { get { return m_damage; } }
		public AspectInfo aspect { get { return m_aspect; } }
	}
}
