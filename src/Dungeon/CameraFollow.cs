/*
 * Follows a target in x and y only, keeping the camera's own z so its depth is kept. ForceUpdate
 * snaps it at once; a null target leaves the camera still.
 */
using UnityEngine;

namespace Dungeon
{
    /// <summary>
    /// Keeps its camera over the target every frame.
    /// </summary>
    public class CameraFollow : MonoBehaviour
    {
        [SerializeField] private Transform m_target = null;

        public Transform target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        public void ForceUpdate()
        {
            if (m_target != null)
            {
                Vector3 position = m_target.position;
                // Only x and y are copied.
                transform.position = new Vector3(position.x, position.y, transform.position.z);
            }
        }

        void Update()
        {
            ForceUpdate();
        }
    }
}
