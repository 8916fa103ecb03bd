/*
 * Keeps roles in slots indexed by role id, plus a separate list that orders those ids. AddRole
 * fills the first empty slot or appends a new one, and each successful add also appends the id to
 * the order. DeleteRole empties the slot and drops the id's first order entry. Slots are never
 * compacted, so ids stay stable. RefreshOrder brings the two lists back into agreement.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuareVia;

namespace FunTileCore
{
    public class RoleSet : ScriptableObject
    {
        /// <summary>
        /// The slot index is the role id. A null entry is a deleted role whose slot AddRole can
        /// reuse.
        /// </summary>
        [SerializeField]
        List<RoleBase> m_roles = new List<RoleBase>();
        /// <summary>
        /// Role ids in their current order. Each entry should name a live slot, and RefreshOrder
        /// restores that.
        /// </summary>
        [SerializeField]
        List<uint> m_orders = new List<uint>();

        /// <summary>
        /// Counts order entries, not slots, so empty slots are not counted.
        /// </summary>
        public int roleCount { get { return m_orders.Count; } }

        public uint GetOrderRole(int order) { return (order >= 0 && order < m_orders.Count) ? m_orders[order] : TileData.WORLD_ROLE; }
        public bool RemoveOrder(int order)
        {
            if (order >= 0 && order < m_orders.Count)
            {
                m_orders.RemoveAt(order);
                return true;
            }
            return false;
        }
        /// <summary>
        /// An order equal to the count appends. Ids of missing or deleted roles are refused with
        /// false.
        /// </summary>
        public bool AddOrder(int order, uint id)
        {
            if (RoleExists(id) && order >= 0 && order <= m_orders.Count)
            {
                if (order >= 0 && order <= m_orders.Count)
                {
                    m_orders.Insert(order, id);
                }
                return true;
            }
            return false;
        }

        public bool RoleExists(uint id) { return (id < m_roles.Count && m_roles[(int)id] != null); }
        /// <summary>
        /// ALL_ROLE passes here even though it never names a slot.
        /// </summary>
        public bool RoleValid(uint id) { return id == TileData.ALL_ROLE || RoleExists(id); }
        public RoleBase GetRoleBase(uint id) { return (id < m_roles.Count) ? m_roles[(int)id] : null; }
        /// <summary>
        /// A missing or deleted role gets a fallback Draw built from null, 1 and 1 rather than
        /// null.
        /// </summary>
        public TileData.Draw GetRoleDraw(uint id) { return (id < m_roles.Count && m_roles[(int)id] != null) ? m_roles[(int)id].GetDraw() : new TileData.Draw(null, 1f, 1f); }
        public bool RoleBaseExists(RoleBase role)
        {
            for (int i = 0; i < m_roles.Count; i++)
            {
                if (m_roles[i] != null && m_roles[i].gameObject == role.gameObject)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the new or existing id, ALL_ROLE for a null role, or WORLD_ROLE when all
        /// MAX_ROLES slots are taken. Example: with slots [A, null, B], adding C notes slot 1 as
        /// free, finds no match, stores C at 1 and appends 1 to the order.
        /// </summary>
        public uint AddRole(RoleBase role)
        {
            uint val = TileData.ALL_ROLE;
            if (role != null)
            {
                for (int i = 0; i < m_roles.Count; i++)
                {
                    if (m_roles[i] != null && m_roles[i].gameObject == role.gameObject)
                    {
                        Debug.LogWarning("Add role exists");
                        return (uint)i;
                    }
                    // Only the first empty slot is remembered, so lower ids are reused first.
                    if (val == TileData.ALL_ROLE && m_roles[i] == null)
                    {
                        val = (uint)i;
                    }
                }
                if (val != TileData.ALL_ROLE)
                {
                    m_roles[(int)val] = role;
                }
                else if (m_roles.Count < TileData.MAX_ROLES)
                {
                    m_roles.Add(role);
                    val = (uint)(m_roles.Count - 1);
                }
                else
                {
                    Debug.LogError("Role set limit reached: " + TileData.MAX_ROLES);
                    return TileData.WORLD_ROLE;
                }
                m_orders.Add(val);
            }
            else
            {
                Debug.LogError("Add role null");
            }
            return val;
        }
        /// <summary>
        /// Returns true whenever a live slot was cleared, even if its id was absent from the order.
        /// </summary>
        public bool DeleteRole(uint id)
        {
            if (id < m_roles.Count)
            {
                if (m_roles[(int)id] != null)
                {
                    m_roles[(int)id] = null;
                    for (int i = 0; i < m_orders.Count; i++)
                    {
                        if (id == m_orders[i])
                        {
                            m_orders.RemoveAt(i);
                            return true;
                        }
                    }
                    Debug.LogWarning("Delete role not in order: " + id);
                    return true;
                }
                else
                {
                    Debug.LogWarning("Delete role already deleted: " + id);
                }
            }
            else
            {
                Debug.LogError("Delete role invalid: " + id);
            }
            return false;
        }
        public void ClearList()
        {
            m_roles.Clear();
            m_orders.Clear();
        }
        public Sprite GetSprite(uint id)
        {
            if (RoleExists(id))
            {
                return m_roles[(int)id].sprite;
            }
            return null;
        }
        /// <summary>
        /// Returns true if the order changed. Example: slots [A, B, null] with order [2, 0, 2, 0].
        /// The walk keeps the last 0, drops the last 2 because its slot is empty, and drops the
        /// earlier 0 and 2 as duplicates. It then appends B's id 1, giving [0, 1].
        /// </summary>
        public bool RefreshOrder(BoolLog log)
        {
            bool[] found = new bool[m_roles.Count];
            bool changed = false;
            // Walking backward means RemoveAt never shifts an entry not yet visited, and the last
            // copy of a repeated id is the one kept.
            for (int i = m_orders.Count - 1; i >= 0; i--)
            {
                uint id = m_orders[i];
                if (!found[id])
                {
                    found[id] = true;
                    if (m_roles[(int)id] == null)
                    {
                        if (log == BoolLog.ON)
                        {
                            Debug.LogWarning("Role subsets role deleted: " + id);
                        }
                        m_orders.RemoveAt(i);
                        changed = true;
                    }
                }
                else
                {
                    if (log == BoolLog.ON)
                    {
                        Debug.LogError("Role order duplicate: " + id);
                    }
                    m_orders.RemoveAt(i);
                    changed = true;
                }
            }
            // Live roles missing from the order are appended in ascending id order.
            for (uint id = 0; id < found.Length; id++)
            {
                if (!found[id] && m_roles[(int)id] != null)
                {
                    m_orders.Add(id);
                    changed = true;
                }
            }
            return changed;
        }
    }
}
