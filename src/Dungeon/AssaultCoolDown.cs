using UnityEngine;

namespace Dungeon
{
    // Turns left before an assault or skill can be used again.
    public struct AssaultCoolDown
    {
        private float m_coolDown;
        private float m_remaining;

        public bool cooling
        {
            get { return m_remaining > 0f; }
        }

        public float fill
        {
            // 0 right after Start, 1 once ready. For example, cool down 4 with 1 remaining gives
            // 0.75. While cooling, m_coolDown > 0, so there is no division by zero.
            get { return cooling ? 1f - m_remaining / m_coolDown : 1f; }
        }

        public void Reset()
        {
            m_coolDown = 0f;
            m_remaining = 0f;
        }

        public void Start(float coolDown)
        {
            // A zero or negative cool down leaves it not cooling.
            m_coolDown = coolDown;
            m_remaining = coolDown;
        }

        // returns true when the cool down runs out
        public bool Reduce(float turnDeltaTime)
        {
            // Returns true only on the call that brings it to zero.
            if (!cooling)
            {
                return false;
            }
            m_remaining = Mathf.Max(0f, m_remaining - turnDeltaTime);
            return !cooling;
        }
    }
}
