// Plain stand-in for the Unity engine: UnityEvent, UnityEvent<T> and the editor-wired persistent calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    /// <summary>
    /// Unity's persistent calls also carry a call state that can switch a call off or limit it to
    /// the editor; here every call with a live target runs.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public Object objectArgument;
        public int intArgument;
        public float floatArgument;
        public string stringArgument;
        public bool boolArgument;

        public object Argument => mode switch
        {
            PersistentListenerMode.Object => objectArgument,
            PersistentListenerMode.Int => intArgument,
            PersistentListenerMode.Float => floatArgument,
            PersistentListenerMode.String => stringArgument,
            PersistentListenerMode.Bool => boolArgument,
            _ => null
        };

        Type ArgumentType => mode switch
        {
            PersistentListenerMode.Object => objectArgument is null ? typeof(Object) : objectArgument.GetType(),
            PersistentListenerMode.Int => typeof(int),
            PersistentListenerMode.Float => typeof(float),
            PersistentListenerMode.String => typeof(string),
            PersistentListenerMode.Bool => typeof(bool),
            _ => null
        };

        // The method this call reaches on its target, at any access level, and whether it takes the event's value.
        public MethodInfo Resolve(Type[] dynamicTypes, out bool dynamic)
        {
            dynamic = false;
            if (target is null || string.IsNullOrEmpty(methodName))
            {
                return null;
            }
            var methods = new List<MethodInfo>();
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == methodName && !m.IsGenericMethodDefinition)
                    {
                        methods.Add(m);
                    }
                }
            }
            if (mode != PersistentListenerMode.EventDefined && mode != PersistentListenerMode.Void)
            {
                Type at = ArgumentType;
                return methods.Find(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(at));
            }
            if (mode == PersistentListenerMode.EventDefined && dynamicTypes.Length > 0)
            {
                MethodInfo d = methods.Find(m => Matches(m.GetParameters(), dynamicTypes));
                if (d != null)
                {
                    dynamic = true;
                    return d;
                }
            }
            return methods.Find(m => m.GetParameters().Length == 0);
        }

        static bool Matches(ParameterInfo[] ps, Type[] types)
        {
            if (ps.Length != types.Length)
            {
                return false;
            }
            for (int i = 0; i < ps.Length; i++)
            {
                if (!ps[i].ParameterType.IsAssignableFrom(types[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Unity's events also keep runtime listeners added with AddListener; these events hold only
    /// persistent calls, so Invoke reaches nothing else.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] protected List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected abstract Type[] DynamicTypes { get; }

        List<PersistentCall> Calls => m_PersistentCalls ??= new List<PersistentCall>();

        /// <summary>
        /// In Unity, persistent listeners are added from editor code (UnityEventTools) with a
        /// delegate; here any code adds one by method name, and a name that fits no method throws
        /// at once.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.EventDefined });
        }

        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            var call = new PersistentCall { target = target, methodName = methodName };
            switch (argument)
            {
                case null: call.mode = PersistentListenerMode.Object; break;
                case Object o: call.mode = PersistentListenerMode.Object; call.objectArgument = o; break;
                case int i: call.mode = PersistentListenerMode.Int; call.intArgument = i; break;
                case float f: call.mode = PersistentListenerMode.Float; call.floatArgument = f; break;
                case string s: call.mode = PersistentListenerMode.String; call.stringArgument = s; break;
                case bool b: call.mode = PersistentListenerMode.Bool; call.boolArgument = b; break;
                default: throw new ArgumentException("A persistent call's argument is an Object, int, float, string or bool, not " + argument.GetType());
            }
            Add(call);
        }

        void Add(PersistentCall call)
        {
            if (call.Resolve(DynamicTypes, out _) == null)
            {
                throw new ArgumentException("No method " + call.methodName + " on " + (call.target is null ? "null" : call.target.GetType().Name) + " fits this event");
            }
            Calls.Add(call);
        }

        // Destroyed targets are skipped, as in Unity.
        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach (PersistentCall call in Calls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                MethodInfo m = call.Resolve(DynamicTypes, out bool dynamic);
                if (m == null)
                {
                    Debug.Log("UnityEvent: no method " + call.methodName + " on " + call.target.GetType().Name);
                    continue;
                }
                object[] args = m.GetParameters().Length == 0 ? null : dynamic ? dynamicArgs : new[] { call.Argument };
                try
                {
                    m.Invoke(m.IsStatic ? null : call.target, args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        static readonly Type[] NoTypes = new Type[0];
        protected override Type[] DynamicTypes => NoTypes;

        public void Invoke()
        {
            InvokePersistent(null);
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        static readonly Type[] Types = { typeof(T0) };
        protected override Type[] DynamicTypes => Types;

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
        }
    }
}
