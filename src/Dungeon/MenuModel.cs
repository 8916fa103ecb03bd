/*
 * Turns the player's equipped slots into on-screen action buttons and each frame converts button
 * presses and joystick input into a Piece.Action command. SetupMenu must run first, because it
 * sizes m_readyActions to m_readyModels and restores the saved left/right layout. SetupAction
 * stores the player, target and target count, then calls RefreshActions, which caches the usable
 * primary, off-hand and ready actions, a usable-target icon and the highest-damage action.
 * CheckActions reads those caches, so they are current only after a refresh. Movement steps on the
 * tile grid and is refused by a blocking collider mask.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon
{
    // A model that captures the various actions and assigns them to the two input slots.
    public class MenuModel : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key for the layout side, stored as 1 for swapped and 0 otherwise.
        /// </summary>
        public const string MENU_SWAP_PREF_KEY = "MenuSwap";

        /// <summary>
        /// MoveDirection refuses a step when any of these bits is set at the destination cell.
        /// </summary>
        private const ushort CELL_BLOCK = 0x501F;

        [Header("Swap")]
        [SerializeField] private RectTransform[] m_rectSwaps = null;

        [Header("Actions")]
        [SerializeField] private ActionButtonModel m_targetModel = null;
        [SerializeField] private InputJoystick m_joystick = null;
        [SerializeField] private Image m_joystickVocation = null;
        [SerializeField] private Image m_joystickRing = null;
        [SerializeField] private ActionButtonModel m_actionModel = null;
        [SerializeField] private ActionButtonModel m_primaryModel = null;
        [SerializeField] private ActionButtonModel m_secondaryModel = null;
        /// <summary>
        /// Ready buttons, indexed in step with the inventory's ready slots and with m_readyActions.
        /// </summary>
        [SerializeField] private ActionButtonModel[] m_readyModels = null;

        [Header("UI")]
        [SerializeField] private MapModel m_mapModel = null;
        [SerializeField] private Color m_backSelf = Color.black;
        [SerializeField] private Color m_backDisable = Color.black;
        [SerializeField] private Color m_iconDisable = Color.black;

        /// <summary>
        /// False means the authored layout is in place; each toggle mirrors the rects once more.
        /// </summary>
        private bool m_swapSide = false;

        private Player m_player = null;
        private Piece m_target = null;
        /// <summary>
        /// Target count supplied by the caller; the target button and target cycling both need more
        /// than one.
        /// </summary>
        private int m_targets = 0;
        /// <summary>
        /// Cached by RefreshActions; action is null when the slot is empty or its action is not
        /// available right now.
        /// </summary>
        private SlotAction m_primaryAction;
        private SlotAction m_secondaryAction;
        private ReadyAction[] m_readyActions;
        /// <summary>
        /// Non-null only while a target is set and its IsUsable returned an icon; when set, it
        /// overrides the best action on the main button.
        /// </summary>
        private Sprite m_usableIcon = null;
        /// <summary>
        /// Action with the highest damage estimate among the auto-use ready, primary and off-hand
        /// slots, as chosen by RefreshActions.
        /// </summary>
        private ActionInterface m_bestAction = null;

        /// <summary>
        /// An action paired with its damage estimate; a zero estimate never wins the best-action
        /// choice.
        /// </summary>
        private struct SlotAction
        {
            public ActionInterface action { get; set; }
            public int damageEstimate { get; set; }
        }

        /// <summary>
        /// A ready slot's action plus the slot's auto-use flag; only auto-use entries compete for
        /// the best action or count in AvailableAction.
        /// </summary>
        private struct ReadyAction
        {
            public SlotAction slot { get; set; }
            public bool autoUse { get; set; }
        }

        public bool swapSide
        {
            get 
            {
                return m_swapSide;
            }
        }

        public void SetupMenu()
        {
            // Sizes the ready cache to match the ready buttons, since RefreshActions and
            // CheckActions index both arrays with the same loop bound.
            m_readyActions = new ReadyAction[m_readyModels.Length];

            m_swapSide = PlayerPrefs.GetInt(MENU_SWAP_PREF_KEY, 0) != 0;
            // Mirroring once from the authored layout restores the saved side.
            if (m_swapSide)
            {
                SetMenuSwap();
            }
        }

        public void SwapMenu()
        {
            // The new side is saved before mirroring, so the preference and the layout stay in
            // step.
            m_swapSide = !m_swapSide;
            PlayerPrefs.SetInt(MENU_SWAP_PREF_KEY, m_swapSide ? 1 : 0);
            SetMenuSwap();
        }

        public void ResetInputs()
        {
            m_joystick.ResetEvent();
            m_actionModel.ButtonReset();
            m_primaryModel.ButtonReset();
            m_secondaryModel.ButtonReset();
            for (int i = 0; i < m_readyModels.Length; ++i)
            {
                m_readyModels[i].ButtonReset();
            }
        }

        public void SetupAction(Player player, Piece target, int targets)
        {
            m_player = player;
            m_target = target;
            m_targets = targets;
            // A null player skips the vocation sprite; RefreshActions then clears its caches and
            // returns early.
            if (m_player != null)
            {
                m_joystickVocation.sprite = m_player.vocationData.characteristic.backing;
            }
            RefreshActions();
        }

        public void RefreshActions()
        {
            // The caches are cleared before the null-player check, so with no player the main
            // button has neither a usable icon nor a best action.
            m_usableIcon = null;
            m_bestAction = null;
            if (m_player == null)
            {
                return;
            }

            Attributes playerAttributes = m_player.GetAttributes();
            // With no target, every action is checked against null target attributes.
            Attributes targetAttributes = m_target != null ? m_target.GetAttributes() : null;

            m_primaryAction = RefreshSlot(m_primaryModel, 
                SlotData.Kind.PRIMARY, playerAttributes, targetAttributes);
            m_secondaryAction = RefreshSlot(m_secondaryModel, 
                SlotData.Kind.OFF_HAND, playerAttributes, targetAttributes);
            for (int i = 0; i < m_readyModels.Length; ++i)
            {
                RefreshReady(i, playerAttributes, targetAttributes);
            }

            // the action button can be interacted and determines the best action
            if (m_target != null)
            {
                m_joystickRing.color = m_target.targetColor;
                m_usableIcon = m_target.IsUsable(m_player.mapPosition, true);
            }
            else
            {
                m_joystickRing.color = m_backSelf;
            }

            // A usable target takes the main button outright, drawn in the target's colour;
            // otherwise the button offers the best damaging action.
            if (m_usableIcon != null)
            {
                m_actionModel.SetIcon(m_usableIcon, Master.instance.uiMaterial, Master.instance.uiMaterial, null, 1.0f);
                m_actionModel.Refresh(BoolActive.ACTIVE, m_target.targetColor, Color.white, string.Empty);
            }
            else
            {
                int bestDamage = 0;

                // Candidates are scored in the order ready (auto-use only), primary, off-hand,
                // using a strict greater-than starting from 0. Ties therefore go to the earlier
                // candidate and zero-damage actions never win: ready 5, primary 5, off-hand 7
                // picks the off-hand, while ready 5 and primary 5 alone keep the ready action.
                for (int readyIndex = 0; readyIndex < m_readyActions.Length; ++readyIndex)
                {
                    ReadyAction readyAction = m_readyActions[readyIndex];
                    if (readyAction.slot.action != null && readyAction.autoUse)
                    {
                        if (readyAction.slot.damageEstimate > bestDamage)
                        {
                            m_bestAction = readyAction.slot.action;
                            bestDamage = readyAction.slot.damageEstimate;
                        }
                    }
                }

                if (m_primaryAction.action != null && m_primaryAction.damageEstimate > bestDamage)
                {
                    m_bestAction = m_primaryAction.action;
                    bestDamage = m_primaryAction.damageEstimate;
                }

                if (m_secondaryAction.action != null && m_secondaryAction.damageEstimate > bestDamage)
                {
                    m_bestAction = m_secondaryAction.action;
                    bestDamage = m_secondaryAction.damageEstimate;
                }

                if (m_bestAction != null)
                {
                    SlotDisplay display = m_bestAction.GetActionDisplay(m_player.level);
                    m_actionModel.SetIcon(display.icon, display.material, Master.instance.uiMaterial, display.aspect, display.fill);
                    // With no target, the self background colour is used.
                    m_actionModel.Refresh(BoolActive.ACTIVE, m_target != null ? m_target.targetColor : m_backSelf, Color.white, string.Empty);
                }
                else
                {
                    // use the currect action
                    m_actionModel.SetIcon(m_usableIcon, Master.instance.uiMaterial, Master.instance.uiMaterial, null, 1.0f);
                    // m_usableIcon is null on this path, so the button is emptied and drawn
                    // disabled.
                    m_actionModel.Refresh(BoolActive.INACTIVE, m_backDisable, m_iconDisable, string.Empty);
                }
            }

            // The target button shows the count and is active only when there is a target and more
            // than one target to cycle.
            if (m_target != null && m_targets > 1)
            {
                m_targetModel.Refresh(BoolActive.ACTIVE, m_target.targetColor, Color.white, m_targets.ToString());
            }
            else
            {
                m_targetModel.Refresh(BoolActive.INACTIVE, m_backDisable, m_iconDisable, string.Empty);
            }
        }

        public bool AvailableAction(Piece target)
        {
            // Answers whether the player could act on a given target without touching the cached
            // buttons. It checks a usable target first, then the primary, off-hand and auto-use
            // ready slots, stopping at the first yes.
            if (m_player == null || target == null)
            {
                return false;
            }

            // first test for when the action is self or at least no target is required
            if (target.IsUsable(m_player.mapPosition, false))
            {
                return true;
            }

            // use the primary, off hand and ready slots to determine what action is possible
            // note: does not check for self acting action
            Attributes playerAttributes = m_player.GetAttributes();
            Attributes targetAttributes = target.GetAttributes();
            if (AvailableSlot(SlotData.Kind.PRIMARY, playerAttributes, target, targetAttributes))
            {
                return true;
            }

            if (AvailableSlot(SlotData.Kind.OFF_HAND, playerAttributes, target, targetAttributes))
            {
                return true;
            }

            for (int i = 0; i < m_readyModels.Length; ++i)
            {
                if (AvailableReady(i, playerAttributes, target, targetAttributes))
                {
                    return true;
                }
            }

            return false;
        }

        // to be called once a frame to take action on any pressed state and return commands to execute
        public Piece.Action CheckActions(out ConfirmationData confirmationData)
        {
            // Inputs are checked in a fixed priority, and the first one that yields a command
            // returns. Buttons after it are not queried this frame, so their pressed state is kept
            // for a later call.
            confirmationData = null;

            // the target button only cycle targets
            if (m_targetModel.GetAndResetPressed() && m_target != null && m_targets > 1)
            {
                // Cycling targets uses up the frame and issues no command.
                m_mapModel.SetNextTarget(m_player.mapPosition);
                return Piece.Action.NONE;
            }

            // check primary attack / action first, if the button was pushed
            if (m_primaryModel.GetAndResetPressed() && m_primaryAction.action != null)
            {
                // A pressed slot whose action returns NONE falls through to the next input rather
                // than ending the frame.
                Piece.Action action = m_primaryAction.action.UseAction(m_player, m_target);
                if (action != Piece.Action.NONE)
                {
                    return action;
                }
            }

            // check secondary slot
            if (m_secondaryModel.GetAndResetPressed() && m_secondaryAction.action != null)
            {
                Piece.Action action = m_secondaryAction.action.UseAction(m_player, m_target);
                if (action != Piece.Action.NONE)
                {
                    return action;
                }
            }

            // check for any ready actions
            for (int i = 0; i < m_readyModels.Length; ++i)
            {
                ActionButtonModel model = m_readyModels[i];
                // The ready button's press is consumed even when its slot has no action.
                ReadyAction slotAction = m_readyActions[i];
                if (model.GetAndResetPressed())
                {
                    if (slotAction.slot.action != null)
                    {
                        Piece.Action action = slotAction.slot.action.UseAction(m_player, m_target);
                        if (action != Piece.Action.NONE)
                        {
                            return action;
                        }
                    }
                }
            }

            // finally check the best choosen action
            // also cancel the idle action if button is down
            Piece.Action initAction = Piece.Action.NONE;
            // Holding the main button returns IDLE even when its action yields nothing.
            if (m_actionModel.down)
            {
                // hold actions active on button down
                initAction = Piece.Action.IDLE;

                // use the flextarget action or selffeedback
                if (m_usableIcon != null)
                {
                    // m_usableIcon is set only while m_target is non-null, so m_target can be used
                    // here; confirmationData is filled only on this path.
                    Piece.Action action = m_target.HandleUsedAction(out confirmationData);
                    if (action != Piece.Action.NONE)
                    {
                        return action;
                    }
                }
                else if (m_bestAction != null)
                {
                    Piece.Action action = m_bestAction.UseAction(m_player, m_target);
                    if (action != Piece.Action.NONE)
                    {
                        return action;
                    }
                }
            }

            // finally check if joystick is moved, eat on any input
            // cancel the idle action with movement
            if (m_joystick != null && m_joystick.direction != InputJoystick.Direction.NONE)
            {
                initAction = Piece.Action.IDLE;

                // attempt to move the player
                if (TryMove(m_joystick.direction))
                {
                    return Piece.Action.MOVE;
                }
            }
            else
            {
                // eat any hold if no movement happens
                MoveDirection(Int2.ZERO);
            }

            // no command by default
            return initAction;
        }

        private void SetMenuSwap()
        {
            for (int i = 0; i < m_rectSwaps.Length; ++i)
            {
                SwapRect(m_rectSwaps[i]);
            }
        }

        private void SwapRect(RectTransform rect)
        {
            // Pivot x and y swap places, so (0, 1) becomes (1, 0). Horizontal anchors and offsets
            // mirror around the centre: anchors 0 to 0.3 become 0.7 to 1, and offsets 10 and -20
            // become 20 and -10. Applying it twice restores the rect.
            rect.pivot = new Vector2(rect.pivot.y, rect.pivot.x);
            // The old min values are saved first because each new edge is built from the opposite
            // old edge.
            float anchor = rect.anchorMin.x;
            rect.anchorMin = new Vector2(1.0f - rect.anchorMax.x, rect.anchorMin.y);
            rect.anchorMax = new Vector2(1.0f - anchor, rect.anchorMax.y);
            float offset = rect.offsetMin.x;
            rect.offsetMin = new Vector2(-rect.offsetMax.x, rect.offsetMin.y);
            rect.offsetMax = new Vector2(-offset, rect.offsetMax.y);
        }

        // Attempt the move the player according to joystick attempt
        //   first try to move as close to the facing direction if joystick has no component
        //   then try to move the specified direction and if fails try to shift back to exact direction
        private bool TryMove(InputJoystick.Direction dir)
        {
            // Each check fires only for matching directions, and the first MoveDirection that
            // succeeds ends the search. UL tries up-left, then up, then left; U tries up, then
            // up-left, then up-right. A blocked step therefore slides to a neighbouring free step,
            // and each blocked try reports its collision.
            if (dir == InputJoystick.Direction.UL && MoveDirection(Int2.UP_LEFT))
            {
                return true;
            }

            if (dir == InputJoystick.Direction.UR && MoveDirection(Int2.UP_RIGHT))
            {
                return true;
            }

            if ((dir == InputJoystick.Direction.UL || dir == InputJoystick.Direction.U || dir == InputJoystick.Direction.UR)
                && MoveDirection(Int2.UP))
            {
                return true;
            }

            if (dir == InputJoystick.Direction.U)
            {
                if (MoveDirection(Int2.UP_LEFT))
                {
                    return true;
                }

                if (MoveDirection(Int2.UP_RIGHT))
                {
                    return true;
                }
            }

            if (dir == InputJoystick.Direction.DL && MoveDirection(Int2.DOWN_LEFT))
            {
                return true;
            }

            if (dir == InputJoystick.Direction.DR && MoveDirection(Int2.DOWN_RIGHT))
            {
                return true;
            }

            if ((dir == InputJoystick.Direction.DL || dir == InputJoystick.Direction.D || dir == InputJoystick.Direction.DR)
                && MoveDirection(Int2.DOWN))
            {
                return true;
            }

            if (dir == InputJoystick.Direction.D)
            {
                if (MoveDirection(Int2.DOWN_LEFT))
                {
                    return true;
                }

                if (MoveDirection(Int2.DOWN_RIGHT))
                {
                    return true;
                }
            }

            if ((dir == InputJoystick.Direction.UL || dir == InputJoystick.Direction.L || dir == InputJoystick.Direction.DL)
                && MoveDirection(Int2.LEFT))
            {
                return true;
            }

            if (dir == InputJoystick.Direction.L)
            {
                if (MoveDirection(Int2.UP_LEFT))
                {
                    return true;
                }

                if (MoveDirection(Int2.DOWN_LEFT))
                {
                    return true;
                }
            }

            if ((dir == InputJoystick.Direction.UR || dir == InputJoystick.Direction.R || dir == InputJoystick.Direction.DR)
                && MoveDirection(Int2.RIGHT))
            {
                return true;
            }

            if (dir == InputJoystick.Direction.R)
            {
                if (MoveDirection(Int2.UP_RIGHT))
                {
                    return true;
                }

                if (MoveDirection(Int2.DOWN_RIGHT))
                {
                    return true;
                }
            }

            // no move so change player facing
            GameScene.instance.player.ChangeFace(GetDirection(dir));

            // stop player movement from any direction since no action happened
            // This call will eat any motion for this update frame, so it is not dependent on joystick action after call.
            MoveDirection(Int2.ZERO);

            // Every tried step was blocked, so the player only turned to face the input and
            // CheckActions falls back to IDLE.
            return false;
        }

        private static bool MoveDirection(Int2 dir)
        {
            // Uses the scene's player rather than m_player. A zero step skips the collision check
            // and always reaches DoMoveAction.
            Player player = GameScene.instance.player;

            if (dir != Int2.ZERO)
            {
                // Colliders are read at the destination cell; a block passes the bits to
                // MoveCollision and leaves the player in place.
                ushort colliders = GameScene.tileManager.tileLayer.GetColliders(player.mapPosition + dir);
                if ((colliders & CELL_BLOCK) != 0)
                {
                    GameScene.instance.MoveCollision(colliders);
                    return false;
                }
            }

            player.DoMoveAction(dir);
            return true;
        }

        private Int2 GetDirection(InputJoystick.Direction dir)
        {
            // Maps a joystick direction to a grid step for facing; NONE or any unlisted value
            // gives Int2.ZERO.
            switch (dir)
            {
                case InputJoystick.Direction.UL:
                    return Int2.UP_LEFT;
                case InputJoystick.Direction.U:
                    return Int2.UP;
                case InputJoystick.Direction.UR:
                    return Int2.UP_RIGHT;
                case InputJoystick.Direction.L:
                    return Int2.LEFT;
                case InputJoystick.Direction.R:
                    return Int2.RIGHT;
                case InputJoystick.Direction.DL:
                    return Int2.DOWN_LEFT;
                case InputJoystick.Direction.D:
                    return Int2.DOWN;
                case InputJoystick.Direction.DR:
                    return Int2.DOWN_RIGHT;
                default:
                    return Int2.ZERO;
            }
        }

        private SlotAction RefreshSlot(ActionButtonModel model, SlotData.Kind slot, Attributes playerAttributes, Attributes targetAttributes)
        {
            // Only the first choice for the slot is shown and evaluated; an empty list clears the
            // button.
            List<Plunder> slotChoices = m_player.inventory.GetSlotChoices(slot);
            return RefreshAction(model, slotChoices.Count > 0 ? slotChoices[0] : null, playerAttributes, targetAttributes);
        }

        private void RefreshReady(int index, Attributes playerAttributes, Attributes targetAttributes)
        {
            ActionButtonModel model = m_readyModels[index];
            ReadySlot readySlot = m_player.inventory.GetReadySlot(index);
            // Writes into the array that SetupMenu allocated; the autoUse flag is copied whether
            // or not the slot holds plunder.
            m_readyActions[index].slot = RefreshAction(model, readySlot.plunder, playerAttributes, targetAttributes);
            m_readyActions[index].autoUse = readySlot.autoUse;
        }

        private SlotAction RefreshAction(ActionButtonModel model, Plunder plunder, Attributes playerAttributes, Attributes targetAttributes)
        {
            SlotAction slotAction = new SlotAction();
            slotAction.action = null;
            slotAction.damageEstimate = 0;
            if (plunder != null)
            {
                SlotInterface slotInterface = plunder as SlotInterface;
                SlotDisplay display = slotInterface.GetSlotDisplay(m_player.level);
                // The icon is set even when the action is unavailable, so the button still shows
                // the item, dimmed.
                model.SetIcon(display.icon, display.material, Master.instance.uiMaterial, display.aspect, display.fill);
                slotAction.action = slotInterface as ActionInterface;

                BoolActive state = BoolActive.INACTIVE;
                Color back = m_backDisable;
                Color icon = m_iconDisable;
                AssaultRollData rollData;
                AssaultDamageData damageData;
                // An available action gets its damage estimate and active colours. An unavailable
                // one is nulled, so neither the best-action choice nor CheckActions can fire it.
                if (slotAction.action != null 
                    && slotAction.action.ActionAvailable(m_player, playerAttributes, m_target, targetAttributes, out rollData, out damageData))
                {
                    slotAction.damageEstimate = rollData.EstimateDamage(damageData);
                    state = BoolActive.ACTIVE;
                    // Self actions use the self background and targeted ones the target colour; a
                    // non-self action with no target keeps the disabled background while its icon
                    // turns white.
                    if (slotAction.action.selfAction)
                    {
                        back = m_backSelf;
                    }
                    else if (m_target != null)
                    {
                        back = m_target.targetColor;
                    }
                    icon = Color.white;
                }
                else
                {
                    slotAction.action = null;
                }
                model.Refresh(state, back, icon, display.rate);
            }
            else
            {
                // An empty slot clears the icon and shows the button disabled, with a zero
                // estimate.
                model.SetIcon(null, null, null, null, 0.0f);
                model.Refresh(BoolActive.INACTIVE, m_backDisable, m_iconDisable, string.Empty);
            }
            return slotAction;
        }

        // test slot contents for an action available
        private bool AvailableSlot(SlotData.Kind slot, Attributes playerAttributes, Piece target, Attributes targetAttributes)
        {
            List<Plunder> slotChoices = m_player.inventory.GetSlotChoices(slot);
            // Matches RefreshSlot: only the first choice of the slot is tested.
            if (slotChoices.Count < 1)
            {
                return false;
            }
            return AvailableAction(slotChoices[0], playerAttributes, target, targetAttributes);
        }

        private bool AvailableReady(int index, Attributes playerAttributes, Piece target, Attributes targetAttributes)
        {
            ReadySlot readySlot = m_player.inventory.GetReadySlot(index);
            // Ready slots not set to auto-use never count as available, the same rule the
            // best-action choice uses.
            if (!readySlot.autoUse)
            {
                return false;
            }
            return AvailableAction(readySlot.plunder, playerAttributes, target, targetAttributes);
        }

        private bool AvailableAction(Plunder plunder, Attributes playerAttributes, Piece target, Attributes targetAttributes)
        {
            // Returns false for an empty slot, a missing target, plunder that is not an action, or
            // a self action, before asking ActionAvailable; the roll and damage outputs are
            // discarded.
            if (plunder == null || target == null)
            {
                return false;
            }

            SlotInterface slotInterface = plunder as SlotInterface;
            ActionInterface action = slotInterface as ActionInterface;
            if (action == null)
            {
                return false;
            }

            // self actions not tested
            // NOTE: this does not matter for the flextarget action
            if (action.selfAction)
            {
                return false;
            }

            AssaultRollData rollData;
            AssaultDamageData damageData;
            return action.ActionAvailable(m_player, playerAttributes, target, targetAttributes, out rollData, out damageData);
        }
    }
}
