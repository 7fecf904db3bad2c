/*
 * Exercises the mesh tools in the "Tools" edit scene and the helpers in the "Sandbox" scene. It
 * toggles inspector flags with "set", steps frames, and then checks meshes, textures, camera
 * motion and log lines. Tools act on the frame after their flag is set, which is why each set is
 * followed by stepping frames. Restores are verified by reference identity with the mesh captured
 * before editing.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ToolsTests : EngineTest
    {
        [Fact]
        public void BonecopyCopiesWeightsByIndexAndExtraVerticesKeepTheirs()
        {
            Run("edit Tools", "set BoneCopy bonecopy.CopyNow true", "frames 1");

            BoneWeight[] weights = Get<SkinnedMeshRenderer>("BoneCopy").sharedMesh.boneWeights;
            // The first seven vertices must end with these bone indices. CopyNow must then read
            // false again, so the copy acts as a one-shot trigger.
            Assert.Equal(new[] { 0, 1, 0, 1, 0, 2, 2 }, weights.Take(7).Select(w => w.boneIndex0));
            Assert.False(Get<bonecopy>("BoneCopy").CopyNow);
        }

        [Fact]
        public void UvScrollEditTilesAndOffsetsFromTheOriginalAndRestores()
        {
            Run("edit Tools");
            Mesh original = Get<MeshFilter>("UVScroll").sharedMesh;
            Run("set UVScroll UVScrollEdit.UvTile 2,2", "set UVScroll UVScrollEdit.UvOffSet 0.1,0", "set UVScroll UVScrollEdit.EditUv true", "frames 1");

            // Vertex 4 starts at (0.5, 0.5). Tiling by 2 gives (1, 1), and the 0.1 offset gives
            // 1.1 on x. The original mesh keeps (0.5, 0.5), so the tool writes into a new mesh.
            Vector2 centre = Get<MeshFilter>("UVScroll").sharedMesh.uv[4];
            Assert.Equal(1.1f, centre.x, 4);
            Assert.Equal(1.0f, centre.y, 4);
            Assert.Equal(new Vector2(0.5f, 0.5f), original.uv[4]);

            Run("set UVScroll UVScrollEdit.UvOffSet 0,0", "frames 1");
            // With the offset back at 0, x returns to 1.0, which shows that each edit starts from
            // the original UVs rather than adding to the last result.
            Assert.Equal(1.0f, Get<MeshFilter>("UVScroll").sharedMesh.uv[4].x, 4);

            Run("set UVScroll UVScrollEdit.EditUv false", "set UVScroll UVScrollEdit.RestorOriginal true", "frames 1");
            Assert.Same(original, Get<MeshFilter>("UVScroll").sharedMesh);
        }

        [Fact]
        public void LowMeshGenSwapsInLowPolyGeometryAndRestoresTheBackup()
        {
            Run("edit Tools");
            Mesh high = Get<SkinnedMeshRenderer>("LowMesh").sharedMesh;
            Run("set LowMesh LowMeshGen.GenerateLow true", "frames 1");

            Mesh generated = Get<SkinnedMeshRenderer>("LowMesh").sharedMesh;
            // Input of 24 vertices and 36 triangle indices becomes 5 vertices and 12 indices,
            // which is four triangles. The logged "Tris" value counts indices.
            Assert.Equal(5, generated.vertexCount);
            Assert.Equal(12, generated.triangles.Length);
            Assert.Contains("IN:    Tris = 36 verts = 24", Log.ToString());
            Assert.Contains("OUT:    Tris = 12 verts = 5", Log.ToString());

            // Generating a second time and then restoring must still return the first high mesh,
            // so the backup is not overwritten by the repeat.
            Run("set LowMesh LowMeshGen.GenerateLow true", "frames 1", "set LowMesh LowMeshGen.Restore true", "frames 1");
            Assert.Same(high, Get<SkinnedMeshRenderer>("LowMesh").sharedMesh);
        }

        [Fact]
        public void VertexEditBuildsOneHandlePerPositionAndMovesAllItsVertices()
        {
            Run("edit Tools");
            Mesh shared = Get<MeshFilter>("VertexEdit").sharedMesh;
            Mesh plainShared = Get<MeshFilter>("VertexEditPlain").sharedMesh;
            Run("set VertexEdit VertexEdit.EditVertex true", "set VertexEditPlain VertexEdit.EditVertex true", "frames 1");

            VertexEdit edit = Get<VertexEdit>("VertexEdit");
            // A 24-vertex cube shares each of its 8 corners among 3 vertices, so there is one
            // handle per position, each holding 3 vertex ids.
            Assert.Equal(8, edit.VertsEdit.Count);
            Assert.All(edit.VertsEdit, v => Assert.Equal(3, v.cubeids.Count));
            Assert.Same(shared, edit.genmesh);

            VertexEdit.EditVert corner = edit.VertsEdit[0];
            corner.CubeSelect.localPosition = new Vector3(2, 2, 2);
            Run("frames 2");
            // After the handle moves, all 3 vertices at that corner follow it. Bounds are
            // recalculated, so max.x becomes 2.
            Assert.All(corner.cubeids, i => Assert.Equal(new Vector3(2, 2, 2), shared.vertices[i]));
            Assert.Equal(2, shared.bounds.max.x, 4);

            VertexEdit plain = Get<VertexEdit>("VertexEditPlain");
            // For this object the tool edits a separate mesh, so moving its handle must leave the
            // shared mesh untouched.
            Assert.NotSame(plainShared, plain.genmesh);
            plain.VertsEdit[0].CubeSelect.localPosition = new Vector3(3, 3, 3);
            Run("frames 1");
            Assert.DoesNotContain(new Vector3(3, 3, 3), plainShared.vertices);

            // A handle deleted by hand is skipped; the others still go when editing ends.
            Object.DestroyImmediate(edit.VertsEdit[1].CubeSelect.gameObject);
            Run("frames 1", "set VertexEdit VertexEdit.EditVertex false", "frames 1");
            Assert.Empty(edit.VertsEdit);
            // Ending the edit empties the handle list and removes every child handle object.
            Assert.Equal(0, edit.transform.childCount);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void GenerateLowTexBakesOnceIntoItsMaterial()
        {
            Run("scene Sandbox");
            GenerateLowTex bake = Get<GenerateLowTex>("Rig/Body/LowMesh");
            Material mat = Get<SkinnedMeshRenderer>("Rig/Body/LowMesh").sharedMaterial;

            Assert.True(bake.done);
            // Each baked texture must sit in its own material slot, and the normal map is also
            // assigned to the billboard's _BumpMap.
            Assert.Same(bake.tx, mat.mainTexture);
            Assert.Same(bake.mt, mat.GetTexture("metal"));
            Assert.Same(bake.nrm, mat.GetTexture("generatednrm"));
            Assert.Same(bake.cols, mat.GetTexture("colmap"));
            Assert.Same(bake.nrm, bake.Billboard.sharedMaterial.GetTexture("_BumpMap"));
            Assert.True(Get<Animator>("Rig/Body").enabled);
            // Exactly one log line may start with "World position is", which shows that the bake
            // ran once.
            Assert.Single(Log.ToString().Split('\n'), l => l.StartsWith("World position is"));

            // A mesh whose parent stands at the root turns that parent for the four views.
            EngineHost.RegisterScene("LoneBody", () => { Play.Sandbox.Build(); GameObject.Find("Body").transform.SetParent(null); });
            Run("scene LoneBody");
            Assert.True(Get<GenerateLowTex>("Body/LowMesh").done);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void FlyCameraMovesWithKeysTurnsWithTheMouseAndShowsFps()
        {
            // The mouse is placed before the first frame so that later moves are read as offsets
            // from 255.
            Run("scene Sandbox", "mouse 255 255", "frames 1");
            Transform cam = Get<Transform>("Camera");
            Vector3 start = cam.position;
            Vector3 angles = cam.eulerAngles;

            Run("down W", "frames 30", "up W");
            // Holding W for 30 frames must move the camera more than 40 units along its own
            // forward.
            Assert.True(Vector3.Dot(cam.position - start, cam.forward) > 40);

            Run("mouse 295 255", "frames 1");
            // A 40-pixel move to the right turns the camera 10 degrees, which is 0.25 degrees per
            // pixel.
            Assert.Equal(angles.y + 10, cam.eulerAngles.y, 2);

            Run("gui");
            // The "gui" command runs a GUI pass whose labels are written to the log.
            Assert.Contains("Label: FPS 59", Log.ToString());
        }

        [Fact]
        public void DebugLoggersReportBehavioursAndAxisMagnitudes()
        {
            Run("scene Sandbox", "frames 1");

            string log = Log.ToString();
            Assert.Contains("scripts.length = 3", log);
            // Three behaviours are reported, and the one at index 2 is ScriptLister.
            Assert.Contains("mono[2] fullName = ScriptLister, name = ScriptLister, base type name = UnityEngine.MonoBehaviour", log);
            Match axes = Regex.Match(log, @"testfor.mag = ([\d.]+), testright.mag = ([\d.]+), testup.mag = ([\d.]+)");
            Assert.True(axes.Success);
            // Skip(1) drops the whole-match group. Invariant culture keeps '.' as the decimal
            // separator, and each magnitude must equal 1 to four places.
            Assert.All(axes.Groups.Values.Skip(1), g => Assert.Equal(1, float.Parse(g.Value, CultureInfo.InvariantCulture), 4));
            Assert.Contains("Calculated forward magnitude = 1", log);
        }
    }
}
