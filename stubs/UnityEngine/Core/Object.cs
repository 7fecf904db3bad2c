// Plain stand-in for the Unity engine: Object (names, ids, Unity null, Instantiate/Destroy statics).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal int m_InstanceId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_IsAsset;
        [NonSerialized] internal string m_Name = "";

        public Object()
        {
            CoreEngine.InitObject(this);
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value ?? "";
        }

        public override string ToString()
        {
            if (!CoreEngine.IsAlive(this))
            {
                return "null";
            }
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && !CoreEngine.IsAlive(this);
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = CoreEngine.IsAlive(x);
            bool yAlive = CoreEngine.IsAlive(y);
            if (!xAlive || !yAlive)
            {
                return !xAlive && !yAlive;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return CoreEngine.IsAlive(exists);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CoreCloner.Instantiate(original, false, default, default, null, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)CoreCloner.Instantiate(original, true, position, rotation, null, false);
        }

        public static void Destroy(Object obj)
        {
            CoreEngine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            CoreEngine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            CoreEngine.DontDestroyOnLoad(target);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in CoreEngine.LiveSceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T g)
                {
                    result.Add(g);
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed && c is T t)
                    {
                        result.Add(t);
                    }
                }
            }
            return result.ToArray();
        }
    }
}
