// Plain stand-in for the Unity engine: Animator (plays states named after its controller's clips; bones by the avatar's name table) and AnimatorStateInfo.
using System;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_NormalizedTime;
        internal float m_Length;

        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        [NonSerialized] float m_Speed = 1f;
        [NonSerialized] AnimationClip m_Clip;
        [NonSerialized] float m_Time;
        [NonSerialized] AnimationClip m_NextClip;
        [NonSerialized] float m_NextTime;
        [NonSerialized] float m_FadeDuration;
        [NonSerialized] float m_FadeElapsed;
        [NonSerialized] bool m_Started;

        public float speed
        {
            get => m_Speed;
            set => m_Speed = value;
        }

        public bool isHuman => avatar != null && avatar.isHuman;

        /// <summary>
        /// layer is ignored, since every state here sits in a single layer.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimationClip clip = Lookup(stateName);
            if (clip == null)
            {
                return;
            }
            bool same = m_Started && clip == m_Clip;
            m_Started = true;
            m_NextClip = null;
            m_Clip = clip;
            m_Time = float.IsNegativeInfinity(normalizedTime) ? (same ? m_Time : 0f) : normalizedTime;
        }

        /// <summary>
        /// layer and normalizedTransitionTime are ignored, and no poses are blended: both clips'
        /// times advance, and the new clip replaces the current one once fixedTransitionDuration of
        /// speed-scaled time has passed.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            AnimationClip clip = Lookup(stateName);
            if (clip == null)
            {
                return;
            }
            EnsureState();
            float start = clip.length > 0f ? fixedTimeOffset / clip.length : 0f;
            if (m_Clip == null || fixedTransitionDuration <= 0f)
            {
                m_Started = true;
                m_NextClip = null;
                m_Clip = clip;
                m_Time = start;
                return;
            }
            m_NextClip = clip;
            m_NextTime = start;
            m_FadeDuration = fixedTransitionDuration;
            m_FadeElapsed = 0f;
        }

        /// <summary>
        /// layerIndex is ignored.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureState();
            if (m_Clip == null)
            {
                return default;
            }
            return new AnimatorStateInfo { m_Name = m_Clip.name, m_NormalizedTime = m_Time, m_Length = m_Clip.length };
        }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string boneName = isHuman ? avatar.BoneName(humanBoneId) : null;
            return string.IsNullOrEmpty(boneName) ? null : FindDescendant(transform, boneName);
        }

        public void Update(float deltaTime)
        {
            EnsureState();
            if (m_Clip == null)
            {
                return;
            }
            float step = deltaTime * m_Speed;
            if (m_Clip.length > 0f)
            {
                m_Time += step / m_Clip.length;
            }
            if (m_NextClip != null)
            {
                if (m_NextClip.length > 0f)
                {
                    m_NextTime += step / m_NextClip.length;
                }
                m_FadeElapsed += step;
                if (m_FadeElapsed >= m_FadeDuration)
                {
                    m_Clip = m_NextClip;
                    m_Time = m_NextTime;
                    m_NextClip = null;
                }
            }
        }

        void Update()
        {
            Update(Time.deltaTime);
        }

        AnimationClip Lookup(string stateName)
        {
            AnimationClip clip = runtimeAnimatorController != null ? runtimeAnimatorController.Find(stateName) : null;
            if (clip == null)
            {
                Debug.Log("Animator.GotoState: State could not be found: " + stateName + " (" + name + ")");
            }
            return clip;
        }

        /// <summary>
        /// Until a state is played, the controller's first clip takes the place of the default
        /// state that Unity would enter.
        /// </summary>
        void EnsureState()
        {
            if (!m_Started && runtimeAnimatorController != null)
            {
                m_Started = true;
                m_Clip = runtimeAnimatorController.First;
                m_Time = 0f;
            }
        }

        static Transform FindDescendant(Transform t, string boneName)
        {
            if (t.name == boneName)
            {
                return t;
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform found = FindDescendant(t.GetChild(i), boneName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
