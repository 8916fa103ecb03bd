/*
 * Builds, saves and runs the player character in the dungeon. Create reads a PlayerSave: it sets
 * up the biped model, stacks base, lineage and vocation-level attributes, restores the inventory,
 * and sets health before the player is added to the piece list. GetSave writes the same fields
 * back. During play, hit point changes can drink a potion automatically near death. Movement hooks
 * pick up nearby drops and detect exits, and taking damage may wear down one readied gadget. Pause
 * effects form a queue in which only the front entry is a live instance and the rest stay prefabs
 * until they reach the front.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    // A player character who is directly controlled by button input
    //
    public class Player : Character
    {

        // Player constants
        public const int PLAYER_LEVEL_MAX = 10; // set player max level

        // rendering constants
        protected const int MENU_TILE_LOOK = 29;
        protected const int MENU_TILE_INVENTORY = 25;
        protected const int MENU_TILE_POTION = 28;

        /// <summary>
        /// Passed both to InitializeCharacter and to the biped model's SetLayer, so the piece and
        /// its sprites share one layer name.
        /// </summary>
        const string PLAYER_LAYER = "Player";               // player sprite layer
        
        /// <summary>
        /// Returned by the stepTime override, so every player step uses this fixed delay.
        /// </summary>
        public const float STEP_DELAY_TIME = 0.35f;			// player movement delay in seconds
		const float MOVE_PATH_MAX = 32f;					// maximum path distanced checked for auto movement

		// Variable types
		// -------------------------

		// private or protected members
		//

		protected Player() { }

        string m_playerName;

        LineageData     m_lineage;

        BipedModel.Sex  m_sex;

		VocationData	m_vocation;		// player vocation data
        /// <summary>
        /// Set in the shown code only from GetLevelFromExperience, in InitializePlayer and
        /// AddExperience, so it always follows m_experience.
        /// </summary>
        int             m_level;        // calculated player character level
        int             m_experience;   // player character experience

        BipedModel      m_bipedModel;   // player sprite renderer

        /// <summary>
        /// Cleared, then tuned by the master player tunes and then by the lineage; it is the bottom
        /// layer in GetAttributes and SetupOverallHealth.
        /// </summary>
        Attributes      m_baseAttributes = new Attributes();
        /// <summary>
        /// Filled by the vocation during the level calculation and stacked on top of the base
        /// attributes.
        /// </summary>
        Attributes      m_levelAttributes = new Attributes();

        /// <summary>
        /// Created on the container in InitializePlayer and destroyed in Release; used only for the
        /// level-up sound.
        /// </summary>
        FunSound.SoundSource m_levelUpSource;

        Inventory       m_inventory;    // plunder being carried and worn by the player

        /// <summary>
        /// Makes sure GameScene.PlayerKilled is raised once, even if ReadyDestruction runs again.
        /// </summary>
        bool            m_playerKilled; // player defeated, notified game
        /// <summary>
        /// Tracks list membership so a second ListAdd or ListRemove only logs a warning.
        /// </summary>
        bool            m_playerAdded;

        /// <summary>
        /// Index 0 is a live instance from EffectAnim.Create; later entries are the prefabs passed
        /// to PlayPauseEffect, each instantiated only when it moves to the front.
        /// </summary>
        List<EffectAnim> m_pauseEffects = new List<EffectAnim>();   // animations to play while in pause state


        // Properties
        //

        public LineageData  lineageData { get { return m_lineage; } }
		public VocationData	vocationData{ get { return m_vocation; } }
		public int			experience	{ get{ return m_experience; } }
        public Inventory    inventory   { get { return m_inventory; } }

        /// <summary>
        /// The getter is fixed to true and the setter discards writes, so base code cannot hide the
        /// player; InitializePlayer writes base.render directly.
        /// </summary>
        protected override bool render { get { return true; } set { } } // always rendering

        protected override float stepTime { get { return STEP_DELAY_TIME; } }

        // Methods
        //

        public static Player Create(FunTileCore.RoleLocation location, PlayerSave save)
        {
            // called by game to create player in dungeon

            Player player = new Player();
            // Initialization finishes before ListAdd, so the piece list never holds a half-built
            // player.
            player.InitializePlayer(location, save);

            player.ListAdd();

            return player;
        }

        protected void InitializePlayer(FunTileCore.RoleLocation location, PlayerSave save)
        {
			// create and initialize player

            m_playerName = !string.IsNullOrEmpty(save.playerName) ? save.playerName : "Corin Vale";
            m_lineage = LineageData.GetLineage(save.lineage);
            // Enum.Parse throws if save.sex is null or not a member name; GetSave writes
            // m_sex.ToString(), so saved values round-trip.
            m_sex = (BipedModel.Sex)System.Enum.Parse(typeof(BipedModel.Sex), save.sex);
            m_vocation = VocationData.GetVocation(save.vocation);

            // create player sprites
            m_bipedModel = (BipedModel)Instantiate(Master.instance.playerModel);

			// initialize piece
            InitializeCharacter(PLAYER_LAYER, location.position, m_bipedModel, m_lineage.scale);

            // position biped model
            m_bipedModel.transform.parent = renderParent.self.transform;
            m_bipedModel.transform.localPosition = Vector3.zero;
            // Uses the same +270 offset as ChangeFace, so the initial facing matches later turns;
            // for example, a rotation of 90 gives a z angle of 360.
            m_bipedModel.transform.eulerAngles = new Vector3(0, 0, location.rotation + 270);
            m_bipedModel.SetLayer(PLAYER_LAYER);

            // Clearing first stops earlier values from stacking with the tunes that follow.
            m_baseAttributes.Clear();
            m_baseAttributes.TuneTraits(Master.instance.playerTunes);
            m_lineage.TuneTraits(m_baseAttributes);

            // The inventory is rebuilt from the saved plunders before level equipment is added or
            // readied selections are restored.
            m_inventory = new Inventory(this, save.plunders);

            List<Plunder> levelEquipment = new List<Plunder>();

            m_experience = save.experience;
            // Recomputes the level from the saved experience and fills m_levelAttributes and
            // levelEquipment as side effects.
            m_level = m_vocation.GetLevelFromExperience(m_experience, m_levelAttributes, ref levelEquipment);

            m_inventory.AddLevelEquipment(levelEquipment);
            m_inventory.SetReadySaves(save.readied);


            // Runs after the level attributes and inventory exist, because the health total reads
            // both.
            SetupOverallHealth();

			// Runs after SetReadySaves, because the skins come from the readied slot selections.
			SetBipedSkin();

            m_levelUpSource = Master.instance.CreateSource(container.self, Master.Effect.DUNGEON);

            // Writes the base property, because this class's render setter discards values.
            base.render = true;
        }

        /// <summary>
        /// Mirrors the fields read by InitializePlayer; the name written is m_playerName, so an
        /// empty saved name comes back as the default name.
        /// </summary>
        public PlayerSave GetSave()
        {
            PlayerSave save = new PlayerSave();

            save.playerName = m_playerName;
            save.lineage = m_lineage.name;
            save.sex = m_sex.ToString();
            save.vocation = m_vocation.name;
            save.experience = experience;
            save.plunders = m_inventory.GetSave();
            save.readied = m_inventory.GetReadySaves();

            return save;
        }

        protected override void Release()
        {
            // release biped model
            if(m_bipedModel != null)
            {
                // The model is destroyed immediately and the field is nulled, so a repeat Release
                // skips it.
                DestroyImmediate(m_bipedModel.gameObject);
                m_bipedModel = null;
            }
            if (m_pauseEffects.Count > 0) // only the first is a created instance, the rest are queued prefabs
            {
                // Copied to a local because Release takes the effect by ref.
                EffectAnim effect = m_pauseEffects[0];
                EffectAnim.Release(ref effect);
                m_pauseEffects.Clear();
            }

            Master.instance.DestroySource(ref m_levelUpSource);

            base.Release();
        }

        protected override void ListAdd()
        {
            base.ListAdd();

            // The flag rather than the base list decides whether this counts as a duplicate add.
            if (!m_playerAdded)
                m_playerAdded = true;
            else
                Debug.LogWarning("Player not added: " + name);
        }

        protected override void ListRemove()
        {
            // Clears the flag before the base removal, and only warns when the player was not
            // marked as added.
            if (m_playerAdded)
                m_playerAdded = false;
            else
                Debug.LogWarning("Player not removed: " + name);

            base.ListRemove();
        }

		/// <summary>
		/// When a potion is left and the new total would be at or below a quarter of max (integer
		/// division), one potion is used and the change becomes a full heal. Example: max 100,
		/// current 40, points -20 gives 20 ≤ 25, so points becomes 60 and health ends at 100. A
		/// heal that still lands at or below the threshold also triggers it.
		/// </summary>
		public override void UpdateHitPoints(int points)
		{
            Potion potion = m_inventory.potion;

            if (potion.uses > 0 && hitPoints + points <= hitPointsMax/4)
            {
                potion.Add(-1);

                // Replaces the incoming change with the amount needed to reach max, so the damage
                // is never applied.
                points = hitPointsMax - hitPoints;

                GameScene.instance.PlaySound(Master.instance.GetSound(Master.Sounds.POTION_DRINK));
            }

			base.UpdateHitPoints (points);

            // Receives the remaining potion count after any potion drunk above.
            GameScene.instance.FlashDamageAlpha(hitPoints, hitPointsMax, potion.uses);

            GameScene.instance.UpdateHud();

			// destroyQueued stops a second queue request when further damage arrives at zero
			// health.
			if(hitPoints <= 0 && !destroyQueued)
				QueueDestruction();
		}

        // Piece overrides
        //

		public override string displayName	{ get { return m_playerName; } }

		/// <summary>
		/// Only logs if the destruction state is unexpected; the notification below still runs.
		/// </summary>
		protected override void ReadyDestruction()
		{
			if (destroyReady)
                Debug.LogError("ReadyDestruction piece already set to destruct");
			else if(!destroyQueued)
				Debug.LogWarning("ReadyDestruction piece not queued to destruct");

			if(!m_playerKilled)
			{
				m_playerKilled = true;

                GameScene.instance.PlayerKilled();
			}
		}

        // Piece methods
        //

		public override bool PieceUpdate()
		{
			// Normal per-frame update: turn processing is not forced.
			return CheckUpdate(false, false);
		}

		/// <summary>
		/// The incoming updating flag is passed through CheckUpdating. A turn is processed when
		/// movement is updating or forceProcess is set, with frame time scaled by TURN_TIME_SCALE.
		/// The returned flag is the updating state, not whether a turn ran.
		/// </summary>
		public bool CheckUpdate(bool updating, bool forceProcess)
		{
			// called by game to check player movement

			float progress = 0;

			updating = CheckUpdating(updating, ref progress);
			
			if (updating || forceProcess)
				ProcessTurn(Time.deltaTime * Master.TURN_TIME_SCALE);
			
			return updating;
		}
		
		public void StopUpdate()
		{
			// Only stops the walking animation; movement state is left unchanged.
			m_bipedModel.SetMoving(false);
		}

		public override bool ProcessTurn(float turnDeltaTime)
		{
			// utility turn processing

			bool action = base.ProcessTurn(turnDeltaTime);

            // The |= operator does not short-circuit, so the inventory is processed even when the
            // base already acted; the HUD refreshes only if either one acted.
            action |= m_inventory.ProcessTurn(turnDeltaTime);

            if (action)
                GameScene.instance.UpdateHud();

            return action;
		}

		public override Piece.Action HandleAssaultAction(Piece target, AssaultInterface assault)
		{
            // Refuses to let the player attack itself before the base handles the assault.
            if(target == GameScene.instance.player)
            {
                Debug.LogError("Player targeting player");

                return Piece.Action.NONE;
            }

			return base.HandleAssaultAction(target, assault);
		}

        // Character overrides
        //

		public override int level		{ get { return m_level; } }

		/// <summary>
		/// Returns a new Attributes each call, so callers can change it freely. The layers stack as
		/// base, vocation level, readied plunder, then ongoing modifiers.
		/// </summary>
		public override Attributes GetAttributes ()
		{
            // player attributes are the combined attributes of 
			
            // the base stats defined in the project
            Attributes attributes = new Attributes(m_baseAttributes);

			// with the level attributes stacked from the vocation
            attributes.TuneAttributes(m_levelAttributes);

            // with the attributes of the readied plunder
            attributes.TuneAttributes(m_inventory.attributes);

            // with ongoing attribute modifiers
            attributes.TuneAttributes(ongoingAttributes);

			return attributes;
		}
		
		protected override bool StartMove(float overTime)
		{
			// A zero direction means no step is starting, so drops are not checked.
			if(m_moveDir != QuareVia.Int2.ZERO)
			{
				// check drops unless activating action was step collecting drop
				if(GameScene.instance.lastAction != Piece.Action.MOVE)
					CheckDrops();
			}

			return base.StartMove(overTime);
		}

		/// <summary>
		/// Refreshes sight halfway through the step and does not call the base.
		/// </summary>
		protected override void HalfMove(QuareVia.Int2 startPos, QuareVia.Int2 endPos)
		{
            GameScene.instance.UpdateSight();
		}

		protected override void EndMove(QuareVia.Int2 pos)
		{
			// Drops are collected before the exit check and before the base ends the move.
			CheckDrops();

            if(RoleExit.IsExitAt(pos))
                GameScene.instance.PlayerExit();

			base.EndMove(pos);
		}

		public override void ChangeFace (QuareVia.Int2 dir)
		{
            // Same +270 offset as in InitializePlayer.
            m_bipedModel.transform.eulerAngles = new Vector3(0, 0, GetFace(dir) + 270);
		}

		protected override AudioClip HandleStep ()
		{
			// check player action for stepping sound

			int index;
			// The step sound comes from the readied boot; with no boot, or a boot without audio,
			// null is returned and an error is logged.
			Plunder plunder = inventory.GetSlotSelection(SlotData.Kind.BOOT, out index);

			AudioClip audio = null;

			if (plunder != null && plunder is Boot)
			{
				audio = (plunder as Boot).stepAudio;

				if (audio == null)
					Debug.LogError("Player boot audio missing: " + plunder.name);
			}
			else
				Debug.LogError("Player not wearing boots");

            return audio;
		}

        /// <summary>
        /// Pairs a percentage weight with the gadget it would degrade.
        /// </summary>
        struct DegradeChance
        {
            public int chance;
            public Gadget gadget;

            public DegradeChance(int chance, Gadget gadget)
            {
                this.chance = chance;
                this.gadget = gadget;
            }
        }

        /// <summary>
        /// After the base damage, a single 0–99 roll walks the weights in this order: off hand,
        /// armor, helmet, primary, boots, so at most one gadget degrades. Example: shield, armor
        /// and helmet map 0–39, 40–69 and 70–84 to those items, and 85–99 degrades nothing. With a
        /// shield and all four other slots degradable, the weights sum to 100 and every hit
        /// degrades something.
        /// </summary>
        protected override void TakeDamage(AspectInfo info, int points)
        {
            base.TakeDamage(info, points);

            // readied gadgets may lose condition when the player is hit
            int index;
            Gadget helmet = m_inventory.GetSlotSelection(SlotData.Kind.HELMET, out index) as Gadget;
            Gadget armor = m_inventory.GetSlotSelection(SlotData.Kind.ARMOR, out index) as Gadget;
            Gadget boots = m_inventory.GetSlotSelection(SlotData.Kind.BOOT, out index) as Gadget;
            Gadget primary = m_inventory.GetSlotSelection(SlotData.Kind.PRIMARY, out index) as Gadget;
            Gadget offhand = m_inventory.GetSlotSelection(SlotData.Kind.OFF_HAND, out index) as Gadget;

            List<DegradeChance> chances = new List<DegradeChance>();

            if (offhand != null)
            {
                // Shields get a weight of 40 without a canDegrade check; other off-hand items need
                // canDegrade.
                if (offhand is Shield)
                    chances.Add(new DegradeChance(40, offhand));
                else if (offhand.canDegrade)
                    chances.Add(new DegradeChance(5, offhand));
            }

            if (armor != null && armor.canDegrade)
                chances.Add(new DegradeChance(30, armor));

            if (helmet != null && helmet.canDegrade)
                chances.Add(new DegradeChance(15, helmet));

            if (primary != null && primary.canDegrade)
                chances.Add(new DegradeChance(10, primary));

            if (boots != null && boots.canDegrade)
                chances.Add(new DegradeChance(5, boots));

            if (chances.Count > 0)
            {
                // The integer Range excludes its upper bound, so the roll is 0–99.
                int roll = Random.Range(0, 100);

                foreach (DegradeChance degrade in chances)
                {
                    if (roll < degrade.chance)
                    {
                        degrade.gadget.DegradeCondition();
                        break;
                    }

                    // Shifts the roll down so the next gadget's weight covers the following band.
                    roll -= degrade.chance;
                }
            }
        }

        public void AddExperience(int experience)
        {
            // At max level, experience is no longer added at all.
            if (m_level >= PLAYER_LEVEL_MAX)
                return;

            List<Plunder> levelEquipment = new List<Plunder>();

            int prevLevel = m_level;

            m_experience = m_experience + experience;
            m_level = m_vocation.GetLevelFromExperience(m_experience, m_levelAttributes, ref levelEquipment);

            if(m_level > prevLevel)
            {
                SetupOverallHealth();
                // Routes the heal-to-full through UpdateHitPoints so the HUD and damage flash
                // refresh too.
                UpdateHitPoints(hitPointsMax - hitPoints);

                m_inventory.AddLevelEquipment(levelEquipment);

                m_levelUpSource.Play(Master.instance.GetSound(Master.Sounds.LEVEL_UP));

                GameScene.instance.PlayerLevelUp();
            }
        }

        /// <summary>
        /// Null and looping effects are refused. If an effect is already playing, the prefab is
        /// only queued; otherwise it is instantiated at once under the render parent.
        /// </summary>
        public void PlayPauseEffect(EffectAnim effect)
        {
            // play pause animation and freeze the game
            if (effect == null)
                Debug.LogError("Pause effect missing");
            else if (effect.HasLoop())
                Debug.LogError("Pause effect loops: " + effect.name);
            else if (m_pauseEffects.Count > 0)
                m_pauseEffects.Add(effect);
            else
            {
                EffectAnim newEffect = EffectAnim.Create(QuareVia.Int2.ZERO, effect, renderParent.self.transform);
                m_pauseEffects.Add(newEffect);
            }
        }

        /// <summary>
        /// Returns false only when the queue is empty or the last effect has just finished. When
        /// the front effect finishes, the next one is instantiated and true is returned without
        /// updating it on this call.
        /// </summary>
        public bool PauseEffectUpdate()
        {
            // check pause effect animations, return true when the current animation needs to continue playing

            bool update = false;

            if (m_pauseEffects.Count > 0)
            {
                EffectAnim effect = m_pauseEffects[0];

                if (EffectAnim.UpdateCheck(ref effect))
                    update |= true;
                else
                {
                    // effect done, remove it
                    m_pauseEffects.RemoveAt(0);

                    // create next effect in lineup
                    if(m_pauseEffects.Count > 0)
                    {
                        // Replaces the queued prefab with its instance in place, so index 0 is
                        // always a live instance.
                        m_pauseEffects[0] = EffectAnim.Create(QuareVia.Int2.ZERO, m_pauseEffects[0], renderParent.self.transform);
                        update |= true;
                    }
                }
            }

            return update;
        }

        /// <summary>
        /// Ignored while a move is in progress. A zero direction only stops the walking animation.
        /// </summary>
        public void DoMoveAction(QuareVia.Int2 dir)
        {
            // called by scene when player is scripted to move in a direction

            if(m_moveDir == QuareVia.Int2.ZERO)
            {
                if (dir != QuareVia.Int2.ZERO)
                {
                    m_moveDir = dir;
                    StartMove(0);
                }
                else
                    m_bipedModel.SetMoving(false);
            }
        }

        /// <summary>
        /// The lineage skin is applied first. Empty armor and boot slots fall back to the lineage
        /// body and leg sprites; for an empty helmet, primary or off hand, no call is made.
        /// </summary>
        public void SetBipedSkin()
        {
            // apply the skins for the readied plunder
            m_bipedModel.SetLineage(m_lineage.spriteLineage, m_sex);

            int index;

            Helmet helmet = m_inventory.GetSlotSelection(SlotData.Kind.HELMET, out index) as Helmet;
            if (helmet != null)
                m_bipedModel.SetHelmet(helmet.bipedSprites, helmet.boost);

            Armor armor = m_inventory.GetSlotSelection(SlotData.Kind.ARMOR, out index) as Armor;
            if (armor != null)
                m_bipedModel.SetArmor(armor.bipedSprites, m_sex, armor.boost);
            else
                m_bipedModel.SetArmor(m_lineage.spriteBody, m_sex);

            Boot boots = m_inventory.GetSlotSelection(SlotData.Kind.BOOT, out index) as Boot;
            if (boots != null)
                m_bipedModel.SetBoot(boots.bipedSprites, boots.boost);
            else
                m_bipedModel.SetBoot(m_lineage.spriteLegs);

            Primary primary = m_inventory.GetSlotSelection(SlotData.Kind.PRIMARY, out index) as Primary;
            if (primary != null)
                m_bipedModel.SetPrimaryWeapon(primary.bipedSprites, primary.boost, primary.aspectData);

            OffHand offhand = m_inventory.GetSlotSelection(SlotData.Kind.OFF_HAND, out index) as OffHand;
            if (offhand != null)
                m_bipedModel.SetOffHandWeapon(offhand.bipedSprites, offhand.boost, offhand.aspectData);
        }

		/// <summary>
		/// Same stacking as GetAttributes but without ongoing modifiers, so temporary effects do
		/// not change max health. Example: a health trait of 12 and a hitPointScale of 5 give 60.
		/// </summary>
		private void SetupOverallHealth()
		{
			Attributes attributes = new Attributes(m_baseAttributes);

            attributes.TuneAttributes(m_levelAttributes);
            attributes.TuneAttributes(m_inventory.attributes);

            int health = attributes.GetTrait(TraitInfo.Kind.HEALTH);

            SetHitPoints(health * Master.instance.hitPointScale);
		}

		/// <summary>
		/// The eight neighbours, with the cardinal directions first, then the player's own tile
		/// last.
		/// </summary>
		static QuareVia.Int2[] s_pickupPattern = new QuareVia.Int2[9] { QuareVia.Int2.UP, QuareVia.Int2.DOWN, QuareVia.Int2.LEFT, QuareVia.Int2.RIGHT,
																	  QuareVia.Int2.UP_LEFT, QuareVia.Int2.DOWN_RIGHT, QuareVia.Int2.UP_RIGHT, QuareVia.Int2.DOWN_LEFT, QuareVia.Int2.ZERO };
		/// <summary>
		/// Picks up any drop on the nine tiles around and under the player, with auto-sell enabled.
		/// </summary>
		private void CheckDrops()
		{
			for (int i = 0; i < s_pickupPattern.Length; ++i)
			{
				QuareVia.Int2 pos = mapPosition + s_pickupPattern[i];

				Drop drop = Drop.Pickup(pos);

				if (drop != null)
					inventory.AddDrop(Inventory.AutoSell.ENABLED, drop.plunder, drop);
			}
		}
    }
}
