// Plain stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_EnabledCalled;
        [NonSerialized] internal bool m_Started;

        public Component()
        {
            m_GameObject = CoreEngine.s_NextOwner;
        }

        // As in Unity, a destroyed component no longer reaches its GameObject.
        public GameObject gameObject
        {
            get
            {
                if (m_Destroyed)
                {
                    throw new NullReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
                }
                return m_GameObject;
            }
        }

        /// <summary>
        /// Unlike gameObject, transform does not throw once the component is destroyed, whereas
        /// Unity throws here too.
        /// </summary>
        public Transform transform
        {
            get { return m_GameObject != null ? m_GameObject.m_Transform : null; }
        }

        internal override string GetName()
        {
            return m_GameObject != null ? m_GameObject.m_Name : m_Name;
        }

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.m_Name = value ?? "";
            }
            else
            {
                m_Name = value ?? "";
            }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                CoreEngine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
