// Plain stand-in for the Unity engine: Canvas, CanvasScaler, ScrollRect and LayoutElement (containers that hold no logic here).
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;

        public RectTransform content { get => m_Content; set => m_Content = value; }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredHeight = -1f;

        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }
}
