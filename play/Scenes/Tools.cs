using UnityEngine;

namespace Play
{
    // Tools, opened for editing: the mesh tools on placeholder meshes.
    public static class Tools
    {
        public static void Build()
        {
            // bonecopy: copies the weights of a 5-vertex mesh into a 24-vertex cube.
            GameObject source = Scenes.Object("BoneSource");
            Transform[] sourceBones = { Scenes.Object("b0", source.transform).transform, Scenes.Object("b1", source.transform).transform };
            SkinnedMeshRenderer sourceSkin = source.AddComponent<SkinnedMeshRenderer>();
            sourceSkin.sharedMesh = Art.Skin(Art.Quad("SourceMesh"), sourceBones);
            GameObject target = Scenes.Object("BoneCopy");
            Transform[] targetBones = { Scenes.Object("b0", target.transform).transform, Scenes.Object("b1", target.transform).transform, Scenes.Object("b2", target.transform).transform };
            SkinnedMeshRenderer targetSkin = target.AddComponent<SkinnedMeshRenderer>();
            targetSkin.sharedMesh = Art.Skin(Art.Cube("TargetMesh"), targetBones);
            BoneWeight[] weights = targetSkin.sharedMesh.boneWeights;
            for (int i = 0; i < weights.Length; i++)
            {
                weights[i].boneIndex0 = 2;
            }
            targetSkin.sharedMesh.boneWeights = weights;
            target.AddComponent<bonecopy>().Copyfrom = sourceSkin;

            // UVScrollEdit on a quad whose centre has UV (0.5, 0.5).
            GameObject uv = Scenes.Object("UVScroll");
            uv.AddComponent<MeshFilter>().sharedMesh = Art.Quad("UvQuad");
            uv.AddComponent<MeshRenderer>();
            uv.AddComponent<UVScrollEdit>();

            // LowMeshGen: a skinned cube that swaps in a quad's geometry.
            GameObject low = Scenes.Object("LowMesh");
            Transform[] lowBones = { Scenes.Object("b0", low.transform).transform };
            low.AddComponent<SkinnedMeshRenderer>().sharedMesh = Art.Skin(Art.Cube("HighMesh"), lowBones);
            low.AddComponent<LowMeshGen>().LowPoly = Art.Skin(Art.Quad("LowPoly"), lowBones);

            // VertexEdit with ModelProps (edits the shared mesh) and without (edits a copy).
            GameObject edit = Scenes.Object("VertexEdit");
            edit.AddComponent<MeshFilter>().sharedMesh = Art.Cube("EditMesh");
            edit.AddComponent<MeshRenderer>();
            edit.AddComponent<ModelProps>();
            edit.AddComponent<VertexEdit>();
            GameObject plain = Scenes.Object("VertexEditPlain");
            plain.transform.position = new Vector3(3, 0, 0);
            plain.AddComponent<MeshFilter>().sharedMesh = Art.Cube("PlainMesh");
            plain.AddComponent<MeshRenderer>();
            plain.AddComponent<VertexEdit>();
        }
    }
}
