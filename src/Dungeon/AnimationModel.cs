using UnityEngine;
using System;

namespace Dungeon {
	// The animated sprites of a character; its clips raise "Step", "AttackPeak" and "AttackEnd".
	public class AnimationModel : MonoBehaviour {
		[Header("Animation"), SerializeField] private Animator m_animator;
		
		private Action<string> m_handler;
		private bool m_attacking;
		private bool m_attackPeaked;
		
		/// <summary>
		/// A stepTime of 0.25 s gives StepSpeed 4. Zero or less gives 0, which stops the walk and
		/// avoids dividing by zero.
		/// </summary>
		public void Initialize(float scale, float stepTime, Action<string> handler) {
			transform.localScale = new Vector3(scale, scale, 1.0f);
			m_handler = handler;
			// the walk clip takes one step a second
			m_animator.SetFloat("StepSpeed", stepTime > 0.0f ? 1.0f / stepTime : 0.0f);
		}
		
		public void SetMoving(bool moving) {
			m_animator.SetBool("Moving", moving);
		}
		
		public bool TriggerAttack(string animation, bool showTrail) {
			int state = Animator.StringToHash(animation);
			// An unknown state returns false and leaves the attack flags untouched.
			if (!m_animator.HasState(0, state))
				return false;
			m_attacking = true;
			m_attackPeaked = false;
			m_animator.SetBool("Trail", showTrail);
			m_animator.Play(state);
			return true;
		}
		
		// a hidden model stops animating: raise what the attack still owes
		public void EndAttack() {
			if (!m_attacking)
				return;
			// AttackPeak is raised only if the clip never raised it. AttackEnd clears m_attacking,
			// so a second call does nothing.
			if (!m_attackPeaked)
				OnAnimationEvent("AttackPeak");
			OnAnimationEvent("AttackEnd");
		}
		
		public virtual void Blackout() {
		}
		
		// called by the events of the animator's clips
		private void OnAnimationEvent(string eventName) {
			if (eventName == "AttackPeak") {
				m_attackPeaked = true;
			} else if (eventName == "AttackEnd") {
				m_attacking = false;
				m_animator.SetBool("Trail", false);
			}
			// Every event, Step included, reaches the handler, which Initialize must have set
			// first.
			m_handler(eventName);
		}
	}
}
