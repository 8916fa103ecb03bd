/*
 * Drives the dungeon HUD map: it sizes and zooms the map camera, pulses the exit button and fades
 * the plunder label each frame, and works out which tiles and pieces the player can see.
 * SetupCamera must run before SetZoom, because it computes the aspect scale that SetZoom reuses.
 * SetLineOfSight clears the notice bit across the camera's tile bounds and lets FovShadow set it
 * again from the player's end position. It then calls UpdateTargets, which reads that bit to show
 * or hide each piece and pick a target. The target choice lives across calls in m_target,
 * m_targetFixed and m_targets, and is reported through GameScene.RefreshTarget.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon
{
	public class MapModel : MonoBehaviour
	{
        /// <summary>
        /// PlayerPrefs key where SetZoom stores the clamped zoom distance; SetupCamera reads it
        /// back and falls back to m_sightDistance when nothing is saved.
        /// </summary>
        public const string ZOOM_PREF_KEY = "Zoom";

        /// <summary>
        /// Collider bit that SetLineOfSight clears inside the camera bounds and that the FOV
        /// delegate or the no-LOS path sets again; UpdateTargets counts a piece as visible only
        /// when this bit is set at its cell.
        /// </summary>
        private const ushort CELL_NOTICE = 0x8000;
        /// <summary>
        /// These bits only choose the minimap colour in the FOV delegate, tested in the order wall,
        /// then door, then stash.
        /// </summary>
        private const ushort CELL_WALL = 0x0008;
        private const ushort CELL_DOOR = 0x4000;
        private const ushort CELL_STASH = 0x2000;

		/// <summary>
		/// Radius handed to FovShadow and the default zoom when no preference is saved; Start
		/// clamps it into the zoom range, so with min 4 and max 8 a value of 10 becomes 8.
		/// </summary>
		[SerializeField] private int m_sightDistance = 6;
        [Header("Map")]
        [SerializeField] private Camera m_mapCamera = null;
        [SerializeField] private RectTransform m_mapArea = null;

        [Header("UI")]
        [SerializeField] private InputButton m_settings = null;
        [SerializeField] private GameObject m_hudMapObject = null;
        [SerializeField] private InputButton m_miniMap = null;
        [SerializeField] private InputButton m_summary = null;
        [SerializeField] private InputButton m_help = null;
        [SerializeField] private ParticleSystem m_exitWarp = null;
		[SerializeField] private Image m_exitBacking = null;
        [SerializeField] private Color m_exitColorOn = Color.black;
        [SerializeField] private Color m_exitColorGlow = Color.black;
        [SerializeField] private InputButton m_exit = null;
        [SerializeField] private Text m_targetName = null;
        [SerializeField] private Text m_plunderName = null;
        /// <summary>
        /// Seconds the plunder label stays up, with the last quarter spent fading: 2.0 shows it
        /// fully for 1.5 s and then fades it over 0.5 s. At zero the countdown in Update never
        /// starts and the label keeps its text.
        /// </summary>
        [SerializeField] private float m_plunderFadeTime = 0.0f;

		[SerializeField] private int m_zoomDistanceMin = 4;
        [SerializeField] private int m_zoomDistanceMax = 8;

		/// <summary>
		/// Current zoom, set only by SetupCamera and SetZoom; it is zero until SetupCamera runs.
		/// </summary>
		private int m_zoomDistance = 0;

        /// <summary>
        /// Extra scale for a portrait map area, computed by SetupCamera and reused by SetZoom; it
        /// stays 1.0 if SetupCamera has not run.
        /// </summary>
        private float m_orthograhicScale = 1.0f;

        /// <summary>
        /// Collider mask passed to FovShadow.SetVisibleMap together with the sight radius.
        /// </summary>
        private ushort m_sightMask = CELL_WALL | CELL_DOOR;

        /// <summary>
        /// Pieces that were visible, targetable and accepted by EnableTarget on the last
        /// UpdateTargets pass; SetNextTarget cycles through this list.
        /// </summary>
        private List<Piece> m_targets = new List<Piece>();
        /// <summary>
        /// Cached from the last UpdateTargets so that SetNextTarget can pass the same flags to
        /// RefreshTarget without rescanning.
        /// </summary>
        private bool m_haveAttackers = false;
        private bool m_haveBoss = false;
        private Piece m_target = null;
        /// <summary>
        /// Set when the player cycles targets with SetNextTarget; while it is set, UpdateTargets
        /// keeps m_target over the closest piece or attacker. It is cleared only when the setup
        /// step in UpdateTargets finds m_target null.
        /// </summary>
        private bool m_targetFixed = false;

        private bool m_keyAnim = false;
        /// <summary>
        /// Seconds left on the plunder label; zero means no countdown is running.
        /// </summary>
        private float m_plunderTime = 0.0f;

        private enum PieceActivity
        {
            DISABLED,
            INITIALIZE,
            ACTIVE
        }

        //-----------------------------------------------------------
        public int zoomDistance
        {
            get
            {
                return m_zoomDistance;
            }
        }

        public int zoomDistanceMin
        {
            get
            {
                return m_zoomDistanceMin;
            }
        }

        public int zoomDistanceMax
        {
            get
            {
                return m_zoomDistanceMax;
            }
        }

        //-----------------------------------------------------------
        void Start()
		{
			// Keeps the sight radius inside the zoom range, so the FOV radius and the default zoom
			// agree.
			m_sightDistance = Mathf.Clamp(m_sightDistance, m_zoomDistanceMin, m_zoomDistanceMax);
            m_keyAnim = true;

            m_plunderName.text = string.Empty;
            m_plunderTime = 0.0f;
        }

        void Update()
        {
            if (m_keyAnim)
            {
                // Time.time ping-pongs between 0 and 0.75 s, so pp sweeps from 0 to 1 and back
                // every 1.5 s, blending from the glow colour to the on colour.
                float pp = Mathf.PingPong(Time.time, 0.75f) / 0.75f;
                m_exitBacking.color = Color.Lerp(m_exitColorGlow, m_exitColorOn, pp);
            }
            else
            {
                m_exitBacking.color = m_exitColorOn;
            }

            if (m_plunderTime > 0.0f)
            {
                m_plunderTime -= Time.deltaTime;

                // Dropping below zero ends the countdown and clears the label. Within the last
                // quarter of the fade time the alpha falls linearly: with fade time 2.0 and 0.25 s
                // left, alpha is 0.25 / 0.5 = 0.5.
                if (m_plunderTime < 0.0f)
                {
                    m_plunderTime = 0.0f;
                    m_plunderName.text = string.Empty;
                }
                else if (m_plunderTime <= m_plunderFadeTime * 0.25f)
                {
                    Color c = m_plunderName.color; ;
                    c.a = m_plunderTime / (m_plunderFadeTime * 0.25f);
                    m_plunderName.color = c;
                }
            }
        }

        //-----------------------------------------------------------
        public void ShowHudMap(bool show)
		{
			m_hudMapObject.SetActive(show);
		}

        /// <summary>
        /// Switches the interactable target of all five HUD buttons together.
        /// </summary>
        public void EnableButtons(bool active)
        {
            m_settings.targetInteractable = active;
            m_miniMap.targetInteractable = active;
            m_summary.targetInteractable = active;
            m_help.targetInteractable = active;
            m_exit.targetInteractable = active;
        }

        /// <summary>
        /// A null target hides the name label instead of clearing its text.
        /// </summary>
        public void SetupTarget(Piece target)
        {
            if (target != null)
            {
                m_targetName.text = target.displayName;
                m_targetName.gameObject.SetActive(true);
            }
            else
            {
                m_targetName.gameObject.SetActive(false);
            }
        }

        public void AnimateWarp()
        {
            m_exitWarp.gameObject.SetActive(true);
        }

        /// <summary>
        /// Treasure shows its converted gold, Potion its uses value, and anything else its slot
        /// display name. The label is reset to opaque white and the countdown restarted so that
        /// Update can fade it later.
        /// </summary>
        public void ShowPlunder(Plunder plunder)
        {
            if (plunder != null)
            {
                if (plunder is Treasure)
                {
                    m_plunderName.text = "Gold: " + (plunder as Treasure).convertedGold;
                }
                else if (plunder is Potion)
                {
                    m_plunderName.text = "Potion: " + (plunder as Potion).uses;
                }
                else
                {
                    m_plunderName.text = plunder.slotInterface.slotDisplayName;
                }

                m_plunderName.color = Color.white;
                m_plunderTime = m_plunderFadeTime;
            }
            else
            {
                Debug.LogWarning("Show plunder missing");
            }
        }

        public void SetupCamera()
		{
			// The stored zoom is clamped as well, so a saved value outside the current min and max
			// is pulled back into range; with nothing saved, the clamped sight distance is used.
			m_zoomDistance = Mathf.Clamp(PlayerPrefs.GetInt(ZOOM_PREF_KEY, m_sightDistance), m_zoomDistanceMin, m_zoomDistanceMax);

            // setup the camera rect and scale to the UI Map area
            float screenAspect = m_mapArea.rect.width / m_mapArea.rect.height;
            // Fraction of the screen height the viewport covers so the camera's aspect fits the UI
            // map area. For example, camera aspect 1.6 and area aspect 2.0 give 0.8, putting the
            // viewport's bottom edge at 0.2.
            float rectHeightPct = m_mapCamera.aspect / screenAspect;
            // A portrait area (aspect below 1) widens the orthographic size by 1/aspect, so an
            // aspect of 0.5 doubles it; landscape areas keep scale 1.
            m_orthograhicScale = screenAspect < 1.0f ? 1.0f / screenAspect : 1.0f;
            m_mapCamera.rect = new Rect(0.0f, 1.0f - rectHeightPct, 1.0f, 1.0f);
            // orthographicSize is half the view height: zoom 6 gives 6.75 at scale 1 and 13.5 at
            // scale 2. SetZoom uses the same formula.
            m_mapCamera.orthographicSize = (m_zoomDistance + 0.75f) * m_orthograhicScale;
        }

		public void SetLineOfSight()
		{
            Player player = GameScene.instance.player;
            bool losOn = GameScene.instance.arenaLOS;

            SpriteTile.TileLayer mainLayer = GameScene.tileManager.tileLayer;
            // Without a player or tile layer it returns before touching any tiles or targets.
            if (player == null || mainLayer == null)
            {
                return;
            }

            // declare visible delegate
            FovShadow.VisibleDelegate visibleDelegate = delegate (SpriteTile.ColliderCell collider, bool visible)
            {
                // Only cells whose notice bit is still clear are handled, so a cell that FovShadow
                // reports more than once is coloured and tinted just once per pass.
                ushort mask = collider.GetCollider();
                if ((mask & CELL_NOTICE) == 0)
                {
                    if (losOn)
                    {
                        // set the the cell to colored and add to minimap
                        Color c = GameScene.MINIMAP_FLOOR_COLOR;

                        // Wall outranks door and door outranks stash. A stash cell gets the stash
                        // colour only while Stash.GetAt finds a stash there with plunder;
                        // otherwise it keeps the floor colour.
                        if ((mask & CELL_WALL) != 0)
                        {
                            c = GameScene.MINIMAP_WALL_COLOR;
                        }
                        else if ((mask & CELL_DOOR) != 0)
                        {
                            c = GameScene.MINIMAP_DOOR_COLOR;
                        }
                        else if ((mask & CELL_STASH) != 0)
                        {
                            Stash stash = Stash.GetAt(collider.pos);
                            if (stash != null && stash.hasPlunder)
                            {
                                c = GameScene.MINIMAP_STASH_COLOR;
                            }
                        }

                        // Records the cell and its colour; SetLineOfSight calls ApplyVisitedCells
                        // once, after the whole FOV pass.
                        GameScene.instance.miniMap.SetVisitedCell(collider.pos.x, collider.pos.y, c);
                    }

                    // now mark the cell as noticed
                    collider.SetCollider(CELL_NOTICE);
                    // White tint marks the cell as in sight; the reset loop greys every cell in
                    // the camera bounds first, so cells the FOV pass does not reach stay grey.
                    mainLayer.SetTint(collider.pos.x, collider.pos.y, Color.white);
                }
            };

            // setup visiblity
            SpriteTile.LayerCamera layerCam = mainLayer.GetCamera(0);
            Int2 playerPos = player.targetPosition; // make sure we inject the ending pos not interpolated position
            // Only the inclusive tile range of the layer's first camera is reset, so cells outside
            // the view keep whatever notice state they had.
            int minY = layerCam.lowerLeft.y;
            int maxY = layerCam.upperRight.y;
            int minX = layerCam.lowerLeft.x;
            int maxX = layerCam.upperRight.x;

            // reset the notice state of all cells
            Int2 newPos;
            // One collider cell is fetched at the player position and reused as a cursor for the
            // reset loop; SetPos moves it back to the player before the FOV pass.
            SpriteTile.ColliderCell cell = GameScene.tileManager.tileLayer.GetColliderCell(playerPos);
            for (int y = minY; y <= maxY; y++)
            {
                newPos.y = y;
                for (int x = minX; x <= maxX; x++)
                {
                    newPos.x = x;
                    // With line of sight on, cells are cleared and greyed so the FOV pass decides
                    // visibility. With it off, every cell in view is marked noticed at once, so
                    // UpdateTargets shows every piece inside the camera bounds.
                    if (losOn)
                    {
                        // fov shadow will set notices
                        cell.ResetCollider(newPos, CELL_NOTICE);
                        mainLayer.SetTint(newPos.x, newPos.y, Color.gray);
                    }
                    else
                    {
                        // set explore collider to right away
                        cell.SetCollider(newPos, CELL_NOTICE);
                    }
                }
            }

            // re-evaluate visibility present
            if (losOn)
            {
                cell.SetPos(playerPos);
                FovShadow fov = new FovShadow();
                fov.SetVisibleMap(cell, m_sightDistance, FovShadow.Walls.SHOW, m_sightMask, visibleDelegate);
                // Draws the cells recorded during the pass and recentres the minimap on the
                // player's end position.
                GameScene.instance.miniMap.ApplyVisitedCells();
                GameScene.instance.miniMapTransform = playerPos;
            }

            // Runs in both modes, after the notice bits are final, because UpdateTargets reads
            // them to hide or show pieces.
            UpdateTargets(playerPos);
        }

        /// <summary>
        /// Re-reads the notice bit under every piece, builds the new target list and picks
        /// m_target. Callers must set the notice bits first, as SetLineOfSight does.
        /// </summary>
        public void UpdateTargets(Int2 playerPos)
        {
            // get the attackers
            SpriteTile.ColliderCell ccell = GameScene.tileManager.tileLayer.GetColliderCell(playerPos);
            List<Piece> targets = new List<Piece>();
            Piece attacker = null;
            Piece anyTarget = null;
            bool haveBoss = false;
            // Every piece is shown or hidden, but only visible, initialized and targetable pieces
            // are considered as targets.
            for (int i = 0; i < Piece.pieces.Count; ++i)
            {
                Piece piece = Piece.pieces[i];
                ushort colliders = ccell.GetCollider(piece.mapPosition);
                bool visible = ((colliders & CELL_NOTICE) != 0);
                piece.SetMapVisibility(visible ? BoolVisible.SHOW : BoolVisible.HIDE);
                if (visible && piece.initialized && piece.targetable)
                {
                    // make sure to remove from target list if on it
                    if (m_targets.Contains(piece))
                    {
                        m_targets.Remove(piece);
                    }

                    // A piece counts as a target only when EnableTarget accepts it from the player
                    // position.
                    if (piece.EnableTarget(playerPos))
                    {
                        // Closest is judged by squared distance with a strict less-than, so on a
                        // tie the piece earlier in Piece.pieces wins: distances 4 then 4 keep the
                        // first, while 9 then 4 switch to the second.
                        double dd = piece.mapPosition.SquareDistanceTo(playerPos);
                        targets.Add(piece);

                        if (piece is Monster && (piece as Monster).role == Monster.Role.BOSS)
                        {
                            // we are magically aware of any monster that is a boss
                            haveBoss = true;
                            
                        }

                        if (anyTarget == null)
                        {
                            anyTarget = piece;
                        }
                        else if (dd < anyTarget.mapPosition.SquareDistanceTo(playerPos))
                        {
                            anyTarget = piece;
                        }

                        // The closest attacker is tracked separately from the closest target of
                        // any kind.
                        if (piece.attacker)
                        {
                            if (attacker == null)
                            {
                                attacker = piece;
                            }
                            else if (dd < attacker.mapPosition.SquareDistanceTo(playerPos))
                            {
                                attacker = piece;
                            }
                        }
                    }
                    else if (m_target == piece)
                    {
                        // remove a scope that easily walks through cracks to become invisible
                        m_target = null;
                    }
                }
            }

            // make old targets disabled
            for (int i = 0; i < m_targets.Count; ++i)
            {
                // Pieces still in this list were targets last pass but were not re-accepted this
                // pass. Each is disabled if initialized, and m_target is dropped if it is one of
                // them.
                Piece piece = m_targets[i];
                if (piece.initialized)
                {
                    piece.DisableTarget();
                }
                if (piece == m_target)
                {
                    m_target = null;
                }
            }

            // resolve the best target
            if (m_target != null)
            {
                // The attacker check reuses anyAction when the attacker is the same piece as
                // anyTarget, including both being null, and is false when the attacker is null but
                // anyTarget is not.
                bool targetAction = GameScene.instance.TargetActionAvailable(m_target);
                bool anyAction = GameScene.instance.TargetActionAvailable(anyTarget);
                bool attackerAction = (attacker != null && attacker != anyTarget) 
                    ? GameScene.instance.TargetActionAvailable(attacker) 
                    : (attacker == anyTarget ? anyAction : false);
                // Priority: a fixed target, or a usable current target that attacks, stays;
                // otherwise a usable closest attacker; otherwise a usable current target;
                // otherwise the current target stays when the closest target is not usable; only
                // after all of these does the closest target win.
                if (m_targetFixed || (targetAction && m_target.attacker))
                {
                    anyTarget = m_target;
                }
                else if (attackerAction)
                {
                    anyTarget = attacker;
                }
                else if (targetAction)
                {
                    // keep fixed target
                    anyTarget = m_target;
                }
                else if (!anyAction)
                {
                    // keep fixed target
                    anyTarget = m_target;
                }
                else
                {
                    // use closest target
                }
            }

            m_haveAttackers = (attacker != null);
            m_haveBoss = haveBoss;

            // setup target
            if (m_target == null || m_target != anyTarget)
            {
                if (m_target != null)
                {
                    m_target.EnableTarget(playerPos);
                }
                else
                {
                    m_targetFixed = false;
                }
                m_target = anyTarget;
            }

            // keep the list of targets
            m_targets.Clear();
            // This pass's list becomes the old-target list that the next pass compares against.
            m_targets = targets;

            // call this after both targets and m_targets are set
            GameScene.instance.RefreshTarget(m_target, m_targets.Count, m_haveAttackers, m_haveBoss);
        }

        /// <summary>
        /// Clamps and saves the zoom, then resizes the camera with the scale SetupCamera computed.
        /// It forces a tile-layer update and reruns SetLineOfSight, so the cells the new view
        /// covers are greyed and tested again.
        /// </summary>
        public void SetZoom(int value)
		{
			m_zoomDistance = Mathf.Clamp(value, m_zoomDistanceMin, m_zoomDistanceMax);
			PlayerPrefs.SetInt(ZOOM_PREF_KEY, m_zoomDistance);
			m_mapCamera.orthographicSize = (m_zoomDistance + 0.75f) * m_orthograhicScale;
			// reset the visibility tinting
			GameScene.tileManager.tileLayer.ForceUpdate();
			SetLineOfSight();
		}

		public void SetNextTarget(Int2 fromPosition)
		{
            // Needs at least two targets. It finds m_target in the list and moves to the next
            // entry, wrapping from the last to the first, so with three targets index 2 goes to 0.
            // If m_target is not in the list, nothing changes.
            int targetCount = m_targets.Count;
            if (targetCount > 1)
            {
                for(int i = 0; i < targetCount; ++i)
                {
                    if (m_targets[i] == m_target)
                    {
                        // The outgoing target gets EnableTarget from fromPosition, as
                        // UpdateTargets does when it switches targets.
                        m_target.EnableTarget(fromPosition);

                        i += 1;
                        if (i >= targetCount)
                        {
                            i = 0;
                        }

                        m_target = m_targets[i];
                        // Marks the choice as fixed so that UpdateTargets keeps it over the
                        // closest piece.
                        m_targetFixed = true;
                        GameScene.instance.RefreshTarget(m_target, m_targets.Count, m_haveAttackers, m_haveBoss);

                        break;
                    }
                }
            }
		}
    }
}
