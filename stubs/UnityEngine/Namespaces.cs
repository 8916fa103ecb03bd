// Stand-in for Unity: the small namespaces (Audio, EventSystems, SceneManagement, Rendering, SocialPlatforms, UnityEditor).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    // Keeps the exposed values it is given (volumes in decibels); there is no sound device.
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

        /// <summary>
        /// This stub accepts any name and always returns true; Unity's AudioMixer.SetFloat returns
        /// false when the mixer exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            m_values[name] = value;
            return true;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Camera pressEventCamera;
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_name;

        public string name
        {
            get { return m_name; }
        }
    }

    public class SceneManager
    {
        public static Scene GetActiveScene()
        {
            Scene scene = new Scene();
            scene.m_name = Engine.activeSceneName;
            return scene;
        }

        // The scene is built from its scene file between this frame and the next.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Engine.RequestScene(sceneName);
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine.SocialPlatforms
{
    // Only imported by the scripts; a namespace needs a type to exist.
    internal static class Placeholder
    {
    }
}

namespace UnityEditor
{
    internal static class Placeholder
    {
    }
}
