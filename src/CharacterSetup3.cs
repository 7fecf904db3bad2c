/*
 * Holds a character's settings as serialized fields with no behaviour of its own, and other
 * classes read and write them through the nested objects. Fields start as new objects or empty
 * arrays rather than null. Public fields marked HideInInspector can still be written from code but
 * are not shown in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

// Inspector data of a character prefab: meshes per LOD, bones, animations and first-person camera
// settings. CharacterRenderer3 bakes from it. The nested types are classes so the renderer and Army
// share one copy: the fall clips appended to Animations are the same objects as FallAnimation,
// TumbleAnimation and FallGetUp, so the frames baked into the list are read back through them.
public class CharacterSetup3 : MonoBehaviour
{
    public CharacterMesh MeshData = new CharacterMesh();
    public FpsStuff PlayerCameraSettings = new FpsStuff();

    [System.Serializable]
    public class CharacterMesh
    {
        public AnimationData[] Animations = new AnimationData[0];
        public AnimationData FallAnimation = new AnimationData();
        public AnimationData TumbleAnimation = new AnimationData();
        public AnimationData FallGetUp = new AnimationData();
        public LodInfo[] Lods = new LodInfo[0];
        public List<Transform> ExcludeBones = new List<Transform>();
        public Transform RootBone;
        public Transform HeadBone;
        public Transform EyeLidLeft;
        public Transform EyeLidRight;
        public Animator[] OtherAnimators = new Animator[0];
        public RandomBoneMovement[] RandomBoneMovements = new RandomBoneMovement[0];
    }

    [System.Serializable]
    public class LodInfo
    {
        public SkinnedMeshRenderer[] SkinnedMeshes = new SkinnedMeshRenderer[0];
        /// <summary>
        /// Meshinfo has no Serializable attribute, so Unity does not save this array. It exists
        /// only at run time and holds the materials, mesh and compute buffers.
        /// </summary>
        [HideInInspector] public Meshinfo[] Meshes = new Meshinfo[0];
        public float MinRenderDist;
        public float MaxRenderDist;
        [HideInInspector] public float OrigMinRenderDist;
        [HideInInspector] public float OrigMaxRenderDist;
        public bool FadeOutFinalLod;
        public bool ShadowCaster;
        public bool RenderStateOff;
        public bool RandomNoRender;
        [HideInInspector] public int Layer;
        [HideInInspector] public float OverLap;
        [HideInInspector] public int TotalTris;
        [HideInInspector] public RenderTexture RenderStates;
        /// <summary>
        /// These are material indices as ints, not Material references.
        /// </summary>
        public int[] ExcludeMaterials = new int[0];
    }

    public class Meshinfo
    {
        public Material[] Materials;
        public Mesh GeneratedMesh;
        public ComputeBuffer[] ArgBuff;
        public ComputeBuffer[] StartBuff;
    }

    [System.Serializable]
    public class AnimationData
    {
        public AnimationClip Clip;
        public int KeyFrames;
        /// <summary>
        /// StartFrame and EndFrame are hidden, unlike KeyFrames, which the inspector shows.
        /// </summary>
        [HideInInspector] public int StartFrame;
        [HideInInspector] public int EndFrame;
        public bool ReverseAnimation;
        public bool StopRootMovement;
        public Vector3 HeadLookOffset;
        public OffSets[] OtherOffsets = new OffSets[0];
    }

    [System.Serializable]
    public class OffSets
    {
        public Transform Limb;
        public Vector3 OffsetRotation;
    }

    [System.Serializable]
    public class RandomBoneMovement
    {
        public Transform Bone;
        public Vector3 RotationOffsetFrom;
        public Vector3 RotationOffsetTo;
        /// <summary>
        /// The hidden counter and the three rotations are per-bone state kept beside the authored
        /// From and To range.
        /// </summary>
        [HideInInspector] public int StCount;
        [HideInInspector] public Vector3 OriginalRotation;
        [HideInInspector] public Vector3 PreviousRotation;
        [HideInInspector] public Vector3 StoredRotation;
    }

    [System.Serializable]
    public class FpsStuff
    {
        public Transform FpsAlternateHeadPosition;
        public bool FpsNoHeadCull;
        public float FpsCamHeightBoost;
        public float ThirdPersonCamHeightBoost;
    }
}
