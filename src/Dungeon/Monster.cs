/*
 * Creates, runs and removes dungeon monsters that act on the shared turn clock alongside the
 * player. AddMonster takes a random spawn location out of the caller's list, builds the monster
 * from its entry and adds it to a static roster; DestroyInstances later releases that roster from
 * the end. Each frame PieceUpdate advances the monster's turn timers. When the monster is idle and
 * the player is moving, updating or has just acted, PieceUpdate calls StartNewAction, which weighs
 * the ready melee attacks against chasing the player along a path. The stat bar and target ring
 * are built and released on demand as visibility and targeting change. Folio updates record
 * sightings, victories and defeats.
 */
using UnityEngine;
using QuareVia;
using FunTileCore;
using System.Collections.Generic;

namespace Dungeon
{
    public class Monster : Character
    {
        /// <summary>
        /// Spawn role. It is passed to DifficultyTune, and BOSS turns the target colour magenta
        /// instead of red.
        /// </summary>
        public enum Role
        {
            MONSTER,
            GUARD,
            BOSS
        }

        public string kind { get { return m_monsterInstance.name; } }
        public SpeciesInterface species { get { return m_monsterEntry.template.species; } }
        public Role role { get { return m_role; } }
        public int experience { get { return m_monsterEntry.experience; } }

        /// <summary>
        /// Iterates from the end so that entries removed from s_monsters while releasing do not
        /// shift the indices still to be visited. Clearing the container makes the next AddMonster
        /// take a fresh one from the pool.
        /// </summary>
        public static void DestroyInstances()
        {
            for (int count = s_monsters.Count - 1; count > -1; count--)
            {
                s_monsters[count].Release();
            }
            s_monsterContainer = null;
        }

        /// <summary>
        /// Returns null without side effects when there is no location or no entry. Otherwise the
        /// chosen location is removed from the caller's list, so repeated calls with the same list
        /// place each monster on a different spot. With three locations, Range(0, 3) yields 0 to 2,
        /// because the int overload excludes its maximum.
        /// </summary>
        public static Monster AddMonster(List<RoleLocation> locations, MonsterEntry monster, Role role, MonsterName named)
        {
            if (locations == null || locations.Count < 1 || monster == null)
            {
                return null;
            }
            // The shared parent container is created lazily on the first spawn, whether after
            // startup or after DestroyInstances cleared it.
            if (s_monsterContainer == null)
            {
                s_monsterContainer = ContainerCache.ContainerPool.TakeFrom("Monsters", null);
                s_monsterContainer.Set(Vector3.zero, Vector3.zero, Vector3.one, BoolActive.ACTIVE);
            }
            int nextIndex = UnityEngine.Random.Range(0, locations.Count);
            RoleLocation nextLocation = locations[nextIndex];
            locations.RemoveAt(nextIndex);
            Monster monsterPiece = new Monster();
            monsterPiece.InitializeMonster(nextLocation, monster, role, named);
            monsterPiece.ListAdd();
            return monsterPiece;
        }

        /// <summary>
        /// Running average of path timings. Once 100 samples have accumulated, both the sum and the
        /// count are halved before the new sample is added, so older samples fade out. For example,
        /// a count of 100 and a total of 500, plus a new sample of 10, give a total of 260 and a
        /// count of 51, an average of about 5.1. Reading with no samples returns 0 instead of
        /// dividing by zero.
        /// </summary>
        public static float averagePathTime { get { return s_totalPathCount > 0f ? s_totalPathTime / s_totalPathCount : 0f; }
            set
            {
                if (s_totalPathCount >= 100f)
                {
                    s_totalPathTime /= 2f;
                    s_totalPathCount /= 2f;
                }
                s_totalPathTime += value;
                s_totalPathCount += 1f;
            }
        }

        /// <summary>
        /// Returns a copy, so callers can loop over it while monsters are added to or removed from
        /// the roster.
        /// </summary>
        public static List<Monster> monsters { get { return new List<Monster>(s_monsters); } }

        /// <summary>
        /// Private, so monsters are only made through AddMonster, which also registers them.
        /// </summary>
        private Monster()
        {
        }

        /// <summary>
        /// Order matters here. The instance must exist before its model, traits and display name
        /// are read. InitializeCharacter must run before renderParent is used to parent the model.
        /// Hit points are set after DifficultyTune, so the tuned HEALTH trait is the value that
        /// gets multiplied by hitPointScale.
        /// </summary>
        protected void InitializeMonster(RoleLocation location, MonsterEntry entry, Role role, MonsterName named)
        {
            m_role = role;
            m_monsterEntry = entry;
            m_monsterInstance = m_monsterEntry.template.Instantiate(m_monsterEntry, named);
            m_animationModel = m_monsterInstance.model;
            m_attributes = m_monsterInstance.GetTraits();

            // The piece name joins the display name with the spawn position, so monsters of the
            // same kind at different locations get different names.
            InitializeCharacter(m_monsterInstance.displayName + location.position, location.position, m_animationModel, m_monsterEntry.template.scale);

            render = false;
            m_animationModel.transform.parent = renderParent.self.transform;
            m_animationModel.transform.localPosition = Vector3.zero;
            // Faces the model by the location's rotation, using the same 270 degree offset that
            // ChangeFace applies.
            m_animationModel.transform.eulerAngles = new Vector3(0f, 0f, location.rotation + 270f);

            Master.instance.DifficultyTune(m_attributes, m_role);

            int health = m_attributes.GetTrait(TraitInfo.Kind.HEALTH);
            SetHitPoints(health * Master.instance.hitPointScale);

            m_melees = m_monsterInstance.GetMelees();
            m_moveChance = m_monsterEntry.template.moveChance;
            m_stepAudio = m_monsterInstance.stepAudio;
            m_actionTarget = null;
            m_trackingTurns = 0f;

            // Parents the piece under the shared container that AddMonster created before calling
            // this.
            container.parent = s_monsterContainer;
        }

        /// <summary>
        /// The null check means the instance is released only once, even if Release is called
        /// again; the target ring and the base piece are still released on every call.
        /// </summary>
        protected override void Release()
        {
            if (m_monsterInstance != null)
            {
                m_monsterInstance.Release();
                m_monsterInstance = null;
                m_animationModel = null;
            }
            DisableTarget();
            base.Release();
        }

        /// <summary>
        /// Guarded by m_monsterAdded, so a second call cannot put a duplicate into s_monsters; it
        /// only logs a warning.
        /// </summary>
        protected override void ListAdd()
        {
            base.ListAdd();
            if (!m_monsterAdded)
            {
                s_monsters.Add(this);
                m_monsterAdded = true;
            }
            else
            {
                Debug.LogWarning("Monster not added: " + name);
            }
        }

        protected override void ListRemove()
        {
            MonsterListRemove();
            base.ListRemove();
        }

        /// <summary>
        /// Called from both ListRemove and QueueDestruction, so a dying monster leaves the roster
        /// as soon as its destruction is queued; the flag makes the second removal a no-op.
        /// </summary>
        void MonsterListRemove()
        {
            if (m_monsterAdded)
            {
                s_monsters.Remove(this);
                m_monsterAdded = false;
            }
        }

        /// <summary>
        /// Keeps the stat bar fill in step with every change to hit points.
        /// </summary>
        public override void UpdateHitPoints(int points)
        {
            base.UpdateHitPoints(points);
            UpdateStatBar();
        }

        public override string displayName { get { return m_monsterInstance.displayName; } }
        public override bool targetable { get { return !destroyQueued; } }
        public override Color targetColor { get { return role == Role.BOSS ? Color.magenta : Color.red; } }
        public override bool assaultable { get { return true; } }
        public override bool attacker { get { return true; } }

        /// <summary>
        /// Coming into view creates the stat bar and records a SEEN folio update each time; leaving
        /// view releases the bar.
        /// </summary>
        protected override void MapVisibilityChanged(BoolVisible visible)
        {
            if (visible == BoolVisible.SHOW)
            {
                ShowStatBar(Color.red);

                Master.instance.UpdateFolioMonster(GameScene.instance.player, m_monsterEntry, FolioSave.MonsterUpdate.SEEN);
            }
            else
            {
                HideStatBar();
            }
        }

        /// <summary>
        /// Returns false without side effects when the base refuses to queue destruction. On
        /// success the monster stops animating, hides its bar, leaves the roster, records a VICTORY
        /// for the player and tries to create its drop at its map position.
        /// </summary>
        protected override bool QueueDestruction()
        {
            if (!base.QueueDestruction())
            {
                return false;
            }
            m_animationModel.SetMoving(false);
            HideStatBar();
            MonsterListRemove();

            Master.instance.UpdateFolioMonster(GameScene.instance.player, m_monsterEntry, FolioSave.MonsterUpdate.VICTORY);

            Plunder drop = m_monsterInstance.GetDrop();
            if (drop != null && !Drop.CreateInstance(mapPosition, drop))
            {
                drop = null;
            }
            return true;
        }

        protected override void ReadyDestruction()
        {
            base.ReadyDestruction();
        }

        /// <summary>
        /// Per-frame driver. A monster with no hit points is queued for destruction first. While
        /// CheckUpdating reports ongoing activity, the monster only advances its turn. Otherwise it
        /// acts only when the player is alive and is moving, is updating or has a last action other
        /// than NONE, so monsters wait while the player idles. Returns true while the monster is
        /// busy.
        /// </summary>
        public override bool PieceUpdate()
        {

            if (hitPoints <= 0 && !destroyQueued)
            {
                QueueDestruction();
            }

            bool isUpdating = base.PieceUpdate();
            float movePauseTimer = 0f;
            if (CheckUpdating(isUpdating, ref movePauseTimer))
            {
                // Turn time is frame time scaled by TURN_TIME_SCALE, so monster timers advance at
                // the same rate as the turn clock.
                ProcessTurn(Time.deltaTime * Master.TURN_TIME_SCALE);
                ColorStatBar(Color.red);
                return true;
            }
            else
            {
                Player player = GameScene.instance.player;
                if (player != null && !player.destroyQueued)
                {
                    if (player.isMoving || player.isUpdating || GameScene.instance.lastAction != Action.NONE)
                    {
                        ProcessTurn(Time.deltaTime * Master.TURN_TIME_SCALE);

                        // The player is always the action target, and StartNewAction and
                        // HandleAssaultAction rely on that.
                        m_actionTarget = player;
                        if (StartNewAction(movePauseTimer))
                        {
                            // Yellow marks an action that was started but is not yet reported as
                            // updating; red marks one already in progress.
                            if (CheckUpdating(false, ref movePauseTimer))
                            {
                                ColorStatBar(Color.red);
                            }
                            else
                            {
                                ColorStatBar(Color.yellow);
                            }
                            return true;
                        }
                    }
                }
            }
            // Idle: stop the walk animation and grey the bar.
            m_animationModel.SetMoving(false);
            ColorStatBar(Color.gray);
            return false;
        }

        /// <summary>
        /// ORs the base result with each non-null melee's result, so true means at least one of
        /// them reported activity. Tracking turns count down and are clamped at zero.
        /// </summary>
        public override bool ProcessTurn(float turnDeltaTime)
        {
            bool results = base.ProcessTurn(turnDeltaTime);
            for (int count = 0; count < m_melees.Count; count++)
            {
                Melee melee = m_melees[count];
                if (melee != null)
                {
                    results |= melee.ProcessTurn(turnDeltaTime);
                }
            }
            if (m_trackingTurns > 0f)
            {
                m_trackingTurns = Mathf.Max(m_trackingTurns - turnDeltaTime, 0f);
            }
            return results;
        }

        /// <summary>
        /// Clears the reference, so the next EnableTarget builds a new ring.
        /// </summary>
        public override void DisableTarget()
        {
            if (m_targetRing != null)
            {
                m_targetRing.Release();
                m_targetRing = null; ;
            }
        }

        /// <summary>
        /// The first call creates the ring in the role colour. Later calls disable the existing
        /// ring instead of rebuilding it. Always reports success.
        /// </summary>
        public override bool EnableTarget(Int2 fromPosition)
        {
            if (m_targetRing == null)
            {
                m_targetRing = new TargetRing(targetColor, renderParent);
            }
            else
            {
                m_targetRing.SetEnable(false);
            }
            return true;
        }

        /// <summary>
        /// Shows or hides the ring that EnableTarget made; without a ring it only logs an error.
        /// Never returns a sprite.
        /// </summary>
        public override Sprite IsUsable(Int2 userPos, bool enable)
        {
            if (m_targetRing != null)
            {
                m_targetRing.SetEnable(enable);
            }
            else
            {
                Debug.LogError(name + " not interactive");
            }
            return null;
        }

        /// <summary>
        /// Monsters expect to strike only the player. Any other target is logged but still passed
        /// to the base.
        /// </summary>
        public override Piece.Action HandleAssaultAction(Piece target, AssaultInterface assault)
        {
            if (target != GameScene.instance.player)
            {
                Debug.LogError(name + " target is not player: " + target.name);
            }
            return base.HandleAssaultAction(target, assault);
        }

        public override int level { get { return 0; } }
        protected override float stepTime { get { return m_monsterInstance.stepDelay; } }

        /// <summary>
        /// Returns a fresh copy of the base traits tuned by ongoing effects, leaving m_attributes
        /// unchanged for later calls.
        /// </summary>
        public override Attributes GetAttributes()
        {
            Attributes attributes = new Attributes(m_attributes);
            attributes.TuneAttributes(ongoingAttributes);
            return attributes;
        }

        /// <summary>
        /// Uses the same 270 degree offset as the spawn facing in InitializeMonster.
        /// </summary>
        public override void ChangeFace(Int2 dir)
        {
            m_animationModel.transform.eulerAngles = new Vector3(0f, 0f, GetFace(dir) + 270f);
        }

        protected override AudioClip HandleStep()
        {
            if (m_stepAudio == null)
            {
                Debug.LogError("Monster step audio missing: " + m_monsterInstance.name);
            }
            return m_stepAudio;
        }

        /// <summary>
        /// After the base attack peak, a player left below 1 hit point records a DEFEAT against
        /// this monster's entry.
        /// </summary>
        protected override void HandleAttackPeak()
        {
            base.HandleAttackPeak();
            if (GameScene.instance.player.hitPoints < 1)
            {
                Master.instance.UpdateFolioMonster(GameScene.instance.player, m_monsterEntry, FolioSave.MonsterUpdate.DEFEAT);
            }
        }

        /// <summary>
        /// Chooses the next action. Ongoing aspects are ORed into the noMove, noAttack and
        /// forceMove flags. When the monster is visible, it sorts its melees into the ready ones,
        /// the ready ones with the top estimated damage, and the best estimated damage of any that
        /// are out of range. It then tries the preferred attack, then a step along a path, then any
        /// ready melee. Returns true as soon as an attack or move starts.
        /// </summary>
        bool StartNewAction(float overTime)
        {
            if (destroyQueued)
            {
                return false;
            }
            bool noMove = false;
            bool forceMove = false;
            bool noAttack = false;

            foreach (AspectOngoing ongoingAspect in ongoing)
            {
                AspectInfo aspect = ongoingAspect.info;
                noMove |= aspect.ongoingData.noMove;
                noAttack |= aspect.ongoingData.noAssault;
                forceMove |= aspect.ongoingData.forceMove;
            }

            List<Melee> meleesInRange = new List<Melee>();

            if (visibleOnMap)
            {
                // Being visible refreshes tracking, so the monster keeps chasing for
                // monsterTrackTurns after losing sight.
                m_trackingTurns = Master.instance.monsterTrackTurns;

                Attributes myAttributes = GetAttributes();
                Attributes targetAttributes = m_actionTarget.GetAttributes();
                List<Melee> bestInRange = new List<Melee>();
                // Starting at -1 lets the first ready melee become the best even when its estimate
                // is 0; ties are all kept.
                int bestDamage = -1;
                int closeRangedDamage = -1;

                foreach (Melee melee in m_melees)
                {
                    AssaultRollData attackData;
                    AssaultDamageData damageData;
                    Melee.Available available = melee.AttackAvailable(this, myAttributes, m_actionTarget, targetAttributes, out attackData, out damageData);
                    if (available == Melee.Available.READY)
                    {
                        meleesInRange.Add(melee);
                        int damage = attackData.EstimateDamage(damageData);
                        if (damage > bestDamage)
                        {
                            bestInRange.Clear();
                            bestInRange.Add(melee);
                            bestDamage = damage;
                        }
                        else if (damage == bestDamage)
                        {
                            bestInRange.Add(melee);
                        }
                    }
                    else if (available == Melee.Available.TOO_FAR)
                    {
                        closeRangedDamage = Mathf.Max(closeRangedDamage, attackData.EstimateDamage(damageData));
                    }
                }

                // With more than one ready melee, rolls of 0 to 29 (30 of 100) widen the choice to
                // every ready melee instead of only the strongest.
                if (meleesInRange.Count > 1 && UnityEngine.Random.Range(0, 100) < 30)
                {
                    bestInRange = meleesInRange;
                }

                if (!forceMove && !noAttack && bestInRange.Count > 0)
                {
                    int chaseFromAttackChance = 0;

                    // Chance, out of 100, to skip attacking and close in for a stronger
                    // out-of-range attack. With a far damage of 20, a best of 10 and a moveChance
                    // of 50: (20*75/10 - 50)*50/100 = 50. Equal damage of 10 and 10 gives
                    // (75-50)*50/100 = 12. A weaker far attack gives a negative chance, so the
                    // attack always goes ahead. Max(bestDamage, 1) prevents division by zero.
                    if (!noMove && closeRangedDamage > 0)
                    {
                        chaseFromAttackChance = (closeRangedDamage * 75 / Mathf.Max(bestDamage, 1) - 50) * m_moveChance / 100;
                    }

                    int chaseRoll = UnityEngine.Random.Range(0, 100);
                    if (chaseRoll > chaseFromAttackChance)
                    {
                        int randomBest = UnityEngine.Random.Range(0, bestInRange.Count);
                        Melee melee = bestInRange[randomBest];
                        // A failed attack logs an error and falls through to movement instead of
                        // returning.
                        if (melee.UseAttack(this, m_actionTarget) != Action.NONE)
                        {
                            return true;
                        }
                        Debug.LogError("Monster melee use failed: " + melee.name);
                    }
                }
            }
            if (!noMove)
            {
                float monsterToPlayerPath = m_mapPos.PathDistanceTo(m_actionTarget.targetPosition);
                bool playerLoudAction = GameScene.instance.lastAction == Action.ACTION_LOUD;
                float listenRange = Master.instance.monsterListenRange;
                float minPath = GameScene.instance.arenaPathRange;
                PathData.Vision fov = GameScene.instance.arenaPathFOV;

                PathList pathToPlayer = null;

                // A path is only searched while tracking, or when the player's loud action was
                // within listenRange by path distance; otherwise pathToPlayer stays null and the
                // monster does not move.
                if (m_trackingTurns > 0f || (playerLoudAction && monsterToPlayerPath <= listenRange))
                {
                    PathStep from = new MapPathStep(m_mapPos, null, 0f);
                    PathStep to = new MapPathStep(m_actionTarget.targetPosition, null, 0f);
                    PathData pathData = new PathData(from, to, ValidPathPosition, minPath, fov);
                    pathToPlayer = PathList.FindPath(pathData);

                    // No path ends tracking. A path keeps tracking alive only if the monster is
                    // visible, or if the loud action is within listen range along the actual path
                    // cost.
                    if (pathToPlayer == null)
                    {
                        m_trackingTurns = 0f;
                    }
                    else if (visibleOnMap || (playerLoudAction && pathToPlayer.totalCost <= listenRange))
                    {
                        m_trackingTurns = Master.instance.monsterTrackTurns;
                    }
                }

                if (pathToPlayer != null)
                {
                    if (pathToPlayer.totalCost > minPath)
                    {
                        Debug.LogError("Monster returned path larger tham maximum");
                    }
                    MapPathStep nextStep = pathToPlayer.lastStep as MapPathStep;

                    // Only follows the path when its last step has a distance of at most 1.5.
                    if (nextStep.distance <= 1.5f)
                    {
                        // Walks back from the last step to the step whose predecessor is the
                        // monster's own cell; that step gives the move direction. If that step is
                        // the target's cell, m_moveDir keeps its old value. If no such step
                        // exists, the loop ends with nextStep null and no move starts.
                        for (; nextStep != null; nextStep = nextStep.previous as MapPathStep)
                        {
                            MapPathStep previousStep = nextStep.previous as MapPathStep;
                            if (previousStep != null && previousStep.pos == m_mapPos)
                            {
                                if (nextStep.pos != m_actionTarget.targetPosition)
                                {
                                    m_moveDir = nextStep.pos - m_mapPos;
                                }
                                break;
                            }
                        }
                        if (nextStep != null && StartMove(overTime))
                        {
                            return true;
                        }
                    }
                }
            }

            // Fallback when neither the preferred attack nor a move started: any ready melee,
            // chosen uniformly, unless attacks are blocked.
            if (!noAttack && meleesInRange.Count > 0)
            {
                int randomBest = UnityEngine.Random.Range(0, meleesInRange.Count);
                Melee melee = meleesInRange[randomBest];
                if (melee.UseAttack(this, m_actionTarget) != Action.NONE)
                {
                    Debug.LogWarning("Monster random melee used: " + m_monsterInstance.name);
                    return true;
                }
                Debug.LogError("Monster random melee use failed: " + melee.name);
            }
            return false;
        }

        /// <summary>
        /// Path filter: a map step is walkable only when its tile colliders share no bits with
        /// MOVE_COLLIDER_MASK; every other step type is rejected.
        /// </summary>
        bool ValidPathPosition(PathStep pos)
        {
            if (pos is MapPathStep)
            {
                ushort colliders = GameScene.tileManager.tileLayer.GetColliders((pos as MapPathStep).pos);
                return (colliders & GameScene.MOVE_COLLIDER_MASK) == 0;
            }
            return false;
        }

        /// <summary>
        /// Creates the bar once, 0.6 above the piece and filled to the current hit point fraction;
        /// a second show only warns.
        /// </summary>
        void ShowStatBar(Color color)
        {
            if (m_statBar == null)
            {
                m_statBar = StatBar.Acquire(new Vector3(0f, 0.6f, 0f), color, renderParent);
                m_statBar.SetFill((float)hitPoints / hitPointsMax);
            }
            else
            {
                Debug.LogWarning(name + "StatBar already showing"); ;
            }
        }

        /// <summary>
        /// Colour changes only show in debug builds; other builds keep the bar red.
        /// </summary>
        void ColorStatBar(Color color)
        {
            if (m_statBar != null)
            {
                if (Debug.isDebugBuild)
                {
                    m_statBar.SetColor(color);
                }
                else
                {
                    m_statBar.SetColor(Color.red);
                }
            }
        }

        /// <summary>
        /// The float cast avoids integer division, so 15 of 20 hit points fills 0.75.
        /// </summary>
        void UpdateStatBar()
        {
            if (m_statBar != null)
            {
                m_statBar.SetFill((float)hitPoints / hitPointsMax);
            }
        }

        /// <summary>
        /// Releasing and clearing the bar lets ShowStatBar build a new one; hiding twice only
        /// warns.
        /// </summary>
        void HideStatBar()
        {
            if (m_statBar != null)
            {
                m_statBar.Release();
                m_statBar = null;
            }
            else
            {
                Debug.LogWarning(name + "StatBar already hidden"); ;
            }
        }

        public const MonsterName DEFAULT_NAME = null;
        public const string MONSTER_SMALL_LAYER = "Small";
        public const string MONSTER_MEDIUM_LAYER = "Medium";
        public const string MONSTER_LARGE_LAYER = "Large";
        /// <summary>
        /// Parent container shared by every monster piece; it stays null until the first
        /// AddMonster.
        /// </summary>
        static QuareVia.ContainerCache s_monsterContainer;

        Role m_role;
        MonsterEntry m_monsterEntry;
        MonsterInterface m_monsterInstance;
        Attributes m_attributes;
        List<Melee> m_melees;
        int m_moveChance;
        AudioClip m_stepAudio;
        AnimationModel m_animationModel;
        /// <summary>
        /// True while this monster is in s_monsters; it stops the monster from being added or
        /// removed twice.
        /// </summary>
        bool m_monsterAdded = false;
        StatBar m_statBar;
        Character m_actionTarget;
        /// <summary>
        /// Turns left to keep chasing after last seeing or hearing the target; ProcessTurn counts
        /// it down.
        /// </summary>
        float m_trackingTurns;
        TargetRing m_targetRing;

        /// <summary>
        /// Decaying sum and count behind averagePathTime.
        /// </summary>
        static float s_totalPathTime = 0f;
        static float s_totalPathCount = 0f;
        /// <summary>
        /// Roster of registered monsters; ListAdd and MonsterListRemove keep it in step with
        /// m_monsterAdded.
        /// </summary>
        static List<Monster> s_monsters = new List<Monster>();
    }
}
