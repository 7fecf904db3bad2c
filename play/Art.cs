/*
 * Builds simple assets in code: meshes made vertex by vertex with normals and bounds recomputed, a
 * one-colour texture, a mono clip of a given length and a material looked up by shader name. Skin
 * turns a finished Cube or Quad mesh into a rigidly skinned one, taking bind poses from the bones
 * as they stand at the call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Play
{
    // Blank placeholder art: small meshes, blank textures, silent clips of a set length.
    public static class Art
    {
        // A unit cube as Unity builds it: 4 vertices a face (24, on 8 distinct corners), 12 triangles.
        public static Mesh Cube(string name)
        {
            // Each face gets its own four vertices rather than sharing the 8 corners, so
            // RecalculateNormals gives flat face normals instead of averaging them across edges.
            Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            List<Vector3> v = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> tris = new List<int>();
            foreach (Vector3 n in axes)
            {
                // Rotating the normal's components gives an axis at right angles to it, and the
                // cross product gives a third; for right (1,0,0), a is (0,0,1) and b is (0,-1,0).
                Vector3 a = new Vector3(n.y, n.z, n.x);
                Vector3 b = Vector3.Cross(n, a);
                int first = v.Count;
                for (int i = 0; i < 4; i++)
                {
                    // For i from 0 to 3, (s,t) runs through (-0.5,-0.5), (0.5,-0.5), (-0.5,0.5),
                    // (0.5,0.5), the face's corners, with UVs (0,0), (1,0), (0,1), (1,1) in the
                    // same order.
                    float s = (i & 1) - 0.5f;
                    float t = (i >> 1) - 0.5f;
                    v.Add(n * 0.5f + a * s + b * t);
                    uv.Add(new Vector2(i & 1, i >> 1));
                }
                tris.AddRange(new[] { first, first + 1, first + 2, first + 1, first + 3, first + 2 });
            }
            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = v.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // A unit quad with a centre vertex (UV 0.5,0.5): 5 vertices, 4 triangles.
        public static Mesh Quad(string name)
        {
            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0),
                new Vector3(0.5f, 0.5f, 0), new Vector3(0, 0, 0)
            };
            mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 0.5f) };
            // A fan of four triangles, each joining one edge of the square to the centre vertex 4.
            mesh.triangles = new[] { 0, 4, 1, 1, 4, 3, 3, 4, 2, 2, 4, 0 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // Skins a mesh: vertex i on bone i % bones, bind poses from the given bones.
        public static Mesh Skin(Mesh mesh, Transform[] bones)
        {
            // Every vertex gets a single weight of 1 on bone i % bones.Length; with the 24-vertex
            // cube and 8 bones, vertex 9 goes to bone 1. An empty bones array throws
            // DivideByZeroException here.
            BoneWeight[] weights = new BoneWeight[mesh.vertexCount];
            for (int i = 0; i < weights.Length; i++)
            {
                weights[i].boneIndex0 = i % bones.Length;
                weights[i].weight0 = 1;
            }
            mesh.boneWeights = weights;
            Matrix4x4[] bind = new Matrix4x4[bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                // Bind poses come from the bones' current world placement, so the bones must be
                // positioned before this call.
                bind[i] = bones[i].worldToLocalMatrix;
            }
            mesh.bindposes = bind;
            return mesh;
        }

        public static Texture2D Texture(int width, int height, Color color)
        {
            Texture2D tex = new Texture2D(width, height);
            Color[] pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }
            tex.SetPixels(pixels);
            tex.Apply();
            return tex;
        }

        public static AudioClip Sound(string name, float seconds)
        {
            // Mono at 44100 Hz and not streamed; the sample count is truncated, so 0.5 seconds
            // gives 22050 samples.
            return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        }

        public static Material Material(string shader)
        {
            return new Material(Shader.Find(shader));
        }
    }
}
