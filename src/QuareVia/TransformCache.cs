/*
 * Value copy of a GameObject's local position, euler angles, scale and own active flag. The caches
 * use it to compare values before writing to Unity and to pass pose data in and out.
 */
using UnityEngine;

namespace QuareVia {
    public struct TransformCache {
        /// <summary>
        /// Reset values: origin, no rotation, unit scale, inactive.
        /// </summary>
        static TransformCache s_reset = new TransformCache(Vector3.zero, Vector3.zero, Vector3.one, BoolActive.INACTIVE);

        public static TransformCache reset { get { return s_reset; } }
        public void Reset() {
            this.Set(s_reset);
        }

        public Vector3 position;
        public Vector3 eulerAngles;
        public Vector3 scale;
        public bool active;

        public TransformCache(Vector3 position, Vector3 eulerAngles, Vector3 scale, BoolActive active) {
            this.position = position;
            this.eulerAngles = eulerAngles;
            this.scale = scale;
            // Only BoolActive.ACTIVE maps to true.
            this.active = active == BoolActive.ACTIVE;
        }

        public TransformCache(TransformCache copy) {
            this.position = copy.position;
            this.eulerAngles = copy.eulerAngles;
            this.scale = copy.scale;
            this.active = copy.active;
        }

        public void Set(TransformCache copy) {
            this.position = copy.position;
            this.eulerAngles = copy.eulerAngles;
            this.scale = copy.scale;
            this.active = copy.active;
        }

        public void Set(GameObject gameObject) {
            this.position    = gameObject.transform.localPosition;
            this.eulerAngles = gameObject.transform.localEulerAngles;
            this.scale       = gameObject.transform.localScale;
            // This reads activeSelf, not activeInHierarchy, matching the SetActive writes in
            // ContainerCache, so a container under an inactive parent still reads as active.
            this.active      = gameObject.activeSelf;
        }
    }
}
