/*
 * Turns one skinned character into GPU data and draws any number of copies with indirect instanced
 * draws, with LOD choice and skinning done in compute shaders. Awake keeps a hidden, stripped
 * clone as an avatar. It then collects the bones in hierarchy order and bakes each LOD mesh into a
 * static mesh that carries bone ids and weights in UV channels 1 and 2. It uploads the rest
 * skeleton, and BakeAnimations samples every clip into one keyframe buffer. SpawnCharacter only
 * counts characters and flags growth; the next Update calls AddCounts to reallocate the
 * per-character buffers, then runs the LodCompute kernels and SkinCompute and draws every LOD mesh
 * material.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System.Threading;

public class CharacterRenderer3 : MonoBehaviour {
	public GameObject EmptyPlayerAvatar;
	public int TotalCounedBuffAdds;
	public bool GetRenderCount;
	public int HeadBone = -1; //for push on head skeletal follow
	public bool FourLegs;
	/// <summary>
	/// Sent to SkinCompute as AnimDist, and to every material as AnimDist minus 100.
	/// </summary>
	public float AnimationDistance = 300f;
	public float HeadTurnSpeed = 10f;
	public float HeadTurnDistance = 20f;
	public float HeadTurnRestrict = 0.2f;
	/// <summary>
	/// Overwritten in Awake by the MaxRenderDist of a LOD flagged FadeOutFinalLod, and in Update by
	/// the max distance of the LOD before one that follows that flag; passed to materials as
	/// fadeoutdist.
	/// </summary>
	public float FadeOutDistance = 10000f;
	/// <summary>
	/// During a blink, EyeOffset is lerped from DefaultBlinkDistance towards this value and then
	/// back.
	/// </summary>
	public float BlinkDistance = -0.015f;
	public float DefaultBlinkDistance = -0.002f;
	/// <summary>
	/// Sets how many full skeletons BoneAnim holds (MaxBoneAnimators * TotalBones entries). Start
	/// lowers it according to the bonegraphics setting, and materials receive it minus 2 as
	/// maxbones.
	/// </summary>
	public int MaxBoneAnimators = 10000;
	/// <summary>
	/// Scaled down by Start for the lower bonegraphics levels and passed to LodCompute as
	/// SkelDistance.
	/// </summary>
	public float SkelDistance = 30f;
	/// <summary>
	/// Passed to SkinCompute as BoneTestPos; BoneRotOffset below is turned into a quaternion and
	/// passed as QuatOffset.
	/// </summary>
	public Vector3 BoneMoveOffset = new Vector3 (0f, 0f, 0f);
	public Vector3 BoneRotOffset = new Vector3 (0f, 0f, 0f);
	/// <summary>
	/// x and y hold the indices in AllBoneTransforms of the left and right eyelid bones, or -1 when
	/// GetBoneIndex finds no match.
	/// </summary>
	public Vector2 EyeLidIds;
	public float OcclusionAdd = 0f;
	/// <summary>
	/// Current lid offset, sent to SkinCompute as BlinkLevel; Update animates it from blinktimer.
	/// </summary>
	public float EyeOffset = 0f;
	/// <summary>
	/// Seconds until the next blink; the lid animation runs in its last quarter second.
	/// </summary>
	float blinktimer = 0f;
	/// <summary>
	/// Reset each frame and raised once per LOD processed in the LOD loop.
	/// </summary>
	public int LodDispatches = 0;
	public int TestRenderCount = 1; //amount of extra instances to render

	public bool TestRigRender = false;


	public bool DisableRender;

	int lasttestrend = 0;

	public bool UpdateAnimTest = true;

	public float PlaySpeed = 2f;

	/// <summary>
	/// Assigned in Awake from the CharacterSetup3 component on the same object, after the extra
	/// fall clips have been appended to its Animations.
	/// </summary>
	[HideInInspector] public CharacterSetup3.CharacterMesh MeshData;

	/// <summary>
	/// After Awake this list follows the hierarchy order of GetComponentsInChildren, and a bone's
	/// position in it is the bone id written into the mesh UVs and used by every bone buffer.
	/// </summary>
	public List<Transform> AllBoneTransforms; //all bones ID'd for compute skinning.

	/// <summary>
	/// Created by AddCounts as a bres by bres texture array with five slices; bound to SkinCompute
	/// as BoneOff and to materials as Cols.
	/// </summary>
	public RenderTexture BoneOffs; //control bone randomization.

	/// <summary>
	/// Created by AddCounts as a bres by bres RHalf texture; LodCompute kernels 0 and 4 write it
	/// through random-write access.
	/// </summary>
	public RenderTexture LodRenderStates; //random noRender draw

	[HideInInspector]public bool HasFallAnimation;
	/// <summary>
	/// Indices into MeshData.Animations of the fall, tumble and get-up clips that Awake appends
	/// outside the main menu.
	/// </summary>
	[HideInInspector]public int FallAnimId;
	[HideInInspector]public int TumbleAnimId;
	[HideInInspector]public int GetUpAnimId;

	FakeCloth fc;
	/// <summary>
	/// Side length of the square per-character textures: (int)sqrt(CharacterTransCount) + 1, so 50
	/// characters give 8, which is 64 texels.
	/// </summary>
	[HideInInspector] public int bres; //boneOff texture resolution
						
	[System.Serializable]
	public struct AnimationInfo {
		public int StartFrame;
		public int EndFrame;
		public float CrossFadeSpeed;
		public int PlayType;
		public float PlaySpeed;
		public Vector3 NewPos;
		public Vector3 NewForward;
		public int AnimatorId;
		public int IndexId;
		public float norender;
		public float CurrentFrame;
		public float NextFrame;
		public float LastStart;
		public float NormTime;
		public int aiid;
		public float Bleed;
		public float MoveSpeed;
	}

	/// <summary>
	/// Four Vector3 values, 48 bytes, the same as the BoneBase stride and the 48 bytes per bone
	/// added to bonememory.
	/// </summary>
	public struct BoneData {
		public Vector3 BonePos;
		public Vector3 BoneFor;
		public Vector3 BoneUp;
		public Vector3 BoneRight;
	}

	[System.Serializable]
	public struct BoneProps {
		public int Parent;
		public Vector3 BonePos;
		public Vector3 BoneFor;
		public Vector3 BoneUp;
		public Vector3 BoneRight;
		public Vector3 wBonePos;
		public Vector3 wBoneFor;
		public Vector3 wBoneUp;
		public Vector3 wBoneRight;
	}


	public struct CharacterProps {
		public float KeyFrame;
		public float NextKeyFrame;
	}


	private int lastmip;


	[System.Serializable]
	public class CalculatedMemoryUsaged {
		public int AnimPlayInfo;
		public int BoneAnim;
		public int BoneBase;
		public int BoneKeysBuff;
		public int BonePropBuff;
		public int MatrixBuffer;
		public int MatrixCompute;
		public int PositionLerps;
	}

	int CurrentLod = 0;

	public struct Group {
		public List<CharacterRenderer3> Army;
	}
	/// <summary>
	/// Capacity of the per-character buffers after the last AddCounts; zero until the first resize,
	/// which SpawnCharacter uses to request a larger first allocation.
	/// </summary>
	private int matcount = 0;

	/// <summary>
	/// Rest pose in world space, captured with the object at the origin, and uploaded to BoneBase.
	/// </summary>
	BoneData[] SkeletonBase;

	int ProcessCount = 0;
	int CompleteCount = 0;

	public bool getMemory;
	public CalculatedMemoryUsaged MemUse;

	public ComputeBuffer AnimPlayInfo; //current information on what animation this character is playing
	public ComputeBuffer BoneAnim; //bone animation information written to here with frames cycled only 1 per character, use instance rendering for testign
	public ComputeBuffer BoneBase; //base bone information without animations for calculating varying amounts of vertices
	public ComputeBuffer BoneKeysBuff; // animation data being stored for work
	public ComputeBuffer BonePropBuff; // animation data being stored for work
	public ComputeBuffer MatrixBuffer; // positional data
	public ComputeBuffer MatrixCompute; //position out
	public ComputeBuffer PositionLerps;
	/// <summary>
	/// Random floats, one per render-state texel, filled by RandomizeRenders.
	/// </summary>
	ComputeBuffer rnd;
	/// <summary>
	/// Filled and uploaded by BakeAnimations, then set back to null to drop the CPU copy.
	/// </summary>
	public BoneProps[] BoneKeyFrames; //animation wrapped buffer

	public BoneProps[] BoneProperties;
	public int TotalVerts = 0;
	public int TotalTris = 0;
	public int TotalBones = 0;
	/// <summary>
	/// Shared by all instances: each Awake adds 48 bytes per bone, and any OnDestroy sets it back
	/// to zero for all of them.
	/// </summary>
	public static int bonememory = 0;

	public int TotalNormals = 0;
	public int TotalBlendShapes = 0;
	public int TotalTangents = 0;
	public bool RenderCombined = false;
	public Mesh CombinedMesh;

	public Transform[] children;

	private Animator Anim;
	private int CurrentFrame = 0;
	public int TotalKeyFrames = 0;
	private bool Bake = false;

	[HideInInspector] public int spawnAiCount = 0;
	[HideInInspector] public bool DoneAi = false;


	int tcount = 0;

	public ComputeShader SkinCompute; //skinning computer
	public ComputeShader LodCompute; //lod manager

	public ComputeBuffer CountBuff;

	/// <summary>
	/// Single counter zeroed each frame before the LOD kernels run; it is also bound to kernels 1
	/// and 2, and GetRenderCount reads it back.
	/// </summary>
	public ComputeBuffer CountBuffMat;
	public ComputeBuffer TotalBuffMat; //amount of amtrix data being processed

	public float TestKeyFrame = 0f;

	private float TestKeyFrameNext = 0f;

	public bool PlayTest = false;

	public bool Ready = false;

	/// <summary>
	/// One zero used to reset the GPU counters each frame.
	/// </summary>
	private int[] ints = new int[1];

	/// <summary>
	/// Scratch arrays for the rest pose, filled once in Awake before SkeletonBase is built.
	/// </summary>
	Vector3[] Poses;
	Vector3[] bfor;
	Vector3[] br;
	Vector3[] bup;





	float CamMoveSpeed;

	public Vector3 CamPos;
	Vector3 CamFor;
	Vector3 lastcam;

	Thread nt;
	bool set = false;

	/// <summary>
	/// When ThreadManager.gpuai is false, threadlerp is min(0.99, 0.004 / dlt1); the 0.01 set in
	/// Awake gives 0.4.
	/// </summary>
	[HideInInspector]public float dlt1;
	float dltcount1 = 0;

	/// <summary>
	/// Gates the SkinCompute dispatch; Awake sets it to true.
	/// </summary>
	bool DoCompute;
	bool Dolod;
	bool DoPost;


	Vector3 LastPos;

	/// <summary>
	/// SpawnCharacter sets these and the next Update hands BuffAdd to AddCounts, so resizing
	/// happens once per frame however many characters spawned.
	/// </summary>
	bool CreateNewBuffer = false;
	int BuffAdd = 0;

	int CharacterCount = 0;

	public Vector3 cpos;
	/// <summary>
	/// Number of spawned characters; it sizes every per-character dispatch and buffer.
	/// </summary>
	public int CharacterTransCount = 0;
	/// <summary>
	/// Side of the square per-LOD render-state texture, recomputed in the LOD loop as
	/// (int)sqrt(CharacterTransCount) + 1.
	/// </summary>
	[HideInInspector]public int renderstateres = 0;

	/// <summary>
	/// Parallel lists: AllExcludedBoneParents[i] is the parent of the ExcludeBones root under which
	/// AllExcludedBones[i] was found.
	/// </summary>
	public List<Transform> AllExcludedBones;
	public List<Transform> AllExcludedBoneParents;

	/// <summary>
	/// Counts Update frames; for the first 19 SkinCompute gets a near-zero delta instead of
	/// Time.deltaTime.
	/// </summary>
	private int delcounter = 0;

	/// <summary>
	/// Releases every compute buffer and render texture this component owns, including the per-LOD
	/// render states and the per-mesh argument and start buffers created lazily in Update, then
	/// forces a garbage collection.
	/// </summary>
	private void OnDestroy()
    {
		bonememory = 0; //we are destroyed.
		// Each buffer is first swapped for a one-int buffer holding zero; the second pass below
		// disposes those, so every field ends disposed and null.
		int[] ip = new int[1];
		if (BoneKeysBuff != null)
			BoneKeysBuff.Dispose ();
		BoneKeysBuff = new ComputeBuffer (1, sizeof(int));
		BoneKeysBuff.SetData (ip);

		if (BonePropBuff != null)
			BonePropBuff.Dispose ();
		BonePropBuff = new ComputeBuffer (1, sizeof(int));
		BonePropBuff.SetData (ip);

		if (AnimPlayInfo != null)
			AnimPlayInfo.Dispose ();
		AnimPlayInfo = new ComputeBuffer (1, sizeof(int));
		AnimPlayInfo.SetData (ip);

		if (BoneBase != null)
			BoneBase.Dispose ();
		BoneBase = new ComputeBuffer (1, sizeof(int));
		BoneBase.SetData (ip);

		if (PositionLerps != null)
			PositionLerps.Dispose ();
		PositionLerps = new ComputeBuffer (1, sizeof(int));
		PositionLerps.SetData (ip);

		if (MatrixBuffer != null)
			MatrixBuffer.Dispose ();
		MatrixBuffer = new ComputeBuffer (1, sizeof(int));
		MatrixBuffer.SetData (ip);

		if (MatrixCompute != null)
			MatrixCompute.Dispose ();
		MatrixCompute = new ComputeBuffer (1, sizeof(int));
		MatrixCompute.SetData (ip);

		if (CountBuff != null)
			CountBuff.Dispose ();
		CountBuff = new ComputeBuffer (1, sizeof(int));
		CountBuff.SetData (ip);

		if (CountBuffMat != null)
			CountBuffMat.Dispose ();
		CountBuffMat = new ComputeBuffer (1, sizeof(int));
		CountBuffMat.SetData (ip);

		if (TotalBuffMat != null)
			TotalBuffMat.Dispose ();
		TotalBuffMat = new ComputeBuffer (1, sizeof(int));
		TotalBuffMat.SetData (ip);
		if (argbuff != null)
			argbuff.Dispose ();
		argbuff = new ComputeBuffer (1, sizeof(int));
		argbuff.SetData (ip);


		if(BoneOffs != null) {
			BoneOffs.Release();

		}

		if(LodRenderStates != null) {
			LodRenderStates.Release();
		}
		BoneOffs = null;

		LodRenderStates = null;


		if (BoneKeysBuff != null)
			BoneKeysBuff.Dispose ();

		if (BoneAnim != null)
			BoneAnim.Dispose ();
		if (BonePropBuff != null)
			BonePropBuff.Dispose ();

		if (AnimPlayInfo != null)
			AnimPlayInfo.Dispose ();

		if (BoneBase != null)
			BoneBase.Dispose ();

		if (PositionLerps != null)
			PositionLerps.Dispose ();

		if (MatrixBuffer != null)
			MatrixBuffer.Dispose ();

		if (MatrixCompute != null)
			MatrixCompute.Dispose ();

		if (CountBuff != null)
			CountBuff.Dispose ();

		if (CountBuffMat != null)
			CountBuffMat.Dispose ();

		if (TotalBuffMat != null)
			TotalBuffMat.Dispose ();

		if (argbuff != null)
			argbuff.Dispose ();

		if (rnd != null)
			rnd.Dispose ();

		BoneOffs = null;
		LodRenderStates = null;

		BoneKeysBuff = null;
		BoneAnim = null;
		BonePropBuff = null;
		AnimPlayInfo = null;
		BoneBase = null;
		PositionLerps = null;
		MatrixBuffer = null;
		MatrixCompute = null;
		CountBuff = null;
		CountBuffMat = null;
		TotalBuffMat = null;
		argbuff = null;
		// ArgBuff and StartBuff only exist once Update has drawn a LOD, so each array and entry is
		// checked for null before it is disposed.
		for (int i = 0; i < MeshData.Lods.Length; i++) {
			if(MeshData.Lods[i].RenderStates != null) {
				MeshData.Lods[i].RenderStates.Release();
				MeshData.Lods[i].RenderStates = null;
			}

			for(int g = 0; g < MeshData.Lods[i].Meshes.Length; g++) {
				if(MeshData.Lods[i].Meshes[g] != null) {
					if(MeshData.Lods[i].Meshes[g].ArgBuff != null) {
						for(int h = 0; h < MeshData.Lods[i].Meshes[g].ArgBuff.Length; h++) {
							if(MeshData.Lods[i].Meshes[g].ArgBuff[h] != null) {
								MeshData.Lods[i].Meshes[g].ArgBuff[h].Dispose();
								MeshData.Lods[i].Meshes[g].ArgBuff[h] = null;
							}
						}
					}

					if(MeshData.Lods[i].Meshes[g].StartBuff != null) {
						for(int h = 0; h < MeshData.Lods[i].Meshes[g].StartBuff.Length; h++) {
							if(MeshData.Lods[i].Meshes[g].StartBuff[h] != null) {
								MeshData.Lods[i].Meshes[g].StartBuff[h].Dispose();
								MeshData.Lods[i].Meshes[g].StartBuff[h] = null;
							}
						}
					}
				}


			}
		}
        

		System.GC.Collect ();
	}

    /// <summary>
    /// Fills a LOD's render-state texture with one random value per texel through LodCompute kernel
    /// 3, with values from Random.value in [0, 1].
    /// </summary>
    void RandomizeRenders(ref RenderTexture tex) {
    

        // The texture is renderstateres square, so 8 gives 64 values.
        int totalres = renderstateres * renderstateres;
        float[] storerands = new float[totalres];

		Debug.Log("..........................renders randomized.......... " + storerands.Length);

        for(int i = 0; i < storerands.Length; i++) {
            storerands[i] = Random.value;
        }
        if(rnd != null)
            rnd.Dispose();

        rnd = new ComputeBuffer(renderstateres * renderstateres, sizeof(float));
        Army.SetBufferLarge(ref rnd, storerands, 10000);

        LodCompute.SetTexture(3, "RenderState", tex);
        LodCompute.SetBuffer(3, "RandRend", rnd);
        LodCompute.SetInt("XRes", renderstateres);
        LodCompute.SetInt("TotalRes", totalres);
        // One group per 32 texels, rounded up: 1000 texels gives 32 groups.
        LodCompute.Dispatch(3, Mathf.CeilToInt(totalres / 32f), 1, 1);
       



    }

    int c = 0;

    /// <summary>
    /// Set in Awake and cleared after five Updates; setstartstop counts those frames.
    /// </summary>
    bool setstart = false;
	int setstartstop = 0;

    /// <summary>
    /// Five indirect draw arguments in the order DrawMeshInstancedIndirect reads them: index count,
    /// instance count, start index, base vertex, start instance.
    /// </summary>
    uint[] args;

    ComputeBuffer argbuff;

    int l = 0;

    int strt = 0;
	/// <summary>
	/// Last lodQuality applied to the LOD distances; starting at zero makes the first Update apply
	/// the current quality unless it is zero.
	/// </summary>
	float lastlodscale = 0;

	/// <summary>
	/// Set before Instantiate, and Instantiate copies serialized fields, so the clone's own Awake
	/// sees true and returns at once.
	/// </summary>
	[HideInInspector] public bool AwakeDone = false;





	/// <summary>
	/// Builds the hidden avatar clone, then, outside the main menu, bakes meshes, bone ids, the
	/// rest skeleton and all animations. It must run before Start and Update, which rely on
	/// MeshData, the GPU counters and the bone buffers it creates.
	/// </summary>
	private void Awake() {
		if (AwakeDone)
			return;
		AwakeDone = true;

		// The clone's Awake runs during Instantiate and stops at the AwakeDone check, so it does
		// no baking of its own.
		EmptyPlayerAvatar = Instantiate (gameObject);
		EmptyPlayerAvatar.transform.position = transform.position;

		CharacterRenderer3 crz = EmptyPlayerAvatar.GetComponent<CharacterRenderer3>();
		CharacterSetup3 csz = EmptyPlayerAvatar.GetComponent<CharacterSetup3>();

		CharacterSetup3 cs1 = gameObject.GetComponent<CharacterSetup3>();

		// The appended clips are baked like any other because MeshData is later taken from this
		// same component; FallAnimation is added a second time after GetUp without its index being
		// stored, so Animations grows by four.
		if(!BattleMenu.InMainMenu) {
			if (cs1.MeshData.FallAnimation.Clip != null) {
				CharacterSetup3.AnimationData fallanim = cs1.MeshData.FallAnimation;
				AddArrayItem(ref cs1.MeshData.Animations, ref fallanim);
				FallAnimId = cs1.MeshData.Animations.Length - 1;
				CharacterSetup3.AnimationData tumbleanim = cs1.MeshData.TumbleAnimation;
				AddArrayItem(ref cs1.MeshData.Animations, ref tumbleanim);
				TumbleAnimId = cs1.MeshData.Animations.Length - 1;
				CharacterSetup3.AnimationData getupanim = cs1.MeshData.FallGetUp;
				AddArrayItem(ref cs1.MeshData.Animations, ref getupanim);
				GetUpAnimId = cs1.MeshData.Animations.Length - 1;


				CharacterSetup3.AnimationData fallanim2 = cs1.MeshData.FallAnimation;
				AddArrayItem(ref cs1.MeshData.Animations, ref fallanim2);
			}
		}
		// The clone's scripts are disabled at once because Destroy only takes effect at the end of
		// the frame.
		crz.enabled = false;
		csz.enabled = false;

		// The clone's first-LOD renderers lose any LODSwitcher and Cloth components and are
		// switched on, so the avatar shows a plain skinned mesh.
		for(int j = 0; j < csz.MeshData.Lods[0].SkinnedMeshes.Length; j++) {
			if(csz.MeshData.Lods[0].SkinnedMeshes[j].gameObject.GetComponent<LODSwitcher>() != null)
				Destroy(csz.MeshData.Lods[0].SkinnedMeshes[j].gameObject.GetComponent<LODSwitcher>());

			if(csz.MeshData.Lods[0].SkinnedMeshes[j].gameObject.GetComponent<Cloth>() != null)
				Destroy(csz.MeshData.Lods[0].SkinnedMeshes[j].gameObject.GetComponent<Cloth>());

			csz.MeshData.Lods[0].SkinnedMeshes[j].enabled = true;

			csz.MeshData.Lods[0].SkinnedMeshes[j].gameObject.SetActive(true);

		}

		SkinnedMeshRenderer[] skmz = EmptyPlayerAvatar.GetComponentsInChildren<SkinnedMeshRenderer>();
		for(int i = 0; i < skmz.Length; i++) {

			var boundss = skmz[i].localBounds;
			// Extents of 20 units on each axis keep the avatar from being culled when its bones
			// move away from the mesh's original bounds.
			boundss.extents = new Vector3(20f, 20f, 20f);
			skmz[i].localBounds = boundss;

			bool keep = false;
			// A renderer survives only if it belongs to a LOD whose MinRenderDist is zero or less;
			// such renderers in LODs past the first are kept but disabled, and all other renderers
			// are destroyed.
			for(int u = 0; u < csz.MeshData.Lods.Length; u++) {
				if(csz.MeshData.Lods[u].MinRenderDist <= 0) {
					for(int k = 0; k < csz.MeshData.Lods[u].SkinnedMeshes.Length; k++) {

						if(u > 0)
							csz.MeshData.Lods[u].SkinnedMeshes [k].enabled = false;

						if(skmz[i] == csz.MeshData.Lods[u].SkinnedMeshes[k])
							keep = true;
					}
				}
			}


			if(!keep) {
				Destroy(skmz[i].gameObject);
			}
		}

		Destroy(crz);
		Destroy(csz);
		EmptyPlayerAvatar.SetActive(false);

		// In the main menu only the avatar is built: no buffers, bones or animations are set up.
		if(BattleMenu.InMainMenu)
			return;

		// A value of -10 makes the first Update apply ThreadManager.characterMipBias, unless that
		// is also -10.
		lastmip = -10;

		fc = gameObject.GetComponent<FakeCloth> ();

		// First blink after five seconds.
		blinktimer = 5f;


		ints = new int[1];


		CountBuff = new ComputeBuffer (1, sizeof(int));

		CountBuffMat = new ComputeBuffer (1, sizeof(int));

		TotalBuffMat = new ComputeBuffer (1, sizeof(int));

		args = new uint[5];

          

		setstart = true;



		Ready = true;
		dlt1 = 0.01f;

		AllExcludedBones = new List<Transform>();
		AllExcludedBoneParents = new List<Transform>();

		if (BoneKeysBuff != null)
			BoneKeysBuff.Dispose ();
		if (BoneAnim != null)
			BoneAnim.Dispose ();
		if (BonePropBuff != null)
			BonePropBuff.Dispose ();
		if (AnimPlayInfo != null)
			AnimPlayInfo.Dispose ();
		if (BoneBase != null)
			BoneBase.Dispose ();
		if (PositionLerps != null)
			PositionLerps.Dispose ();

		// The object sits at the origin with no rotation so that baked meshes and captured bone
		// positions share the same model space.
		transform.position = Vector3.zero;

		transform.rotation = Quaternion.identity;

		DoCompute = true;
		Bake = true;
		MeshData = gameObject.GetComponent<CharacterSetup3> ().MeshData;

		// Every transform under each ExcludeBones root is recorded with that root's parent; a
		// transform already listed keeps the first parent found.
		for (int i = 0; i < MeshData.ExcludeBones.Count; i++) {
			Transform[] trans = (MeshData.ExcludeBones[i]).GetComponentsInChildren<Transform> ();

			for(int o = 0; o < trans.Length; o++) {
				if(!AllExcludedBones.Contains(trans[o])) {
					AllExcludedBoneParents.Add(MeshData.ExcludeBones[i].parent);
					AllExcludedBones.Add(trans[o]);
				}
			}
		}

		// If several LODs have FadeOutFinalLod, the last one decides FadeOutDistance.
		for (int i = 0; i < MeshData.Lods.Length; i++) {

			if(MeshData.Lods[i].FadeOutFinalLod)
				FadeOutDistance = MeshData.Lods[i].MaxRenderDist;
			// Layer 11 for shadow-caster LODs and 10 otherwise; it becomes the layer of each
			// indirect draw.
			if (MeshData.Lods [i].ShadowCaster) {
				MeshData.Lods [i].Layer = 11;
			} else {
				MeshData.Lods [i].Layer = 10;
			}

			Debug.Log ("render layers is " + MeshData.Lods [i].Layer);

			// Materials receive MinRenderDist minus this overlap as MinRender, so with a 25 unit
			// start a LOD draws from 24.5.
			MeshData.Lods[i].OverLap = 0.5f;
		}




		Anim = gameObject.GetComponent<Animator> ();


		// Counts frames across all clips, including the appended fall clips; BakeAnimations sizes
		// the keyframe buffer from this total.
		for (int i = 0; i < MeshData.Animations.Length; i++) {

			TotalKeyFrames += MeshData.Animations [i].KeyFrames;

		}


		transform.position = Vector3.zero;

		children = gameObject.GetComponentsInChildren<Transform>();




		// Listed first here, but the reordering below places it by hierarchy position.
		if (MeshData.RootBone != null) {
			AllBoneTransforms.Add (MeshData.RootBone);
		}


		// For each renderer, skinned meshes are moved to the origin with unit scale and their
		// bones are added unless excluded; a renderer with no bones counts its own transform as
		// its single bone.
		for (int i = 0; i < MeshData.Lods.Length; i++) {
			MeshData.Lods [i].Meshes = new CharacterSetup3.Meshinfo [MeshData.Lods [i].SkinnedMeshes.Length];

			for (int g = 0; g < MeshData.Lods [i].Meshes.Length; g++) {

				if (MeshData.Lods [i].SkinnedMeshes [g].bones.Length != 0) {

					MeshData.Lods [i].SkinnedMeshes [g].transform.position = Vector3.zero;
					
					MeshData.Lods [i].SkinnedMeshes [g].transform.rotation = Quaternion.identity;
					
					MeshData.Lods [i].SkinnedMeshes [g].transform.localScale = Vector3.one;
					
				}

				
				if (MeshData.Lods[i].SkinnedMeshes [g].bones.Length != 0) {
					for (int j = 0; j < MeshData.Lods [i].SkinnedMeshes [g].bones.Length; j++) {
						if (!AllBoneTransforms.Contains (MeshData.Lods [i].SkinnedMeshes [g].bones [j]) && !AllExcludedBones.Contains (MeshData.Lods [i].SkinnedMeshes [g].bones [j])) {
							AllBoneTransforms.Add (MeshData.Lods [i].SkinnedMeshes [g].bones [j]);
						}
					}
				} else {
					if (!AllBoneTransforms.Contains (MeshData.Lods [i].SkinnedMeshes [g].gameObject.transform)) {
						AllBoneTransforms.Add (MeshData.Lods [i].SkinnedMeshes [g].gameObject.transform);
					}
				}

            
		
				MeshData.Lods [i].Meshes [g] = new CharacterSetup3.Meshinfo ();
				MeshData.Lods [i].Meshes [g].Materials = MeshData.Lods [i].SkinnedMeshes [g].materials;
	
	


				MeshData.Lods [i].Meshes [g].GeneratedMesh = new Mesh ();

				// Skinned meshes are baked in the pose they have now, while rigid ones are copied
				// through their localToWorldMatrix into world space.
				Mesh bakedmesh = new Mesh ();
				if (MeshData.Lods [i].SkinnedMeshes [g].bones.Length != 0) {
					MeshData.Lods [i].SkinnedMeshes [g].BakeMesh (bakedmesh);
				} else {
					CombineInstance[] coins = new CombineInstance[1];
					coins [0] = new CombineInstance ();
					coins [0].mesh = MeshData.Lods [i].SkinnedMeshes [g].sharedMesh;
					coins [0].transform = MeshData.Lods [i].SkinnedMeshes [g].gameObject.transform.localToWorldMatrix;

					bakedmesh.CombineMeshes (coins);

				}
				MeshData.Lods [i].Meshes [g].GeneratedMesh = bakedmesh;
				MeshData.Lods[i].Meshes[g].GeneratedMesh.boneWeights = null;


			}

		}


		//reorder lists so that they have the same hierarchy order that children have
		List<Transform> OrderedList = new List<Transform>();
		// Filters the hierarchy walk so that bone indices follow the same order as the children
		// array.
		Transform[] nall = gameObject.GetComponentsInChildren<Transform>();
		for(int i = 0; i < nall.Length; i++) {
			if(AllBoneTransforms.Contains(nall[i])) {
				OrderedList.Add(nall[i]);
			}
		}
		AllBoneTransforms = OrderedList;
						
		for (int i = 0; i < MeshData.Lods.Length; i++) {

			for (int g = 0; g < MeshData.Lods [i].Meshes.Length; g++) {
				
				List<Vector4> Ids = new List<Vector4> ();
				List<Vector4> Influences = new List<Vector4> ();

				TotalVerts += MeshData.Lods [i].Meshes [g].GeneratedMesh.vertexCount;
				// Triangle totals are kept per LOD, not in the TotalTris field.
				MeshData.Lods[i].TotalTris += MeshData.Lods [i].Meshes [g].GeneratedMesh.triangles.Length / 3;
				TotalNormals += MeshData.Lods [i].Meshes [g].GeneratedMesh.normals.Length;
				TotalBlendShapes += MeshData.Lods [i].Meshes [g].GeneratedMesh.blendShapeCount;
				TotalTangents += MeshData.Lods [i].Meshes [g].GeneratedMesh.tangents.Length;


		
						
				// Bone weights come from the original shared mesh because the baked copy's weights
				// were cleared above.
				Mesh SetFrom = MeshData.Lods[i].SkinnedMeshes [g].sharedMesh;

				// A rigid mesh gets one weight per vertex, bone 0 at weight 1, and its renderer's
				// bones array is replaced by its own transform, so that bone 0 resolves to the
				// mesh itself.
				if (MeshData.Lods [i].SkinnedMeshes [g].bones.Length == 0) {
					MeshData.Lods [i].Meshes [g].GeneratedMesh.boneWeights = new BoneWeight[MeshData.Lods [i].Meshes [g].GeneratedMesh.vertexCount];

					Transform[] newtransforms = new Transform[1];
					newtransforms [0] = (MeshData.Lods [i].SkinnedMeshes [g].gameObject.transform);
					MeshData.Lods [i].SkinnedMeshes [g].bones = newtransforms;
					BoneWeight[] wts = MeshData.Lods [i].Meshes [g].GeneratedMesh.boneWeights;



					for (int k = 0; k < MeshData.Lods [i].Meshes [g].GeneratedMesh.vertexCount; k++) {


						wts [k].boneIndex0 = 0;
						wts [k].boneIndex1 = 0;
						wts [k].boneIndex2 = 0;
						wts [k].boneIndex3 = 0;
						wts [k].weight0 = 1;
						wts [k].weight1 = 0;
						wts [k].weight2 = 0;
						wts [k].weight3 = 0;
							
					}
					MeshData.Lods [i].Meshes [g].GeneratedMesh.boneWeights = wts;
					SetFrom = MeshData.Lods [i].Meshes [g].GeneratedMesh;

				}



				BoneWeight[] ids = SetFrom.boneWeights;



						
				// For each vertex, the four renderer-local bone slots are mapped to
				// AllBoneTransforms indices, with excluded bones falling back to their root's
				// parent.
				for (int k = 0; k < ids.Length; k++) {

					Vector4 id = new Vector4 ();

					//get a bone index from the model
					id.x = GetBoneIndex (MeshData.Lods [i].SkinnedMeshes [g].bones [ids [k].boneIndex0]) + 0.2f;

					//if not found then check if excluded then get the excluded bone parent bone real index
					if (id.x < 0) {
						id.x = GetExcludedBoneParent (MeshData.Lods [i].SkinnedMeshes [g].bones [ids [k].boneIndex0]) + 0.2f; //fix bone parents not existing
						if (id.x < 0) {
							// When neither lookup finds the bone, x is -1 + 0.2 = -0.8; adding 1
							// gives 0.2, which is bone 0. The y, z and w slots go from -1 to 0 in
							// the same way.
							id.x += 1; //set to use bone id 0 for those that have none or break
						}
					}


					id.y = GetBoneIndex (MeshData.Lods [i].SkinnedMeshes [g].bones [ids [k].boneIndex1]);
					if (id.y < 0) {
						id.y = GetExcludedBoneParent (MeshData.Lods [i].SkinnedMeshes [g].bones [ids [k].boneIndex1]);
						if (id.y < 0) {
							id.y += 1;	
						}
					}
								
					id.z = GetBoneIndex (MeshData.Lods [i].SkinnedMeshes [g].bones [ids [k].boneIndex2]);

					if (id.z < 0) {
						id.z = GetExcludedBoneParent (MeshData.Lods [i].SkinnedMeshes [g].bones [ids [k].boneIndex2]);
						if (id.z < 0) {
							id.z += 1;	
						}
					}
								
					id.w = GetBoneIndex (MeshData.Lods [i].SkinnedMeshes [g].bones [ids [k].boneIndex3]);

					if (id.w < 0) {
						id.w = GetExcludedBoneParent (MeshData.Lods [i].SkinnedMeshes [g].bones [ids [k].boneIndex3]);
						if (id.w < 0) {
							id.w += 1;	
						}
					}

					Ids.Add (id);

					// The same vector is reused for the four weights, which go to UV channel 2.
					id.x = ids [k].weight0;
					id.y = ids [k].weight1;
					id.z = ids [k].weight2;
					id.w = ids [k].weight3;

					Influences.Add (id);
				}
										
				//////update all meshes
				MeshData.Lods [i].Meshes [g].GeneratedMesh.SetUVs (1, Ids);
				MeshData.Lods [i].Meshes [g].GeneratedMesh.SetUVs (2, Influences);
				// Skinning data, blend shapes and tangents are removed, since the shaders skin
				// from the UVs and the bone buffers. A 16-bit index format allows at most 65535
				// vertices per mesh.
				MeshData.Lods [i].Meshes [g].GeneratedMesh.boneWeights = null;
				
				MeshData.Lods [i].Meshes [g].GeneratedMesh.ClearBlendShapes ();
				
				MeshData.Lods [i].Meshes [g].GeneratedMesh.bindposes = null;
				
				MeshData.Lods [i].Meshes [g].GeneratedMesh.indexFormat = IndexFormat.UInt16;
				
				MeshData.Lods [i].Meshes [g].GeneratedMesh.tangents = null;
				

				MeshData.Lods [i].Meshes [g].GeneratedMesh.RecalculateBounds();
				MeshData.Lods [i].Meshes [g].GeneratedMesh.RecalculateTangents ();
				// Passing true frees the CPU-side mesh copy after upload.
				MeshData.Lods [i].Meshes [g].GeneratedMesh.UploadMeshData (true);
					
						
						
						
			}
		}





		// These stay -1 when the bone is unset or not in the list.
		HeadBone = GetBoneIndex (MeshData.HeadBone);

		EyeLidIds.x = GetBoneIndex (MeshData.EyeLidLeft);
		EyeLidIds.y = GetBoneIndex (MeshData.EyeLidRight);

		////////////////mesh processing is complete////////////////////////
		/////////////////now setup gpucompute vars///////////
		SkeletonBase = new BoneData[(AllBoneTransforms.Count)]; //base skeleton with current animation
		BoneProperties = new BoneProps[(AllBoneTransforms.Count)];

		BonePropBuff = new ComputeBuffer ((AllBoneTransforms.Count), 13 * sizeof(int)); //bone information for calculating animations



		TotalBones = AllBoneTransforms.Count;

		// The 48 bytes per bone match the BoneData stride used by BoneBase.
		bonememory += (TotalBones * 48);


		Debug.Log (transform.name + " BONE COUNT FOR " + TotalBones + " Total mem " + bonememory);

		int srcbone = 0;
		int bonecount = (AllBoneTransforms.Count);

		Poses = new Vector3[AllBoneTransforms.Count];
		bfor = new Vector3[AllBoneTransforms.Count];
		br = new Vector3[AllBoneTransforms.Count];
		bup = new Vector3[AllBoneTransforms.Count];


		// World-space rest pose, taken after the object and its meshes were moved to the origin.
		for (int i = 0; i < AllBoneTransforms.Count; i++) {
			Poses [i] = AllBoneTransforms [i].position;

			bfor [i] = AllBoneTransforms [i].forward;

			br [i] = AllBoneTransforms [i].right;

			bup [i] = AllBoneTransforms [i].up;



		}

		// srcbone wraps at bonecount, but bonecount equals TotalBones, so every bone maps to itself.
		for (int u = 0; u < TotalBones; u++) {

			SkeletonBase [u].BonePos = Poses [srcbone];
			
			SkeletonBase [u].BoneFor = bfor [srcbone];
			
			SkeletonBase [u].BoneRight = br [srcbone];
			
			SkeletonBase [u].BoneUp = bup [srcbone];
			
			srcbone++;

			if ( srcbone >= bonecount) {
				srcbone = 0;
			}
		}

		// The stride of 48 is the size of BoneData.
		BoneBase = new ComputeBuffer (AllBoneTransforms.Count, 48);

		Army.SetBufferLarge (ref BoneBase, SkeletonBase, 1000);

		// Must come last, because it needs the final bone order, TotalKeyFrames and the Animator.
		BakeAnimations ();
	}


	/// <summary>
	/// Array.Resize puts the contents in a new array one element longer, and the item is written
	/// into its last slot.
	/// </summary>
	public static System.Array AddArrayItem(ref CharacterSetup3.AnimationData[] array, ref CharacterSetup3.AnimationData item) {
		System.Array.Resize(ref array, array.Length + 1);
		array[array.Length - 1] = item;
		return array;
	}

	void Start () {
		// The default of 4500 matches none of levels 0 to 5, so with no saved setting
		// MaxBoneAnimators keeps its Inspector value and no distance is scaled. Level 2, for
		// example, gives 1800 animators and turns a SkelDistance of 30 into 21.
		int bonegraphics = PlayerPrefs.GetInt ("bonegraphics", 4500);

		if (bonegraphics == 0) {
			MaxBoneAnimators = 500;
			SkelDistance *= 0.5f;
			HeadTurnDistance *= 0.5f;
		}
		if (bonegraphics == 1) {
			MaxBoneAnimators = 1000;
			SkelDistance *= 0.6f;
			HeadTurnDistance *= 0.6f;
		}
		if (bonegraphics == 2) {
			MaxBoneAnimators = 1800;
			SkelDistance *= 0.7f;
			HeadTurnDistance *= 0.7f;
		}
		if (bonegraphics == 3) {
			MaxBoneAnimators = 2800;
			SkelDistance *= 0.8f;
			HeadTurnDistance *= 0.8f;
		}
		if (bonegraphics == 4) {
			MaxBoneAnimators = 3800;
			SkelDistance *= 0.9f;
			HeadTurnDistance *= 0.9f;
		}
		if (bonegraphics == 5) {
			MaxBoneAnimators = 4500;
		}

		SkinCompute.SetFloat ("delta", 0.00001f);

		// Unscaled distances are saved here so that Update's lodQuality scaling always starts from
		// them rather than from already scaled values.
		for (int i = 0; i < MeshData.Lods.Length; i++) {
			if (!MeshData.Lods [i].RenderStateOff) {
				MeshData.Lods [i].OrigMinRenderDist = MeshData.Lods [i].MinRenderDist;
				MeshData.Lods [i].OrigMaxRenderDist = MeshData.Lods [i].MaxRenderDist;
			}
		}

		// Registers this renderer in the shared ThreadManager.AllCharacters list.
		ThreadManager.AllCharacters.Add (this);

		// The Animator was only needed to pose bones while baking.
		if (Anim != null)
			Anim.enabled = false;

		// The source renderers are hidden, since everything visible now comes from the indirect
		// draws in Update.
		for (int i = 0; i < MeshData.Lods.Length; i++) {
			for (int g = 0; g < MeshData.Lods [i].SkinnedMeshes.Length; g++) {
				MeshData.Lods [i].SkinnedMeshes [g].enabled = false;
			}
		}
	}




    /// <summary>
    /// Returns the index of the recorded parent for an excluded bone, or -1 when the bone is not
    /// excluded or that parent is not a bone.
    /// </summary>
    int GetExcludedBoneParent(Transform boneTrans) {
        for(int i = 0; i < AllExcludedBones.Count; i++) {
            if(boneTrans == AllExcludedBones[i]) {
                return GetBoneIndex(AllExcludedBoneParents[i]);
            }
        }
        return -1;
    }



    /// <summary>
    /// Linear search, so the per-vertex lookups in Awake cost bones times vertices.
    /// </summary>
    int GetBoneIndex(Transform boneTrans) {
        for(int i = 0; i < AllBoneTransforms.Count; i++) {
            if(boneTrans == AllBoneTransforms[i]) {
                return i;
            }
        }
        return -1;
    }



	//update everything bone based pos, rot, animation. then render
	void Update() {

		// Rescales every LOD that is not RenderStateOff; a LOD spanning 0 to 50 at quality 0.5
		// becomes 0 to 25. Every LOD after one flagged FadeOutFinalLod then starts 50 units before
		// the previous LOD's end, so a previous max of 200 gives a start of 150 and a
		// FadeOutDistance of 200.
		if (lastlodscale != ThreadManager.lodQuality) {
			lastlodscale = ThreadManager.lodQuality;

			bool found = false;
			for(int i = 0; i < MeshData.Lods.Length; i++) {
				if(!(MeshData.Lods[i].RenderStateOff)) {
					MeshData.Lods[i].MinRenderDist = MeshData.Lods[i].OrigMinRenderDist * lastlodscale;
					MeshData.Lods[i].MaxRenderDist = MeshData.Lods[i].OrigMaxRenderDist * lastlodscale;

					if(found) {
						MeshData.Lods[i].MinRenderDist = MeshData.Lods[i - 1].MaxRenderDist - 50f;
						FadeOutDistance = MeshData.Lods[i - 1].MaxRenderDist;
					}
					
					if(MeshData.Lods[i].FadeOutFinalLod) {
						found = true;
					}
				}
			}

		}



		// Mip bias belongs to the texture itself, so every material sharing a texture sees the
		// change. Main textures of materials whose _Thingy is above zero are set to bias 0.
		if (lastmip != ThreadManager.characterMipBias) {

			lastmip = ThreadManager.characterMipBias;

			Debug.Log ("Changed character mip " + transform.name);

			for (int i = 0; i < MeshData.Lods.Length; i++) {
				for (int g = 0; g < MeshData.Lods[i].Meshes.Length; g++) {
					for (int mats = 0; mats < MeshData.Lods[i].Meshes[g].Materials.Length; mats++) {

						
						if (MeshData.Lods[i].Meshes[g].Materials[mats].mainTexture != null && MeshData.Lods[i].Meshes[g].Materials[mats].HasProperty("_Thingy") ) {
							if (MeshData.Lods[i].Meshes[g].Materials[mats].GetFloat ("_Thingy") > 0)
								MeshData.Lods[i].Meshes[g].Materials[mats].mainTexture.mipMapBias = 0f;
							else
								MeshData.Lods[i].Meshes[g].Materials[mats].mainTexture.mipMapBias = ThreadManager.characterMipBias;
						}
						if (MeshData.Lods[i].Meshes[g].Materials[mats].GetTexture ("_BumpMap") != null)
							MeshData.Lods[i].Meshes[g].Materials[mats].GetTexture ("_BumpMap").mipMapBias = ThreadManager.characterMipBias;
						
					}

				}
			}
		}


		CamPos = Camera.main.transform.position;
		CamFor = Camera.main.transform.forward;






		// Between 0.25 and 0.15 s left, val = 1 - (t - 0.15) * 8, so t = 0.2 gives 0.6; below
		// 0.15, val = t * 8, so 0.05 gives 0.4. Lerp clamps val at 1.
		blinktimer -= Time.deltaTime;

		if (blinktimer < 0.25f) {
			//transition between open and closed lids
			float val = 0f;

			if (blinktimer > 0.15f) {
				val = 1f - ((blinktimer - 0.15f) * 8);
			} else {
				val = blinktimer  * 8f;
			}
			EyeOffset = Mathf.Lerp (DefaultBlinkDistance, BlinkDistance, val);
		
			if(blinktimer < 0f) {
				// The next blink is one to three seconds away.
				blinktimer = Random.value * 2f + 1f;
				EyeOffset = DefaultBlinkDistance;
			}
		}



		if (setstart) {
			setstartstop++;
			if(setstartstop > 4)
				setstart = false;
		}







		// Buffer growth waits for Update so that several spawns in one frame lead to a single
		// reallocation.
		if (CreateNewBuffer) {

			AddCounts (BuffAdd);
			CreateNewBuffer = false;
			BuffAdd = 0;


		}


		if (Input.GetKeyUp (KeyCode.Y)) {
			Dolod = !Dolod;
		}

		dltcount1 += Time.deltaTime;


		strt = 0;

		// Nothing is dispatched or drawn until the first AddCounts has created MatrixBuffer and
		// Army.AllAi exists.
		if (MatrixBuffer != null && Army.AllAi != null) {


			if (LodCompute != null) {



				// Both matrix counters are zeroed every frame before kernel 0 counts into them.
				ints [0] = 0;
				LodCompute.SetBuffer (0, "Mats", MatrixBuffer);
				LodCompute.SetBuffer (0, "MatOut", MatrixCompute);
				LodCompute.SetFloat ("ocadd", OcclusionAdd);
				CountBuffMat.SetData (ints, 0, 0, 1);
				TotalBuffMat.SetData (ints, 0, 0, 1);
				LodCompute.SetVector ("CamPos", CamPos);
				LodCompute.SetVector ("CamForward", CamFor);
				LodCompute.SetBuffer (0, "positionlerp", PositionLerps);
				LodCompute.SetBuffer (4, "positionlerp", PositionLerps);
				LodCompute.SetBuffer (0, "CurrentMatCount", CountBuffMat);// -> tells us how many matrix0 operations took part
				LodCompute.SetBuffer (0, "TotalMatCount", TotalBuffMat);// -> tells us total matrix0 ready to render
				LodCompute.SetBuffer (1, "TotalMatCount", TotalBuffMat);// -> tells us total matrix0 ready to render
				LodCompute.SetBuffer (2, "CurrentMatCount", CountBuffMat);
				LodCompute.SetBuffer (2, "TotalMatCount", TotalBuffMat);
				LodCompute.SetInt ("CharCount", CharacterTransCount);

				LodCompute.SetBuffer (0, "AnimPlayInfo", AnimPlayInfo);
				LodCompute.SetBuffer (4, "AnimPlayInfo", AnimPlayInfo);
				
				LodDispatches = 0;
				CopyProcessCount ();
				// Increases by one each frame and is passed to the shader as CurrentLod; it is not
				// a LOD index.
				CurrentLod++;
	
				LodCompute.SetInt ("CurrentLod", CurrentLod);

				// Frame-scaled rate with a floor of 0.01; at 60 fps it is 0.1.
				LodCompute.SetFloat ("fladd", Mathf.Max(0.01f, Time.deltaTime * 6));
				LodCompute.SetInt ("XRes2", LodRenderStates.width);
				LodCompute.SetInt ("XRes", renderstateres);
				LodCompute.SetTexture(4, "LodRenderState", LodRenderStates);
				LodCompute.SetTexture(0, "LodRenderState", LodRenderStates);
				// Kernel 4 runs once per frame over all characters; 100 characters give ceil(100 /
				// 64) + 1 = 3 groups.
				LodCompute.Dispatch (4, Mathf.CeilToInt(CharacterTransCount / 64f) + 1, 1, 1);

				for (int l = 0; l < MeshData.Lods.Length; l++) {
					LodDispatches++;

					//select lod and then do args
					LodCompute.SetFloat ("MinDist", MeshData.Lods [l].MinRenderDist - 0.1f);
					LodCompute.SetFloat ("MaxDist", MeshData.Lods [l].MaxRenderDist + 0.1f);


					renderstateres = (int)Mathf.Sqrt(CharacterTransCount) + 1;


					// Dynamic LODs need a render-state texture with one texel per character. It is
					// rebuilt whenever the character count changes its width, and refilled with
					// random values only for RandomNoRender.
					if (MeshData.Lods [l].RandomNoRender || MeshData.Lods[l].RenderStateOff) {
						if(MeshData.Lods[l].RenderStateOff)
							LodCompute.SetInt ("DisableRender", 1);
						else
							LodCompute.SetInt ("DisableRender", 0);
							
						LodCompute.SetInt ("DynamicRender", 1);
						if (MeshData.Lods [l].RenderStates == null) {
							MeshData.Lods [l].RenderStates = new RenderTexture (renderstateres, renderstateres, 0, RenderTextureFormat.R8);
							MeshData.Lods [l].RenderStates.enableRandomWrite = true;
                            MeshData.Lods[l].RenderStates.depth = 0;
                            MeshData.Lods [l].RenderStates.Create ();
                            if (MeshData.Lods [l].RandomNoRender)
								RandomizeRenders (ref MeshData.Lods [l].RenderStates);
						} else {
                            if (MeshData.Lods [l].RenderStates.width != renderstateres) {
								MeshData.Lods [l].RenderStates.Release ();
								MeshData.Lods [l].RenderStates = new RenderTexture (renderstateres, renderstateres, 0, RenderTextureFormat.R8);
                                MeshData.Lods [l].RenderStates.depth = 0;
                                MeshData.Lods [l].RenderStates.enableRandomWrite = true;
	                            MeshData.Lods [l].RenderStates.Create ();
	                            if (MeshData.Lods [l].RandomNoRender)
									RandomizeRenders (ref MeshData.Lods [l].RenderStates);

                            }
                        }
					} else {
						// Static LODs get a 1 by 1 placeholder so kernel 0 always has a
						// RenderState texture bound.
						LodCompute.SetInt ("DynamicRender", 0);
						if (MeshData.Lods [l].RenderStates == null) {
							MeshData.Lods [l].RenderStates = new RenderTexture (1, 1, 0, RenderTextureFormat.R8);
							MeshData.Lods [l].RenderStates.enableRandomWrite = true;
						}
					}
					


					LodCompute.SetTexture(0, "RenderState", MeshData.Lods [l].RenderStates);
					LodCompute.SetInt ("TotalRes", renderstateres * renderstateres);
					LodCompute.SetFloat ("SkelDistance", SkelDistance);

					// Each freeze flag skips the dispatch but keeps the bindings.
					if(!ThreadManager.freezeAll&&!ThreadManager.freezeLod)
					LodCompute.Dispatch (0, Mathf.CeilToInt (CharacterTransCount / 32f), 1, 1);

					// One argument buffer and one start buffer per material, made on first use.
					// The instance count starts at zero, and the buffers are then bound to kernel
					// 1 with that submesh's index data.
					for (int n = 0; n < MeshData.Lods [l].Meshes.Length; n++) {
						if (MeshData.Lods [l].Meshes [n].ArgBuff == null) {
							MeshData.Lods [l].Meshes [n].ArgBuff = new ComputeBuffer[MeshData.Lods [l].Meshes [n].Materials.Length];
							MeshData.Lods [l].Meshes [n].StartBuff = new ComputeBuffer[MeshData.Lods [l].Meshes [n].Materials.Length];
							for (int ian = 0; ian < args.Length; ian++) {
								args [ian] = 0;
							}
							args [4] = 0u; //start
							
							for (int a = 0; a < MeshData.Lods [l].Meshes [n].ArgBuff.Length; a++) {
								args [0] = MeshData.Lods [l].Meshes [n].GeneratedMesh.GetIndexCount (0);
								args [1] = 0u;
								args [2] = MeshData.Lods [l].Meshes [n].GeneratedMesh.GetIndexStart (0);
								args [3] = MeshData.Lods [l].Meshes [n].GeneratedMesh.GetBaseVertex (0);
								
								if(MeshData.Lods [l].Meshes [n].ArgBuff[a] != null)
									MeshData.Lods [l].Meshes [n].ArgBuff[a].Dispose();
								MeshData.Lods [l].Meshes [n].ArgBuff [a] = new ComputeBuffer (1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
								MeshData.Lods [l].Meshes [n].ArgBuff [a].SetData (args);


								if(MeshData.Lods [l].Meshes [n].StartBuff[a] != null)
									MeshData.Lods [l].Meshes [n].StartBuff[a].Dispose();
								MeshData.Lods [l].Meshes [n].StartBuff[a] = new ComputeBuffer (1, 1 * sizeof(uint));
								int[] StartBuffIn = new int[1];
								StartBuffIn[0] = 0;
								MeshData.Lods [l].Meshes [n].StartBuff [a].SetData (StartBuffIn);
							}
						}
						
						for (int a = 0; a < MeshData.Lods [l].Meshes [n].ArgBuff.Length; a++) {
							LodCompute.SetBuffer (1, "argbuff", MeshData.Lods [l].Meshes [n].ArgBuff [a]);
							LodCompute.SetBuffer (1, "startbuff", MeshData.Lods [l].Meshes [n].StartBuff [a]);

							LodCompute.SetInt ("indexcount", (int)MeshData.Lods [l].Meshes [n].GeneratedMesh.GetIndexCount (a));
							LodCompute.SetInt ("indexstart", (int)MeshData.Lods [l].Meshes [n].GeneratedMesh.GetIndexStart (a));
							LodCompute.SetInt ("vertbase", (int)MeshData.Lods [l].Meshes [n].GeneratedMesh.GetBaseVertex (a));
							LodCompute.SetBuffer (1, "CurrentMatCount", CountBuffMat);
								
							if (MeshData.Lods [l].ShadowCaster) {
								LodCompute.SetInt ("isshadow", 1);
							} else {
								LodCompute.SetInt ("isshadow", 0);
							}

							if(!ThreadManager.freezeAll&&!ThreadManager.freezeLod)
							LodCompute.Dispatch (1, 1, 1, 1);
							// The material reads the same start buffer that kernel 1 was given.
							MeshData.Lods [l].Meshes [n].Materials [a].SetBuffer ("startbuff", MeshData.Lods [l].Meshes [n].StartBuff [a]);

						}
						

					}

				    if(!ThreadManager.freezeAll&&!ThreadManager.freezeLod)
					LodCompute.Dispatch (2, 1, 1, 1); //clear

				}


			}










			if (SkinCompute != null && AnimPlayInfo != null) {
				SkinCompute.SetBuffer (0, "Mats", MatrixBuffer);
				SkinCompute.SetBuffer (0, "AllSkeletons", BoneAnim);
				SkinCompute.SetBuffer (0, "AnimTest", BoneKeysBuff);
				SkinCompute.SetInt ("BoneCount", TotalBones);

				// For the first 19 frames a near-zero delta is used in place of Time.deltaTime.
				delcounter++;
				if (delcounter < 20)
					SkinCompute.SetFloat ("delta", 0.00001f);
				else
					SkinCompute.SetFloat ("delta", Time.deltaTime);
				
				SkinCompute.SetBuffer (0, "AnimPlayInfo", AnimPlayInfo);
				SkinCompute.SetBuffer (0, "positionlerp", PositionLerps);

				// In the non-gpuai case, dlt1 = 0.004 or less gives the cap of 0.99.
				if (!ThreadManager.gpuai) 
					SkinCompute.SetFloat ("threadlerp", Mathf.Min (0.99f, 0.004f / dlt1));
				else
					SkinCompute.SetFloat ("threadlerp", ThreadManager.Lerp);

				SkinCompute.SetVector ("Identity", new Vector4(Quaternion.identity.x, Quaternion.identity.y, Quaternion.identity.z, Quaternion.identity.w));
				SkinCompute.SetVector ("CamPos", CamPos);
				SkinCompute.SetVector ("CamFor", CamFor);

				LodCompute.SetFloat ("ocadd", OcclusionAdd);
				SkinCompute.SetBool ("FourLegs", FourLegs);
				SkinCompute.SetInt ("CharacterCount",  CharacterTransCount);

				SkinCompute.SetVector ("GridPos", NavGrid.gpos);
				SkinCompute.SetFloat ("GridWidth", NavGrid.gs * NavGrid.us);


				// Textures and bone-animation settings are bound only when a dispatch will run;
				// freezeAll or freezeAnim skips both.
				if (DoCompute) {
					SkinCompute.SetTexture (0, "Ground", NavGrid.GroundDepthTex);
					SkinCompute.SetTexture (0, "Grid", NavGrid.AiGpuGrid);
					SkinCompute.SetFloat ("GS", NavGrid.us);

					if(!ThreadManager.freezeAll&&!ThreadManager.freezeAnim) {
						SkinCompute.SetInt ("HeadBone", HeadBone );
						SkinCompute.SetVector ("EyeLidIds", EyeLidIds);
						SkinCompute.SetFloat ("BlinkLevel", EyeOffset);

						SkinCompute.SetVector ("BoneTestPos", BoneMoveOffset);

						Quaternion qo = Quaternion.Euler (BoneRotOffset);
						SkinCompute.SetVector ("QuatOffset", new Vector4(qo.x, qo.y, qo.z, qo.w));

						SkinCompute.SetBuffer (0, "ai", Army.AllAi);
						SkinCompute.SetVector ("CamDir", Camera.main.transform.forward.normalized);
						SkinCompute.SetInt ("ControlledAi", ThirdPersoncam.AiId);
						SkinCompute.SetTexture (0, "BoneOff", BoneOffs);
						SkinCompute.SetInt ("bres", bres);
						SkinCompute.SetFloat ("headturndistance", HeadTurnDistance);
						SkinCompute.SetFloat ("headturnspeed", HeadTurnSpeed);
						SkinCompute.SetFloat ("HeadTurnRestrict", HeadTurnRestrict);

						SkinCompute.SetFloat ("AnimDist", AnimationDistance);
						SkinCompute.SetInt ("MaxBoneAnims", MaxBoneAnimators);

						// One thread group per 32 characters, rounded up.
						SkinCompute.Dispatch (0, Mathf.CeilToInt (CharacterTransCount / 32f), 1, 1);
					}

				}





			}




			// Draws from the last LOD down to the first. Material index i draws submesh i with
			// argument buffer i, and materials listed in ExcludeMaterials are skipped.
			for (int o = MeshData.Lods.Length - 1; o >= 0; o--) {
				for (int n = 0; n < MeshData.Lods [o].Meshes.Length; n++) {
					
					for (int i = 0; i < MeshData.Lods [o].Meshes [n].Materials.Length; i++) {

						if(!Excluded(i, MeshData.Lods[o].ExcludeMaterials)) {
								
							MeshData.Lods [o].Meshes [n].Materials [i].SetBuffer ("BoneAnim", BoneAnim);
							MeshData.Lods [o].Meshes [n].Materials [i].SetBuffer ("BoneBase", BoneBase);
							MeshData.Lods [o].Meshes [n].Materials [i].SetInt ("BoneCount", TotalBones); //total bone count, 
							MeshData.Lods [o].Meshes [n].Materials [i].SetBuffer ("AnimPlayInfo", AnimPlayInfo);
							MeshData.Lods [o].Meshes [n].Materials [i].SetBuffer ("BoneAnimReel", BoneKeysBuff);

							if(LodCompute != null) {
								MeshData.Lods [o].Meshes [n].Materials [i].SetVector ("LastCameraBG", CamPos);
							} else {
								MeshData.Lods [o].Meshes [n].Materials [i].SetVector ("LastCameraBG", LastPos);
							}
																

				
							MeshData.Lods [o].Meshes [n].Materials [i].SetBuffer ("positionBuffer", MatrixCompute);
									

							MeshData.Lods [o].Meshes [n].Materials [i].SetVector ("LastCameraBG", CamPos);
						
							MeshData.Lods[o].Meshes [n].Materials [i].SetFloat("MinRender", MeshData.Lods[o].MinRenderDist - MeshData.Lods[o].OverLap);
							MeshData.Lods [o].Meshes [n].Materials [i].SetTexture ("Cols", BoneOffs);
									
							MeshData.Lods [o].Meshes [n].Materials [i].SetInt ("XRes", renderstateres);
							MeshData.Lods [o].Meshes [n].Materials [i].SetFloat ("AnimDist", AnimationDistance - 100f);
							MeshData.Lods [o].Meshes [n].Materials [i].SetFloat ("fadeoutdist", FadeOutDistance);
							MeshData.Lods [o].Meshes [n].Materials [i].SetInt ("maxbones", MaxBoneAnimators - 2);
							// Counted even when freezeRendering suppresses the draw.
							ThreadManager.renderCalls++;
							if (!ThreadManager.freezeRendering) {
							    Graphics.DrawMeshInstancedIndirect (
							        MeshData.Lods [o].Meshes [n].GeneratedMesh,
							        i,
							        MeshData.Lods [o].Meshes [n].Materials [i],
							        InstanceIndirectManage.bnd,
							        MeshData.Lods [o].Meshes [n].ArgBuff [i],
							        0,
							        null,
							        ShadowCastingMode.Off,
							        true,
							        MeshData.Lods [o].Layer
							    );
							}

						}
								
					}

							
					
				}
			}


		}

		// GetData blocks until the GPU has finished writing the counter.
		if (GetRenderCount) {
			int[] cnt = new int[1];

			CountBuffMat.GetData (cnt);
			Debug.Log ("Render Count is " + cnt [0]);
		}
	}




	/// <summary>
	/// True when current appears anywhere in excludes.
	/// </summary>
	bool Excluded(int current, int[] excludes) {
		for(int i = 0; i < excludes.Length; i++) {
			if(current == excludes[i]) {
				return true;
			}
		}
		return false;
	}



	/// <summary>
	/// Writes keyframes clip by clip, frame by frame, bone by bone, so a global frame f and bone b
	/// sit at f * TotalBones + b. With clips of 10 and 20 frames and 30 bones, the second clip
	/// covers frames 10 to 29, and its frame 3, bone 4 is entry 13 * 30 + 4 = 394.
	/// </summary>
	void BakeAnimations() {
		BoneKeyFrames = new BoneProps[(TotalKeyFrames) * (TotalBones)];

		// Parent index of each bone, or -1 when the parent is not itself a bone.
		int[] parent = new int[TotalBones];
		for (int t = 0; t < AllBoneTransforms.Count; t++) {
			Transform trns = AllBoneTransforms [t].parent;

			int ids = -1;
			for(int j = 0; j < AllBoneTransforms.Count; j++) {
				if(AllBoneTransforms [j] == trns)
					ids = j;
			}

			parent [t] = ids;

		}

		int count = 0;
		int keyframes = 0;



		Vector3 valu = Vector3.zero;

		for (int i = 0; i < MeshData.Animations.Length; i++) {
			
			int savestep = 1;
			
			// This is the number of baked frames between new random bone targets, roughly one
			// every quarter second. Example: a 2 s clip with 40 frames is 0.05 s per frame, so
			// savestep = 5. Frames more than half a second apart still take a new target each frame.
			savestep = Mathf.Max(1, Mathf.RoundToInt( 0.25f / (MeshData.Animations[i].Clip.length / MeshData.Animations[i].KeyFrames)));
			
			// Each clip restarts the random-target counters.
			for(int rb = 0; rb < MeshData.RandomBoneMovements.Length; rb++) {
				MeshData.RandomBoneMovements[rb].StCount = 0;
			}

			for (int j = 0; j < MeshData.Animations[i].KeyFrames; j++) {

				// Sample times are j / KeyFrames, so the last one is (KeyFrames - 1) / KeyFrames
				// and 1 itself is never sampled; a reversed clip starts at 1 instead.
				float samplej = 0f;

				if(j > 0)
					samplej = (float)j / MeshData.Animations [i].KeyFrames;
				else
					samplej = 0f;

				if(MeshData.Animations[i].ReverseAnimation) {
					samplej = 1f - samplej;
				}

				// The clip name is used as the Animator state name, and the Animator is updated at
				// once so the bones take the sampled pose.
				Anim.Play (MeshData.Animations [i].Clip.name, 0, samplej);
				Anim.Update (Time.deltaTime);

				for (int o = 0; o < MeshData.OtherAnimators.Length; o++) {

					MeshData.OtherAnimators[o].Play (MeshData.Animations [i].Clip.name, 0, samplej);
					MeshData.OtherAnimators[o].Update (Time.deltaTime);



				}

				// Holds the root bone in place so that baked frames carry no root motion.
				if (MeshData.Animations [i].StopRootMovement) {
					MeshData.RootBone.localPosition = Vector3.zero;
				}
							
				// Head and limb offsets are added as Euler angles on top of the sampled pose.
				if (MeshData.HeadBone != null) {
					
					valu = MeshData.HeadBone.eulerAngles;
					valu += MeshData.Animations [i].HeadLookOffset;
					MeshData.HeadBone.eulerAngles = valu;
				}

				if (MeshData.Animations [i].OtherOffsets.Length != 0) {
					for (int o = 0; o < MeshData.Animations [i].OtherOffsets.Length; o++) {
						valu = MeshData.Animations [i].OtherOffsets [o].Limb.eulerAngles;
						valu += MeshData.Animations [i].OtherOffsets [o].OffsetRotation;
						
						MeshData.Animations [i].OtherOffsets [o].Limb.eulerAngles = valu;
					}
				}


				// Each random bone eases from its previous target towards a new one. With savestep
				// 5, the target changes on every fifth frame and the blend runs 0, 0.2, 0.4, 0.6,
				// 0.8; the 0.999 cap only matters when savestep is 1.
				if (MeshData.RandomBoneMovements.Length != 0) {
					Vector3 store = Vector3.zero;
					for (int o = 0; o < MeshData.RandomBoneMovements.Length; o++) {

						store = Vector3.zero;

						MeshData.RandomBoneMovements[o].OriginalRotation = MeshData.RandomBoneMovements[o].Bone.eulerAngles;

						MeshData.RandomBoneMovements[o].StCount++;

						if(MeshData.RandomBoneMovements[o].StCount >= savestep) {

							MeshData.RandomBoneMovements[o].PreviousRotation = MeshData.RandomBoneMovements[o].StoredRotation;

							store.x = UnityEngine.Mathf.Lerp (MeshData.RandomBoneMovements [o].RotationOffsetFrom.x, MeshData.RandomBoneMovements [o].RotationOffsetTo.x, UnityEngine.Random.value);
							store.y = UnityEngine.Mathf.Lerp (MeshData.RandomBoneMovements [o].RotationOffsetFrom.y, MeshData.RandomBoneMovements [o].RotationOffsetTo.y, UnityEngine.Random.value);
							store.z = UnityEngine.Mathf.Lerp (MeshData.RandomBoneMovements [o].RotationOffsetFrom.z, MeshData.RandomBoneMovements [o].RotationOffsetTo.z, UnityEngine.Random.value);

							MeshData.RandomBoneMovements[o].StoredRotation = store;

							MeshData.RandomBoneMovements[o].StCount = 0;
						}


						store = Vector3.Lerp(MeshData.RandomBoneMovements[o].PreviousRotation, MeshData.RandomBoneMovements[o].StoredRotation, Mathf.Min(0.999f, (float)MeshData.RandomBoneMovements[o].StCount / savestep));

						valu = MeshData.RandomBoneMovements[o].Bone.eulerAngles;
						
						valu += store;

						MeshData.RandomBoneMovements[o].Bone.eulerAngles = valu;


					}
				}
				if (fc != null) {
					fc.UpdateCloth ();
				}
				// Non-root bones store their offset from the parent measured with the parent's
				// rotation briefly set to identity, and their axes are projected onto the parent's
				// axes. Root bones store world values, and every bone also keeps its world values.
				for (int n = 0; n < AllBoneTransforms.Count; n++) {
					
					BoneProps bp = new BoneProps ();
					
					bp.Parent = parent [n];
					if (bp.Parent >= 0) {

						Quaternion ts = AllBoneTransforms [n].parent.rotation;
						AllBoneTransforms [n].parent.rotation = Quaternion.identity;

						bp.BonePos = AllBoneTransforms [n].position - (AllBoneTransforms [n].parent.position);
						
						AllBoneTransforms [n].parent.rotation = ts;

						bp.BoneFor = new Vector3 (
							
							Vector3.Dot (AllBoneTransforms [n].forward, AllBoneTransforms [n].parent.right),
							Vector3.Dot (AllBoneTransforms [n].forward, AllBoneTransforms [n].parent.up),
							Vector3.Dot (AllBoneTransforms [n].forward, AllBoneTransforms [n].parent.forward)
						).normalized;
						
						bp.BoneRight = new Vector3 (
							
							Vector3.Dot (AllBoneTransforms [n].right, AllBoneTransforms [n].parent.right),
							Vector3.Dot (AllBoneTransforms [n].right, AllBoneTransforms [n].parent.up),
							Vector3.Dot (AllBoneTransforms [n].right, AllBoneTransforms [n].parent.forward)
						).normalized;
						
						bp.BoneUp = new Vector3 (
							
							Vector3.Dot (AllBoneTransforms [n].up, AllBoneTransforms [n].parent.right),
							Vector3.Dot (AllBoneTransforms [n].up, AllBoneTransforms [n].parent.up),
							Vector3.Dot (AllBoneTransforms [n].up, AllBoneTransforms [n].parent.forward)
						).normalized;
					} else {

						bp.BonePos = AllBoneTransforms [n].position;
						
						bp.BoneFor = AllBoneTransforms [n].forward;
						
						bp.BoneRight = AllBoneTransforms [n].right;
						
						bp.BoneUp = AllBoneTransforms [n].up;
					}
					
					bp.wBoneFor = AllBoneTransforms [n].forward;
					
					bp.wBonePos = AllBoneTransforms [n].position;
					
					bp.wBoneRight = AllBoneTransforms [n].right;
					
					bp.wBoneUp = AllBoneTransforms [n].up;


					BoneKeyFrames [(count)] = bp;

					count++;
							
		


				}
				//restore the original rotations of the randomized bones
				if (MeshData.RandomBoneMovements.Length != 0) {
					// Original rotations are restored so that random offsets do not build up
					// across frames.
					for (int o = 0; o < MeshData.RandomBoneMovements.Length; o++) {

						MeshData.RandomBoneMovements [o].Bone.eulerAngles = MeshData.RandomBoneMovements[o].OriginalRotation;
					}
				}

			}
			// StartFrame is inclusive and EndFrame exclusive, counted in global frames across all
			// clips.
			MeshData.Animations [i].StartFrame = keyframes;
			keyframes += MeshData.Animations [i].KeyFrames;
			MeshData.Animations [i].EndFrame = keyframes;
			
		}
		
		// The stride of 100 is the size of BoneProps.
		BoneKeysBuff = new ComputeBuffer (BoneKeyFrames.Length, 100);
		
		BoneKeysBuff.SetData (BoneKeyFrames);

		BoneKeyFrames = null;

	}





	/// <summary>
	/// Copies the processed count into the completed count.
	/// </summary>
	void CopyProcessCount() {
		CompleteCount = ProcessCount;
	}

	/// <summary>
	/// Only counts the character and schedules buffer growth. The first spawn asks for 100 spare
	/// slots, so AddCounts(100) with one character gives a capacity of 101; once the capacity is
	/// within ten of the count, each spawn adds one to the pending amount.
	/// </summary>
	public void SpawnCharacter(Vector3 Position, Quaternion Rotation) {

		if (matcount <= 0) {
			CreateNewBuffer = true;
			if (BuffAdd == 0) {
				BuffAdd += 100;
			} else {
				BuffAdd ++;
			}
		} else if (matcount < CharacterTransCount + 10) {
			CreateNewBuffer = true;
			if (BuffAdd == 0) {
				BuffAdd ++;
			} else {
				BuffAdd ++;		
			}
		}

		CharacterTransCount++;
		
	}


    /// <summary>
    /// The buffer holds one Matrix4x4 (16 floats) per character plus the extra amount.
    /// </summary>
    void RefreshMats(int amount, ref ComputeBuffer MatIn) {
        if(MatIn != null)
            MatIn.Dispose();
        MatIn = new ComputeBuffer(CharacterTransCount + amount, 16 * sizeof(float));
    }

    /// <summary>
    /// Rebuilds every per-character buffer and texture for CharacterTransCount + amount characters.
    /// All are created fresh, so per-character GPU data from before the resize is not copied
    /// across.
    /// </summary>
    void AddCounts(int amount) {

		Matrix4x4[] mxi = new Matrix4x4[1];
		mxi[0] = Matrix4x4.identity;


		if (MatrixBuffer != null)
			MatrixBuffer.Dispose ();
		MatrixBuffer = new ComputeBuffer(1, 16 * sizeof(float));
		MatrixBuffer.SetData(mxi);
		

		if (MatrixCompute != null)
			MatrixCompute.Dispose ();
		MatrixCompute = new ComputeBuffer(1, 16 * sizeof(float));
		MatrixCompute.SetData(mxi);
		// With 50 characters this gives 8, so both textures are 8 by 8.
		bres = (int)Mathf.Sqrt(CharacterTransCount) + 1;

		Debug.Log ("Adjusted list size for new ai");
		if (LodRenderStates != null)
			LodRenderStates.Release ();
		LodRenderStates = new RenderTexture(bres, bres, 0, RenderTextureFormat.RHalf);
		LodRenderStates.enableRandomWrite = true;
		LodRenderStates.Create();


		if (BoneAnim != null)
			BoneAnim.Dispose ();
		// Each entry is 12 floats, four Vector3 values, so this holds MaxBoneAnimators full
		// skeletons.
		BoneAnim = new ComputeBuffer(MaxBoneAnimators * TotalBones, 12 * sizeof(float)); //one skeleton per fully animated character

		if (BoneOffs != null)
			BoneOffs.Release ();
		BoneOffs = new RenderTexture(bres, bres, 0, RenderTextureFormat.ARGB32);
		BoneOffs.dimension = TextureDimension.Tex2DArray;
		BoneOffs.volumeDepth = 5;
		BoneOffs.enableRandomWrite = true;
		BoneOffs.Create();

		// Records the new capacity that SpawnCharacter compares against.
		matcount = CharacterTransCount + amount;
		if (AnimPlayInfo != null) {
			RefreshMats (amount, ref MatrixBuffer);
		} else {
			RefreshMats (amount, ref MatrixBuffer);
		}

		if (AnimPlayInfo != null)
			AnimPlayInfo.Dispose ();
		// The stride of 21 ints matches the 21 four-byte fields of AnimationInfo.
		AnimPlayInfo = new ComputeBuffer (CharacterTransCount + amount, 21 * sizeof(int)); //universal information per character

		RefreshMats (amount, ref MatrixCompute);

		if (PositionLerps != null)
			PositionLerps.Dispose ();
		PositionLerps = new ComputeBuffer (1, 3 * sizeof(float));
		PositionLerps.SetData (new Vector3[1]);
		PositionLerps.Dispose ();
		// Ends with one Vector3 per character slot.
		PositionLerps = new ComputeBuffer (CharacterTransCount + amount, 3 * sizeof(float));

		CharacterCount = CharacterTransCount;

	}

	void LateUpdate () {

		// Cleared after every Update of the frame has run.
		DoneAi = false;

	}





}
