/*
 * Base for pieces that move from tile to tile, fight and carry ongoing effects. Subclasses call
 * InitializeCharacter, then drive each frame through CheckUpdating, which advances moves started
 * by StartMove, attack effects and the death sequence. HandleAssaultAction and HandleAspectAction
 * start animations, and their events, routed through HandleAnimationEvent, resolve hits at the
 * peak and clear the action state at the end. ProcessTurn ticks ongoing effects, and a map
 * collider marks the tile the character holds or is moving to.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuareVia;
using FunSound;

namespace Dungeon {
	public abstract class Character : Piece {
		public const int MAXIMUM_LEVEL = Player.PLAYER_LEVEL_MAX;
		private const int STEP_SOUNDS_MAX = 2;
		private System.Random m_randRoll;
		private AnimationModel m_animationModel;
		private int m_hitPoints;
		private int m_hitPointsMax;
		private Vector3 m_moveStartPos;
		private Vector3 m_moveEndPos;
		private float m_moveTime;
		/// <summary>
		/// Set while an aspect animation plays. It stops the peak and end handlers from resolving
		/// an assault and blocks new actions until ClearAttack runs.
		/// </summary>
		private bool m_attackIgnore;
		private Character m_attackTarget;
		private AssaultInterface m_attackAssault;
		private AssaultData m_attackAssaultData;
		private AssaultSkill m_attackAssaultSkill;
		private EffectAnim m_shootEffect;
		private EffectAnim m_assaultEffect;
		private EffectAnim m_skillEffect;
		private EffectAnim m_deathEffect;
		private SoundSource m_attackSource;
		private SoundSource m_skillSource;
		private SoundSource m_weaponSource;
		private SoundSource m_ongoingSource;
		private SoundSource[] m_stepSources;
		private int m_stepSourceIndex;
		private bool m_colliderSet;
		private bool m_updating;
		private bool m_characterAdded;
		
		/// <summary>
		/// Zero means idle; any other value is the offset of the move in progress, which
		/// targetPosition adds to the map position.
		/// </summary>
		protected Int2 m_moveDir = Int2.ZERO;
		private List<AspectOngoing> m_ongoing = new List<AspectOngoing>();
		/// <summary>
		/// Sum of the attribute adjustments from the surviving ongoing effects; ProcessTurn and
		/// AddOngoing rebuild it from scratch.
		/// </summary>
		private Attributes m_ongoingAttributes = new Attributes();
		private Int2 m_colliderPos = Int2.ZERO;
		
		public int hitPoints { get { return m_hitPoints; } }
		public int hitPointsMax { get { return m_hitPointsMax; } }
		public AspectOngoing[] ongoing { get { return m_ongoing.ToArray(); } }
		public bool isMoving { get { return m_moveDir != Int2.ZERO; } }
		protected Attributes ongoingAttributes { get { return m_ongoingAttributes; } }
		
		protected abstract float stepTime { get; }
		public abstract int level { get; }
		public abstract void ChangeFace(Int2 dir);
		
		/// <summary>
		/// Must run before the character updates. It creates the dice roller, hooks animation
		/// events and creates the sound sources that Release later destroys. The collider is set
		/// only when a tile manager exists.
		/// </summary>
		protected void InitializeCharacter(string name, Int2 pos, AnimationModel model, float scale) {
			InitializePiece(name, pos);
			m_randRoll = new System.Random();
			m_animationModel = model;
			m_animationModel.Initialize(scale, this.stepTime, HandleAnimationEvent);
			m_moveDir = Int2.ZERO;
			m_attackSource = Master.instance.CreateSource(container.self, Master.Effect.ATTACK);
			m_skillSource = Master.instance.CreateSource(container.self, Master.Effect.ATTACK);
			m_weaponSource = Master.instance.CreateSource(container.self, Master.Effect.ATTACK);
			m_ongoingSource = Master.instance.CreateSource(container.self, Master.Effect.ATTACK);
			m_stepSources = Master.instance.CreateSources(container.self, Master.Effect.STEP, STEP_SOUNDS_MAX);
			m_stepSourceIndex = 0;
			if (GameScene.tileManager != null)
				SetMapCollider();
		}
		
		protected void SetHitPoints(int hitPointsMax) {
			m_hitPoints = m_hitPointsMax = hitPointsMax;
		}
		
		protected override void Release() {
			ClearMapCollider();
			ReleaseEffects();
			Master.instance.DestroySource(ref m_attackSource);
			Master.instance.DestroySource(ref m_skillSource);
			Master.instance.DestroySource(ref m_weaponSource);
			Master.instance.DestroySource(ref m_ongoingSource);
			Master.instance.DestroySources(ref m_stepSources);
			base.Release();
		}
		
		private void ReleaseEffects() {
			if (m_shootEffect != null)
				EffectAnim.Release(ref m_shootEffect);
			if (m_assaultEffect != null)
				EffectAnim.Release(ref m_assaultEffect);
			if (m_skillEffect != null)
				EffectAnim.Release(ref m_skillEffect);
			if (m_deathEffect != null)
				EffectAnim.Release(ref m_deathEffect);
			foreach (AspectOngoing ongoing in m_ongoing)
				ongoing.Release();
			m_ongoing.Clear();
		}
		
		protected override void ListAdd() {
			base.ListAdd();
			// The flag keeps the character from entering the shared list twice; a repeated add
			// only logs a warning.
			if (!m_characterAdded) {
				s_characters.Add(this);
				m_characterAdded = true;
			} else {
				Debug.LogWarning("Character not added: " + name);
			}
		}
		
		protected override void ListRemove() {
			if (m_characterAdded) {
				s_characters.Remove(this);
				m_characterAdded = false;
			} else {
				Debug.LogWarning("Character not removed: " + name);
			}
			base.ListRemove();
		}
		
		public override void UpdateHitPoints(int points) {
			// Positive points heal and negative points damage, clamped to 0..max: at 5 of 10, -8
			// gives 0 and +20 gives 10.
			m_hitPoints = Mathf.Clamp(m_hitPoints + points, 0, m_hitPointsMax);
		}
		
		/// <summary>
		/// During a move this is the destination tile, which is also where the collider sits.
		/// </summary>
		public override Int2 targetPosition { get { return m_mapPos + m_moveDir; } }
		
		public override bool isUpdating { get { return m_updating; } }
		
		public override void SetMapVisibility(BoolVisible visible) {
			base.SetMapVisibility(visible);
			// Hiding the character in the middle of an attack ends its attack animation.
			if (visible == BoolVisible.HIDE && m_attackTarget != null)
				m_animationModel.EndAttack();
		}
		
		/// <summary>
		/// The collider, effects and pending attack are dropped only when the base accepts the
		/// destruction.
		/// </summary>
		protected override bool QueueDestruction() {
			if (!base.QueueDestruction())
				return false;
			ClearMapCollider();
			ReleaseEffects();
			ClearAttack();
			return true;
		}
		
		/// <summary>
		/// Returns whether the character still needs frame updates, starting from the caller's
		/// flag. A pending attack or aspect animation keeps it true, and moves advance until
		/// destruction is queued. After that, once nothing else runs, the model is hidden and smoke
		/// plays; when UpdateCheck leaves m_deathEffect null, ReadyDestruction is called.
		/// </summary>
		protected bool CheckUpdating(bool updating, ref float overTime) {
			m_updating = updating;
			if (this.destroyReady)
				return m_updating;
			if (m_attackTarget != null) {
				m_updating = true;
				
			} else if (m_attackIgnore) {
				m_updating = true;
			}
			if (m_shootEffect != null) {
				if (m_attackTarget != null) {
					float dx = m_attackTarget.targetPosition.x - this.mapPosition.x;
					float dy = m_attackTarget.targetPosition.y - this.mapPosition.y;
					// The shot is placed at the difference in map coordinates between this tile
					// and the target's destination.
					m_shootEffect.transform.localPosition = new Vector3(dx, dy, 0);
				}
				EffectAnim.UpdateCheck(ref m_shootEffect);
			}
			if (m_assaultEffect != null)
				EffectAnim.UpdateCheck(ref m_assaultEffect);
			if (m_skillEffect != null)
				EffectAnim.UpdateCheck(ref m_skillEffect);
			if (!destroyQueued) {
				m_updating |= DoMove(ref overTime);
			} else if (!m_updating) {
				if (m_deathEffect == null) {
					if (m_animationModel != null)
						m_animationModel.gameObject.SetActive(false);
					m_deathEffect = EffectAnim.Create(Int2.ZERO, Master.instance.smokeEffect, renderParent.self.transform);
				} else {
					EffectAnim.UpdateCheck(ref m_deathEffect);
					if (m_deathEffect == null)
						ReadyDestruction();
				}
			}
			return m_updating;
		}
		
		/// <summary>
		/// Checks the target, the assault, its data and the current state, logging and returning
		/// NONE on the first failure. Otherwise it stores the attack, faces the target and triggers
		/// the animation, whose AttackPeak and AttackEnd events finish it later.
		/// </summary>
		public override Piece.Action HandleAssaultAction(Piece target, AssaultInterface assault) {
			if (target == null) {
				Debug.LogError(name + " target empty");
			} else if (!(target is Character)) {
				Debug.LogError(name + " target not character");
			} else if (assault == null) {
				Debug.LogError(name + " assault empty");
			} else if (assault.GetAssaultData(level) == null) {
				Debug.LogError(name + " assault data empty");
			} else if (destroyQueued) {
				Debug.LogError(name + " assault after destroyed");
			} else if (m_attackAssault != null || m_attackIgnore) {
				Debug.LogError(name + " assault in progress");
			} else {
				m_attackTarget = target as Character;
				m_attackAssault = assault;
				m_attackAssaultData = m_attackAssault.GetAssaultData(level);
				m_attackAssaultSkill = m_attackAssault.GetSkillBoost(level);
				ChangeFace(m_attackTarget);
				bool started = false;
				string animation; bool showTrail;
				if (m_animationModel != null && m_attackAssault.GetAnimation(out animation, out showTrail)) {
					if (m_animationModel.TriggerAttack(animation, showTrail)) {
						started = true;
					} else {
						Debug.LogError(name + " assault animation failed: " + m_attackAssault.name);
					}
				} else {
					Debug.LogWarning(name + " assault animation empty: " + m_attackAssault.name);
				}
				// Without a playable animation the peak and end run at once, so the assault still
				// resolves within this call.
				if (!started) {
					HandleAttackPeak();
					HandleAttackEnd();
				}
				return Piece.Action.ACTION_LOUD;
			}
			return Piece.Action.NONE;
		}
		
		/// <summary>
		/// Ticks every ongoing effect by turnDeltaTime, removes finished ones and rebuilds
		/// m_ongoingAttributes from those that remain. Damage an effect reports is applied even on
		/// the turn it completes, using the info read before removal. Returns true if any effect
		/// ended.
		/// </summary>
		public virtual bool ProcessTurn(float turnDeltaTime) {
			int ongoingCount = m_ongoing.Count;
			int i = 0;
			bool ended = false;
			m_ongoingAttributes.Clear();
			while (i < ongoingCount) {
				AspectInfo info = m_ongoing[i].info;
				int damage;
				if (m_ongoing[i].IsComplete(turnDeltaTime, this.GetAttributes(), out damage)) {
					// The index stays in place after RemoveAt so the next entry, which shifts
					// down, is not skipped.
					m_ongoing.RemoveAt(i);
					ended = true;
					ongoingCount--;
				} else {
					m_ongoing[i].TuneAttributes(m_ongoingAttributes);
					i++;
				}
				if (damage > 0)
					TakeDamage(info, -damage);
			}
			return ended;
		}
		
		public virtual void ChangeFace(Piece target) {
			if (target != null)
				ChangeFace(this.mapPosition.DirectionTo(target.targetPosition));
			else
				Debug.LogWarning("Change face target null");
		}
		
		/// <summary>
		/// Attaches the aspect to this character as an ongoing effect, plays its animation and
		/// audio, and returns ACTION_QUIET. A missing aspect, queued destruction or an action
		/// already in progress logs an error and returns NONE.
		/// </summary>
		public virtual Piece.Action HandleAspectAction(AspectInfo aspect, string animation, bool showTrail, AudioClip audio) {
			if (aspect == null) {
				Debug.LogError(name + " aspect missing");
			} else if (destroyQueued) {
				Debug.LogError(name + " aspect after destroyed");
			} else if (m_attackAssault != null || m_attackIgnore) {
				Debug.LogError(name + " aspect in progress");
			} else {
				AddOngoing(aspect);
				if (m_animationModel != null && !string.IsNullOrEmpty(animation)) {
					// The flag marks this animation as an aspect, so its peak deals no damage; the
					// AttackEnd event clears it through ClearAttack. If the trigger fails, the
					// flag is cleared here.
					m_attackIgnore = true;
					if (!m_animationModel.TriggerAttack(animation, showTrail)) {
						Debug.LogError(name + " aspect animation failed: " + m_animationModel.name + " " + animation);
						m_attackIgnore = false;
					}
				} else {
					Debug.LogWarning(name + " ongoing animation empty: " + aspect.name);
				}
				if (audio != null) {
					m_ongoingSource.Play(audio);
				} else {
					Debug.LogWarning(name + " ongoing audio empty: " + aspect.name);
				}
				return Piece.Action.ACTION_QUIET;
			}
			return Piece.Action.NONE;
		}
		
		/// <summary>
		/// Returns false when idle. m_moveTime runs from 0 to 1 at SPEED / MOVE_SPEED_DEFAULT *
		/// MOVE_SPEED_SCALE per second and lerps the container between the two tiles, calling
		/// HalfMove once on crossing 0.5. At 1 the map position snaps to the destination and the
		/// excess goes back through overTime: 0.9 plus a 0.25 step reaches 1.15, so 0.15 carries
		/// over.
		/// </summary>
		protected bool DoMove(ref float overTime) {
			if (!isMoving)
				return false;
			
			Attributes attr = this.GetAttributes();
			float moveSpeed = attr.GetTrait(TraitInfo.Kind.SPEED) / Master.MOVE_SPEED_DEFAULT * Master.MOVE_SPEED_SCALE;
			bool oldHalf = m_moveTime < 0.5f;
			m_moveTime += Time.deltaTime * moveSpeed;
			this.container.position = Vector3.Lerp(m_moveStartPos, m_moveEndPos, m_moveTime);
			if (oldHalf && m_moveTime >= 0.5f)
				HalfMove(m_mapPos, this.targetPosition);
			if (m_moveTime >= 1.0f) {
				m_mapPos = this.targetPosition;
				m_moveDir = Int2.ZERO;
				EndMove(m_mapPos);
				overTime = m_moveTime - 1.0f;
				m_moveTime = 0.0f;
			}
			return true;
		}
		
		/// <summary>
		/// The collider moves to the destination before the move starts, so that tile is claimed
		/// for the whole move. overTime seeds m_moveTime so that leftover time from the previous
		/// step is kept.
		/// </summary>
		protected virtual bool StartMove(float overTime) {
			if (m_moveDir == Int2.ZERO)
				return false;
			SetMapCollider();
			m_moveStartPos = GameScene.tileManager.tileLayer.GetWorldPosition(this.mapPosition);
			m_moveEndPos = GameScene.tileManager.tileLayer.GetWorldPosition(this.targetPosition);
			m_moveTime = overTime;
			ChangeFace(m_moveDir);
			m_animationModel.SetMoving(true);
			return true;
		}
		
		protected virtual void HalfMove(Int2 startPos, Int2 endPos) {
		}
		
		protected virtual void EndMove(Int2 pos) {
			if (pos != m_mapPos)
				Debug.LogWarning("EndMove position and map position mismatch");
		}
		
		/// <summary>
		/// Turns the signs of a direction into a facing angle in degrees, measured from +x toward
		/// +y: (1,1) gives 45, (-1,0) gives 180, and both (0,-1) and (0,0) give 270.
		/// </summary>
		protected float GetFace(Int2 dir) {
			float face;
			if (dir.x > 0) {
				if (dir.y > 0)
					face = 45.0f;
				else if (dir.y < 0)
					face = 315.0f;
				else
					face = 0.0f;
			} else if (dir.x < 0) {
				if (dir.y > 0)
					face = 135.0f;
				else if (dir.y < 0)
					face = 225.0f;
				else
					face = 180.0f;
			} else if (dir.y > 0) {
				face = 90.0f;
			} else {
				face = 270.0f;
			}
			return face;
		}
		
		/// <summary>
		/// Step events use the step sources in turn and wrap after STEP_SOUNDS_MAX, so with two
		/// sources they alternate 0, 1, 0.
		/// </summary>
		protected virtual void HandleAnimationEvent(string eventName) {
			if (eventName == "Step") {
				AudioClip audio = HandleStep();
				m_stepSources[m_stepSourceIndex].Play(audio);
				if (++m_stepSourceIndex >= STEP_SOUNDS_MAX)
					m_stepSourceIndex = 0;
			} else if (eventName == "AttackPeak") {
				HandleAttackPeak();
			} else if (eventName == "AttackEnd") {
				HandleAttackEnd();
			}
		}
		
		protected virtual AudioClip HandleStep() {
			return null;
		}
		
		/// <summary>
		/// Resolves the assault at the animation peak. It restarts the shoot and skill effects and
		/// rolls 1 to 20, since the upper bound of Next is exclusive. Each hit with damage lowers
		/// the target's hit points, and each ongoing aspect is attached to the target. If anything
		/// hit, the skill's attack aspect goes to the target and its defense aspect to this
		/// character, and the hit effect replaces the target's previous one; otherwise the miss
		/// sound plays.
		/// </summary>
		protected virtual void HandleAttackPeak() {
			if (destroyQueued || m_attackIgnore)
				return;
			if (m_attackAssault == null) {
				Debug.LogError("Attack peak assault missing");
				return;
			}
			if (m_attackAssaultData == null) {
				Debug.LogError("Attack peak assault data missing: " + m_attackAssault.name);
				return;
			}
				
			if (m_attackTarget == null || m_attackTarget.destroyQueued) {
				Debug.LogWarning("Attack peak target missing or destroyed");
				return;
			}
			if (m_shootEffect != null)
				EffectAnim.Release(ref m_shootEffect);
			m_shootEffect = m_attackAssaultData.PlayShoot(this.renderParent.self.transform);
			if (m_attackAssaultSkill != null) {
				if (m_skillEffect != null)
					EffectAnim.Release(ref m_skillEffect);
				m_skillEffect = m_attackAssaultSkill.PlayEffect(this.renderParent.self.transform, m_skillSource);
			}
			
			Attributes attackerAttributes = GetAttributes();
			Attributes defenderAttributes = m_attackTarget.GetAttributes();
					
			int roll = m_randRoll.Next(1, 21);
			AssaultData usedAssault;
			List<AssaultHit> hits = m_attackAssaultData.Attack(m_attackAssault, level, attackerAttributes, roll, defenderAttributes, out usedAssault);
			foreach (AssaultHit hit in hits) {
				if (hit.damage > 0) {
					m_attackTarget.TakeDamage(hit.aspect, -hit.damage);
				} else if (!hit.aspect.isOngoing) {
					Debug.LogError("Assault hit had no damage or effect: " + m_attackAssault.name);
				}
				if (hit.aspect.isOngoing)
					m_attackTarget.AddOngoing(hit.aspect);
			}
			if (hits.Count > 0) {
				if (m_attackAssaultSkill != null) {
					if (m_attackAssaultSkill.attackAspect != null) {
						if (m_attackAssaultSkill.attackAspect.isOngoing) {
							m_attackTarget.AddOngoing(m_attackAssaultSkill.attackAspect);
						} else {
							Debug.LogError("Hit skill attack aspect not ongoing: " + m_attackAssault.name);
						}
					}
					if (m_attackAssaultSkill.defenseAspect != null) {
						if (m_attackAssaultSkill.defenseAspect.isOngoing) {
							AddOngoing(m_attackAssaultSkill.defenseAspect);
						} else {
							Debug.LogError("Hit skill defense aspect not ongoing: " + m_attackAssault.name);
						}
					}
				}
				if (m_attackTarget.m_assaultEffect != null)
					EffectAnim.Release(ref m_attackTarget.m_assaultEffect);
				m_attackTarget.m_assaultEffect = usedAssault.PlayHit(m_attackTarget.renderParent.self.transform, this.m_attackSource);
				// When the attack resolved through other assault data than the stored data, the
				// stored data's hit sound also plays on the weapon source.
				if (usedAssault != m_attackAssaultData)
					m_attackAssaultData.PlayHit(m_weaponSource, 0.6f);
			} else {
				m_attackAssaultData.PlayMiss(m_attackSource);
			}
		}
		
		/// <summary>
		/// Completion is reported only for a real assault; an aspect animation or queued
		/// destruction skips it. ClearAttack always runs, which also clears the aspect flag and
		/// allows new actions.
		/// </summary>
		protected virtual void HandleAttackEnd() {
			if (destroyQueued || m_attackIgnore) {
				// just do nothing
			} else if (m_attackTarget == null || m_attackAssault == null) {
				Debug.LogError(name + " attack end unexpected");
			} else {
				m_attackAssault.AssaultComplete();
			}
			ClearAttack();
		}
		
		private void ClearAttack() {
			m_attackIgnore = false;
			m_attackTarget = null;
			m_attackAssault = null;
			m_attackAssaultData = null;
			m_attackAssaultSkill = null;
		}
		
		protected virtual void TakeDamage(AspectInfo info, int points) {
			UpdateHitPoints(points);
		}

		/// <summary>
		/// Clearing the old collider first keeps at most one marked tile per character.
		/// </summary>
		private void SetMapCollider() {
			ClearMapCollider();
			m_colliderPos = targetPosition;
			GameScene.tileManager.tileLayer.SetCollider(m_colliderPos, GameScene.PIECE_COLLIDER_DEPTH, true);
			m_colliderSet = true;
		}
		
		private void ClearMapCollider() {
			if (m_colliderSet) {
				GameScene.tileManager.tileLayer.SetCollider(m_colliderPos, GameScene.PIECE_COLLIDER_DEPTH, false);
				m_colliderSet = false;
			}
		}
		
		/// <summary>
		/// A repeated aspect restarts its intervals instead of stacking a second copy.
		/// m_ongoingAttributes is rebuilt from all effects, including a new one, and the HUD is
		/// refreshed. Returns the new effect's ongoing damage, or 0 when the aspect was already
		/// present.
		/// </summary>
		private int AddOngoing(AspectInfo aspect) {
			bool found = false;
			int newDamage = 0;
			m_ongoingAttributes.Clear();
			for (int i = 0; i < m_ongoing.Count; i++) {
				if (m_ongoing[i].info == aspect) {
					m_ongoing[i].RestartIntervals();
					found = true;
				}
				m_ongoing[i].TuneAttributes(m_ongoingAttributes);
			}
			if (!found) {
				AspectOngoing ongoing = new AspectOngoing(renderParent, aspect);
				ongoing.TuneAttributes(m_ongoingAttributes);
				m_ongoing.Add(ongoing);
				newDamage = ongoing.info.ongoingData.damage;
			}
			GameScene.instance.UpdateHud();
			return newDamage;
		}

		private string FormatResult(string name, int roll, int tune, int final) {
			return name + " " + final + "(" + roll + "/" + tune + ")";
		}
		
		/// <summary>
		/// Shared by all characters; ListAdd and ListRemove keep membership in step with
		/// m_characterAdded.
		/// </summary>
		private static List<Character> s_characters = new List<Character>();
	}
}
