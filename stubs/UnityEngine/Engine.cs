// Stand-in for Unity: the player loop. It keeps every live object, sends the life-cycle messages
// (Awake, OnEnable, Start, Update, OnDisable, OnDestroy), resumes coroutines, loads scenes between
// frames and counts time. host/ and tests drive it frame by frame; nothing in src/ calls it. Prefabs loaded from
// data are templates: not live, no messages, untouched by scene loads; Object.Instantiate makes live copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal const int PERSISTENT_SCENE = -1;
        internal const int TEMPLATE_SCENE = -2;
        internal static int s_templates;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> s_messages = new Dictionary<string, MethodInfo>();
        private static int s_building;
        private static int s_sceneId;
        private static string s_sceneName = string.Empty;
        private static string s_pendingScene;

        public static float deltaTime = 1f / 30f;
        public static bool quitRequested;
        internal static float time;

        public static string activeSceneName
        {
            get { return s_sceneName; }
        }

        public static IEnumerable<GameObject> liveObjects
        {
            get { return s_objects.ToArray(); }
        }

        // A fresh player (tests start each game this way): every object destroyed (OnDisable/OnDestroy sent),
        // loaded assets, PlayerPrefs read, logged errors and time forgotten.
        public static void Reset()
        {
            s_building = 0;
            s_templates = 0;
            foreach (GameObject go in s_objects.ToArray())
                if (ReferenceEquals(go.transform.parent, null))
                    Destroy(go, true);
            s_objects.Clear();
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            s_sceneId = 0;
            s_sceneName = string.Empty;
            s_pendingScene = null;
            time = 0f;
            quitRequested = false;
            AssetLoader.Clear();
            PlayerPrefs.Forget();
            Debug.errors.Clear();
        }

        // The run ends (Application.Quit): PlayerPrefs are written as Unity writes them on quit.
        public static void Shutdown()
        {
            PlayerPrefs.Save();
        }

        // Load a scene now (the boot scene): the current scene's objects go, the named scene's come.
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in s_objects.ToArray())
                if (go.m_scene != PERSISTENT_SCENE && ReferenceEquals(go.transform.parent, null))
                    Destroy(go, true);
            s_sceneId++;
            s_sceneName = sceneName;
            AssetLoader.LoadScene(sceneName);
        }

        internal static void RequestScene(string sceneName)
        {
            s_pendingScene = sceneName;
        }

        // One frame: Start for new behaviours, Update for all, coroutines, scene loads, end of frame.
        public static void Frame()
        {
            // Time moves by the fixed deltaTime each frame, 1/30 s unless a host changes it, so
            // Time.time is about 0.1 after three frames; Unity measures the real time between
            // frames.
            time += deltaTime;

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.m_started && mb.isActiveAndEnabled)
                {
                    mb.m_started = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.m_started && mb.isActiveAndEnabled)
                    Send(mb, "Update");
            }

            ResumeCoroutines(false);

            if (s_pendingScene != null)
            {
                string next = s_pendingScene;
                s_pendingScene = null;
                LoadScene(next);
            }

            ResumeCoroutines(true);

            // A deferred destroy happens only after the end-of-frame coroutines, so those
            // coroutines still see the object; Unity destroys it before rendering, which comes
            // before WaitForEndOfFrame resumes.
            foreach (Object obj in s_pendingDestroy.ToArray())
                Destroy(obj, true);
            s_pendingDestroy.Clear();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in s_objects.ToArray())
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour && !c.m_destroyed)
                        list.Add((MonoBehaviour)c);
            return list;
        }

        internal static void Register(GameObject go)
        {
            go.m_scene = s_templates > 0 ? TEMPLATE_SCENE : s_sceneId;
            if (s_templates > 0)
                return;
            s_objects.Add(go);
        }

        // While a hierarchy is built from data or copied, messages wait until it is whole.
        internal static void BeginBuild()
        {
            s_building++;
        }

        internal static void EndBuild(List<GameObject> wake)
        {
            s_building--;
            if (s_building == 0)
                foreach (GameObject go in wake)
                    Awaken(go);
        }

        private static bool Live(GameObject go)
        {
            return s_building == 0 && go.m_scene != TEMPLATE_SCENE;
        }

        internal static void ComponentAdded(Component component)
        {
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb == null || !Live(component.gameObject) || !component.gameObject.activeInHierarchy)
                return;
            Wake(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Send(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_enabledCalled && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_enabledCalled = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Awaken(GameObject go)
        {
            if (go.m_destroyed || !go.activeInHierarchy)
                return;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour && !c.m_destroyed)
                    Wake((MonoBehaviour)c);
            foreach (Transform child in go.transform.m_children.ToArray())
                Awaken(child.gameObject);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (!Live(go))
                return;
            if (active)
                Awaken(go);
            else
                Disable(go);
        }

        // Deactivating an object stops its coroutines; disabling a behaviour does not.
        private static void Disable(GameObject go)
        {
            foreach (Coroutine coroutine in s_coroutines)
                if (coroutine.m_owner.m_gameObject == go)
                    coroutine.m_done = true;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_enabledCalled)
                {
                    mb.m_enabledCalled = false;
                    Send(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
                if (child.gameObject.m_activeSelf)
                    Disable(child.gameObject);
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour mb = behaviour as MonoBehaviour;
            if (mb == null || !Live(mb.gameObject) || !mb.gameObject.activeInHierarchy)
                return;
            if (mb.m_enabled)
                Wake(mb);
            else if (mb.m_enabledCalled)
            {
                mb.m_enabledCalled = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
                go = ((Component)target).gameObject;
            if (go == null || go.m_scene == TEMPLATE_SCENE)
                return;
            // Climbs to the root and marks the whole tree persistent; Unity accepts only a root
            // object, or a component on one, and just warns when given a child.
            while (!ReferenceEquals(go.transform.parent, null))
                go = go.transform.parent.gameObject;
            SetScene(go, PERSISTENT_SCENE);
        }

        internal static void SetScene(GameObject go, int scene)
        {
            go.m_scene = scene;
            foreach (Transform child in go.transform.m_children)
                SetScene(child.gameObject, scene);
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (Object.IsNull(obj))
                return;
            if (!immediate)
            {
                if (!s_pendingDestroy.Contains(obj))
                    s_pendingDestroy.Add(obj);
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_children.ToArray())
                    Destroy(child.gameObject, true);
                foreach (Component c in go.m_components.ToArray())
                    DestroyComponent(c);
                go.m_destroyed = true;
                if (!ReferenceEquals(go.transform.m_parent, null))
                    go.transform.m_parent.m_children.Remove(go.transform);
                s_objects.Remove(go);
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                if (component is Transform)
                    Destroy(component.gameObject, true);
                else
                {
                    DestroyComponent(component);
                    component.gameObject.m_components.Remove(component);
                }
                return;
            }
            obj.m_destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !mb.m_destroyed)
            {
                if (mb.m_enabledCalled)
                {
                    mb.m_enabledCalled = false;
                    Send(mb, "OnDisable");
                }
                if (mb.m_awoken)
                    Send(mb, "OnDestroy");
            }
            c.m_destroyed = true;
        }

        // Messages: a method of that name with no parameters, of any visibility, on the behaviour's class or a base.
        internal static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo method = FindMethod(mb.GetType(), message);
            if (method == null)
                return;
            try
            {
                object result = method.Invoke(mb, null);
                if (result is IEnumerator)
                    StartCoroutine(mb, (IEnumerator)result);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            MethodInfo method;
            if (s_messages.TryGetValue(key, out method))
                return method;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                    break;
            }
            s_messages[key] = method;
            return method;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, string methodName)
        {
            MethodInfo method = FindMethod(owner.GetType(), methodName);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine(owner, (IEnumerator)method.Invoke(owner, null));
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine();
            coroutine.m_owner = owner;
            coroutine.m_frames.Push(routine);
            Step(coroutine);
            if (!coroutine.m_done)
                s_coroutines.Add(coroutine);
            return coroutine;
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (coroutine.m_done || coroutine.m_endOfFrame != endOfFrame)
                    continue;
                MonoBehaviour owner = coroutine.m_owner;
                if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy)
                    coroutine.m_done = true;
                else
                    Step(coroutine);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.m_endOfFrame = false;
            while (coroutine.m_frames.Count > 0)
            {
                IEnumerator top = coroutine.m_frames.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    coroutine.m_done = true;
                    return;
                }
                if (!more)
                {
                    coroutine.m_frames.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    coroutine.m_frames.Push((IEnumerator)current);
                    continue;
                }
                // Any value other than an IEnumerator or a WaitForEndOfFrame, null included,
                // resumes on the next frame's first pass. A yielded object that is not an
                // IEnumerator can therefore never make a routine wait longer than one frame,
                // whereas in Unity a WaitForSeconds waits for its time.
                coroutine.m_endOfFrame = current is WaitForEndOfFrame;
                return;
            }
            coroutine.m_done = true;
        }
    }
}
