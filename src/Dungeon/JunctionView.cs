/*
 * Base view for a map junction. InitializeJunction parents it under the model's transform with
 * zero offset, no rotation and unit scale, and hides the here icon. SetHere toggles that icon, and
 * subclasses override Refresh and use VectorSetX to move children along x.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon {
    public class JunctionView : MonoBehaviour {
		[SerializeField, Header ("Junction")]
		Image						m_hereIcon;

        public void InitializeJunction (Transform parent)
        {
            RectTransform rt = GetComponent <RectTransform> ();
            rt.SetParent (parent);
            rt.anchoredPosition = Vector2.zero;
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one;
			m_hereIcon.enabled = false;
        }
        public virtual void Refresh ()
        {}
		public void SetHere (bool here)
		{
			m_hereIcon.enabled = here;
		}

        protected void VectorSetX (Transform tranform, float x)
        {
            Vector3 position = tranform.localPosition;
            position.x = x;
            tranform.localPosition = position;
        }
    }
}
