// Plain stand-in for the Unity engine: the object registry, message dispatch, frame loop and scene loading.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal readonly string Name;

        internal SceneData(string name)
        {
            Name = name;
        }
    }

    internal static class CoreEngine
    {
        const int Awake = 0, OnEnable = 1, Start = 2, FixedUpdate = 3, Update = 4, LateUpdate = 5, OnGUI = 6, OnDisable = 7, OnDestroy = 8;
        static readonly string[] s_MessageNames = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnGUI", "OnDisable", "OnDestroy" };

        sealed class MessageTable
        {
            internal MethodInfo[] Methods;
            internal bool RunsInEditMode;
        }

        static readonly Dictionary<Type, MessageTable> s_Messages = new Dictionary<Type, MessageTable>();

        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<Component> s_Components = new List<Component>();
        internal static readonly List<Object> s_Assets = new List<Object>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<Exception> s_Exceptions = new List<Exception>();

        internal static SceneData s_ActiveScene = new SceneData("");
        internal static readonly SceneData s_DontDestroyScene = new SceneData("DontDestroyOnLoad");
        internal static GameObject s_NextOwner;
        internal static int s_Hold;
        internal static int s_AssetDepth;
        internal static bool s_EditMode;
        internal static bool s_InFrame;
        internal static Action s_Input;
        internal static bool s_NeedCompact;
        internal static int s_NextInstanceId;
        internal static string s_PendingLoad;
        internal static AsyncOperation s_PendingAsync;

        internal static void InitObject(Object o)
        {
            o.m_InstanceId = ++s_NextInstanceId;
            if (s_AssetDepth > 0)
            {
                o.m_IsAsset = true;
                s_Assets.Add(o);
            }
        }

        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_Destroyed;
        }

        internal static void RegisterGameObject(GameObject go)
        {
            if (!go.m_IsAsset)
            {
                go.m_Scene = s_ActiveScene;
                s_GameObjects.Add(go);
            }
        }

        internal static IEnumerable<GameObject> LiveSceneObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                GameObject go = s_GameObjects[i];
                if (!go.m_Destroyed)
                {
                    yield return go;
                }
            }
        }

        internal static GameObject[] Roots(SceneData scene)
        {
            var result = new List<GameObject>();
            foreach (GameObject go in LiveSceneObjects())
            {
                if (go.m_Transform.m_Parent == null && go.m_Scene == scene)
                {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }

        internal static void SetSceneRecursive(GameObject go, SceneData scene)
        {
            go.m_Scene = scene;
            foreach (Transform child in go.m_Transform.m_Children)
            {
                SetSceneRecursive(child.m_GameObject, scene);
            }
        }

        // Components

        internal static Component CreateComponentRaw(GameObject go, Type type)
        {
            GameObject previous = s_NextOwner;
            s_NextOwner = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            catch (MissingMethodException)
            {
                c = (Component)RuntimeHelpers.GetUninitializedObject(type);
                InitObject(c);
            }
            finally
            {
                s_NextOwner = previous;
            }
            c.m_GameObject = go;
            c.m_IsAsset = go.m_IsAsset;
            go.m_Components.Add(c);
            if (!go.m_IsAsset)
            {
                s_Components.Add(c);
            }
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("AddComponent needs a concrete Component type, not " + type);
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform))
                {
                    ReplaceWithRectTransform(go);
                }
                return go.m_Transform;
            }
            // Only m_Type0 of each RequireComponent is honored here; Unity also adds the types
            // named in m_Type1 and m_Type2.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && go.GetComponent(req.m_Type0) == null)
                {
                    AddComponent(go, req.m_Type0);
                }
            }
            Component c = CreateComponentRaw(go, type);
            CoreCloner.FillSerializedNulls(c);
            if (s_Hold == 0 && go.activeInHierarchy)
            {
                Activate(c);
            }
            return c;
        }

        static void ReplaceWithRectTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
            rt.m_GameObject = go;
            rt.m_IsAsset = go.m_IsAsset;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int index = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[index] = rt;
            }
            rt.m_Children = old.m_Children;
            foreach (Transform child in rt.m_Children)
            {
                child.m_Parent = rt;
            }
            old.m_Children = new List<Transform>();
            old.m_Parent = null;
            old.m_Destroyed = true;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            if (!go.m_IsAsset)
            {
                s_Components.Add(rt);
                s_NeedCompact = true;
            }
        }

        // Messages

        static MessageTable MessagesOf(Type type)
        {
            if (s_Messages.TryGetValue(type, out MessageTable table))
            {
                return table;
            }
            table = new MessageTable { Methods = new MethodInfo[s_MessageNames.Length] };
            for (int i = 0; i < s_MessageNames.Length; i++)
            {
                for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(s_MessageNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null)
                    {
                        table.Methods[i] = m;
                        break;
                    }
                }
            }
            table.RunsInEditMode = type.IsDefined(typeof(ExecuteInEditMode), true) || type.IsDefined(typeof(ExecuteAlways), true);
            s_Messages[type] = table;
            return table;
        }

        static bool Allowed(Component c)
        {
            return !c.m_IsAsset && c.m_GameObject != null && !c.m_GameObject.m_IsAsset
                && (!s_EditMode || MessagesOf(c.GetType()).RunsInEditMode);
        }

        static void Send(Component c, int message)
        {
            MethodInfo m = MessagesOf(c.GetType()).Methods[message];
            if (m == null)
            {
                return;
            }
            try
            {
                // The return value is dropped, so a message method declared to return IEnumerator
                // never runs its body here, whereas Unity runs such a Start as a coroutine.
                m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e, c, s_MessageNames[message]);
            }
        }

        internal static void ReportException(Exception e, Component c, string message)
        {
            // Exceptions thrown by message methods are kept in s_Exceptions and printed to
            // standard error, and the loop goes on; Unity also goes on, but writes them to its own
            // log console.
            s_Exceptions.Add(e);
            Console.Error.WriteLine(e.GetType().Name + " in " + c.GetType().Name + "." + message + " on '" + c.name + "': " + e.Message);
            Console.Error.WriteLine(e.StackTrace);
        }

        static bool IsEnabled(Component c)
        {
            return !(c is Behaviour b) || b.m_Enabled;
        }

        internal static void Activate(Component c)
        {
            if (c.m_Destroyed || s_Hold > 0 || !Allowed(c) || !c.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, Awake);
                if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (!c.m_EnabledCalled && IsEnabled(c))
            {
                c.m_EnabledCalled = true;
                Send(c, OnEnable);
            }
        }

        static void Deactivate(Component c)
        {
            if (c.m_EnabledCalled)
            {
                c.m_EnabledCalled = false;
                Send(c, OnDisable);
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if ((nowActive && s_Hold > 0) || go.m_IsAsset)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (nowActive)
                {
                    Activate(c);
                }
                else
                {
                    Deactivate(c);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf && !child.m_Destroyed)
                {
                    HierarchyActiveChanged(child.m_GameObject, nowActive);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null || !b.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (b.m_Enabled)
            {
                Activate(b);
            }
            else
            {
                Deactivate(b);
            }
        }

        internal static void ActivateHierarchy(GameObject go)
        {
            if (go.activeInHierarchy)
            {
                HierarchyActiveChanged(go, true);
            }
        }

        // Destroy

        internal static void QueueDestroy(Object o)
        {
            if (IsAlive(o) && !s_DestroyQueue.Contains(o))
            {
                s_DestroyQueue.Add(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!IsAlive(o))
            {
                return;
            }
            if (o is GameObject go)
            {
                DestroyGameObjectNow(go);
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (o is Component c)
            {
                Deactivate(c);
                if (c.m_Awoken)
                {
                    Send(c, OnDestroy);
                }
                c.m_Destroyed = true;
                c.m_GameObject?.m_Components.Remove(c);
                s_NeedCompact = true;
            }
            else
            {
                o.m_Destroyed = true;
            }
        }

        static void CollectHierarchy(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                CollectHierarchy(child.m_GameObject, into);
            }
        }

        static void DestroyGameObjectNow(GameObject go)
        {
            var all = new List<GameObject>();
            CollectHierarchy(go, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    Deactivate(c);
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Awoken && !c.m_Destroyed)
                    {
                        Send(c, OnDestroy);
                    }
                }
            }
            go.m_Transform.AttachRaw(null);
            foreach (GameObject g in all)
            {
                g.m_Destroyed = true;
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            s_NeedCompact = true;
        }

        internal static void FlushDestroys()
        {
            for (int guard = 0; s_DestroyQueue.Count > 0 && guard < 100; guard++)
            {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
            Compact();
        }

        static void Compact()
        {
            if (!s_NeedCompact)
            {
                return;
            }
            s_NeedCompact = false;
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Components.RemoveAll(c => c.m_Destroyed);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null) && target is Component c)
            {
                go = c.m_GameObject;
            }
            if (!IsAlive(go) || go.m_IsAsset)
            {
                return;
            }
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SetSceneRecursive(go, s_DontDestroyScene);
        }

        // Frame loop

        internal static void RunFrame()
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("Frame() was called from inside a frame.");
            }
            s_InFrame = true;
            try
            {
                Time.BeginFrame();
                GfxFrame.BeginFrame();
                ProcessPendingLoad();
                for (int i = 0; i < s_Components.Count; i++)
                {
                    Component c = s_Components[i];
                    if (!c.m_Started && c.m_Awoken && c.m_EnabledCalled && !c.m_Destroyed && Allowed(c))
                    {
                        c.m_Started = true;
                        Send(c, Start);
                    }
                }
                // FixedUpdate runs exactly once per frame here, outside edit mode; Unity runs it
                // zero or more times per frame to keep pace with the fixed timestep.
                if (!s_EditMode)
                {
                    Pass(FixedUpdate);
                }
                Action input = s_Input;
                s_Input = null;
                input?.Invoke();
                Pass(Update);
                Pass(LateUpdate);
                // OnGUI runs for the layout and again for the repaint, as in Unity; what the last pass draws is shown.
                GUI.BeginFrame();
                Pass(OnGUI);
                GUI.BeginFrame();
                Pass(OnGUI);
                GUI.EndFrame();
                FlushDestroys();
                Input.EndFrame();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        static void Pass(int message)
        {
            int count = s_Components.Count;
            for (int i = 0; i < count; i++)
            {
                Component c = s_Components[i];
                if (c.m_Started && c.m_EnabledCalled && !c.m_Destroyed && MessagesOf(c.GetType()).Methods[message] != null && Allowed(c))
                {
                    Send(c, message);
                }
            }
        }

        // Scenes

        internal static bool RequestLoad(string name)
        {
            if (name == null || !s_Scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return false;
            }
            return true;
        }

        static void ProcessPendingLoad()
        {
            AsyncOperation op = s_PendingAsync;
            if (op != null)
            {
                // An async load finishes on the fourth frame that processes it, with progress 0.3,
                // 0.6 and 0.9 and then 1, while Unity's timing depends on the real loading work;
                // if a plain load is pending by then, the async scene is not built and only the
                // pending one loads.
                op.m_Frames++;
                if (op.m_Frames <= 3)
                {
                    op.m_Progress = 0.3f * op.m_Frames;
                }
                else
                {
                    s_PendingAsync = null;
                    if (s_PendingLoad == null)
                    {
                        LoadSceneNow(op.m_SceneName, false);
                    }
                    op.m_Progress = 1f;
                }
            }
            if (s_PendingLoad != null)
            {
                string name = s_PendingLoad;
                s_PendingLoad = null;
                LoadSceneNow(name, false);
            }
        }

        internal static void LoadSceneNow(string name, bool editMode)
        {
            if (name == null || !s_Scenes.TryGetValue(name, out Action build))
            {
                throw new ArgumentException("No scene named '" + name + "' is registered.");
            }
            UnloadScene();
            s_ActiveScene = new SceneData(name);
            s_EditMode = editMode;
            s_Hold++;
            try
            {
                build();
            }
            finally
            {
                s_Hold--;
            }
            Component[] created = s_Components.ToArray();
            foreach (Component c in created)
            {
                if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy)
                {
                    Activate(c);
                }
            }
        }

        static void UnloadScene()
        {
            for (int guard = 0; guard < 5; guard++)
            {
                bool any = false;
                foreach (GameObject go in s_GameObjects.ToArray())
                {
                    if (!go.m_Destroyed && go.m_Scene != s_DontDestroyScene && go.m_Transform.m_Parent == null)
                    {
                        any = true;
                        DestroyGameObjectNow(go);
                    }
                }
                FlushDestroys();
                if (!any)
                {
                    break;
                }
            }
        }

        internal static void Reset()
        {
            s_Hold = 0;
            s_AssetDepth = 0;
            s_InFrame = false;
            s_Input = null;
            for (int guard = 0; guard < 5; guard++)
            {
                bool any = false;
                foreach (GameObject go in s_GameObjects.ToArray())
                {
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                    {
                        any = true;
                        DestroyGameObjectNow(go);
                    }
                }
                FlushDestroys();
                if (!any)
                {
                    break;
                }
            }
            foreach (GameObject go in s_GameObjects)
            {
                go.m_Destroyed = true;
            }
            foreach (Component c in s_Components)
            {
                c.m_Destroyed = true;
            }
            foreach (Object o in s_Assets)
            {
                o.m_Destroyed = true;
            }
            s_GameObjects.Clear();
            s_Components.Clear();
            s_Assets.Clear();
            s_DestroyQueue.Clear();
            s_Scenes.Clear();
            s_Resources.Clear();
            s_Exceptions.Clear();
            s_ActiveScene = new SceneData("");
            s_EditMode = false;
            s_NeedCompact = false;
            s_NextInstanceId = 0;
            s_PendingLoad = null;
            s_PendingAsync = null;
            s_NextOwner = null;
        }
    }
}
