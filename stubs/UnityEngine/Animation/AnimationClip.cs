// Plain stand-in for the Unity engine: AnimationClip (a name and length), RuntimeAnimatorController and Avatar (a human bone name table).
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        float m_Length;

        public float length => m_Length;

        public static AnimationClip Create(string name, float length)
        {
            return new AnimationClip { name = name, m_Length = Mathf.Max(0f, length) };
        }
    }

    public class RuntimeAnimatorController : Object
    {
        AnimationClip[] m_Clips;

        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            m_Clips = clips ?? new AnimationClip[0];
        }

        /// <summary>
        /// States are only clip names here, after any "Base Layer." prefix is removed; Unity looks
        /// states up in the controller's state machine, where a state's name need not match its
        /// clip.
        /// </summary>
        internal AnimationClip Find(string stateName)
        {
            if (stateName == null || m_Clips == null)
            {
                return null;
            }
            if (stateName.StartsWith("Base Layer."))
            {
                stateName = stateName.Substring("Base Layer.".Length);
            }
            foreach (AnimationClip clip in m_Clips)
            {
                if (clip != null && clip.name == stateName)
                {
                    return clip;
                }
            }
            return null;
        }

        internal AnimationClip First => m_Clips != null && m_Clips.Length > 0 ? m_Clips[0] : null;
    }

    public sealed class Avatar : Object
    {
        readonly string[] m_Bones = new string[(int)HumanBodyBones.LastBone];

        public bool isHuman
        {
            get
            {
                foreach (string b in m_Bones)
                {
                    if (!string.IsNullOrEmpty(b))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void SetBone(HumanBodyBones bone, string transformName)
        {
            if (bone >= 0 && bone < HumanBodyBones.LastBone)
            {
                m_Bones[(int)bone] = transformName;
            }
        }

        internal string BoneName(HumanBodyBones bone) => bone >= 0 && bone < HumanBodyBones.LastBone ? m_Bones[(int)bone] : null;
    }
}
