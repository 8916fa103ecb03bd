// Stand-in for Unity: the engine's own components (renderers, camera, canvas, particles, audio source, mesh filter).
using UnityEngine.Audio;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material m_material;
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public bool receiveShadows;
        public ShadowCastingMode shadowCastingMode;
        public LightProbeUsage lightProbeUsage;
        public ReflectionProbeUsage reflectionProbeUsage;

        public Material material
        {
            // Returns the stored material itself, or a fresh blank one when none is set; Unity
            // gives each renderer its own copy of the shared material the first time this is read.
            get
            {
                if (m_material == null)
                    m_material = new Material();
                return m_material;
            }
            set { m_material = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public sealed class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }

    // Orthographic camera over a fixed screen (Screen.width x Screen.height).
    public sealed class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public float aspect
        {
            get { return (Screen.width * rect.width) / (Screen.height * rect.height); }
        }

        /// <summary>
        /// The camera's rotation is ignored and the projection is always orthographic, even when
        /// orthographic is false; for example, with orthographicSize 5 on the 720-pixel-high
        /// screen, one pixel is 10/720 units, and pixel (640, 360) maps to the camera's own x and
        /// y.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float pixelX = Screen.width * rect.x, pixelY = Screen.height * rect.y;
            float pixelW = Screen.width * rect.width, pixelH = Screen.height * rect.height;
            float unitsPerPixel = orthographicSize * 2f / pixelH;
            Vector3 center = transform.position;
            return new Vector3(center.x + (position.x - pixelX - pixelW * 0.5f) * unitsPerPixel,
                               center.y + (position.y - pixelY - pixelH * 0.5f) * unitsPerPixel,
                               center.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float pixelX = Screen.width * rect.x, pixelY = Screen.height * rect.y;
            float pixelW = Screen.width * rect.width, pixelH = Screen.height * rect.height;
            float pixelsPerUnit = pixelH / (orthographicSize * 2f);
            Vector3 center = transform.position;
            return new Vector3(pixelX + pixelW * 0.5f + (position.x - center.x) * pixelsPerUnit,
                               pixelY + pixelH * 0.5f + (position.y - center.y) * pixelsPerUnit,
                               position.z - center.z);
        }
    }

    public class RectTransformUtility
    {
        // A screen-space overlay (no camera) puts world and screen in the same pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }
    }

    // No particles are drawn: a system plays for its duration and then reports stopped (a blank one stops at once).
    public sealed class ParticleSystem : Component
    {
        public struct MainModule
        {
            internal ParticleSystem m_system;

            public bool loop
            {
                get { return m_system.m_loop; }
                set { m_system.m_loop = value; }
            }
        }

        [SerializeField] internal bool m_loop;
        [SerializeField] internal float m_duration;
        private float m_playedAt = float.NegativeInfinity;

        public MainModule main
        {
            get { MainModule module = new MainModule(); module.m_system = this; return module; }
        }

        public void Play()
        {
            m_playedAt = Time.time;
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            m_playedAt = restart ? Time.time - t : m_playedAt - t;
        }

        public bool isStopped
        {
            get { return !m_loop && Time.time - m_playedAt >= m_duration; }
        }

        public int particleCount
        {
            // Reports one particle while playing and none once stopped; Unity counts the live
            // particles.
            get { return isStopped ? 0 : 1; }
        }
    }

    // Audio keeps its values and plays nothing (no device here).
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1f;
        public float volume = 1f;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        private bool m_playing;

        public bool isPlaying
        {
            // Only a looping source with a clip ever reports playing here; in Unity, a one-shot
            // source also reports true until its clip ends.
            get { return m_playing && clip != null && loop; }
        }

        public void Play()
        {
            m_playing = true;
        }

        public void Stop()
        {
            m_playing = false;
        }
    }
}
