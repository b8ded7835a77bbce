// Stand-in for UniGLTF's glTF importer (UniGLTF.ImporterContext, 0.x API): GLB parsed by SharpGLTF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using SharpGLTF.Schema2;
using UnityEngine;
using Mesh = UnityEngine.Mesh;

namespace UniGLTF
{
    public class ImporterContext
    {
        protected ModelRoot Gltf;
        protected JsonObject Json;
        protected Transform[] Nodes;
        readonly List<Mesh> meshes = new List<Mesh>();

        public GameObject Root { get; private set; }

        public void ParseGlb(byte[] bytes)
        {
            Gltf = ModelRoot.ParseGLB(new ArraySegment<byte>(bytes), new ReadSettings { Validation = SharpGLTF.Validation.ValidationMode.TryFix });
            Json = JsonNode.Parse(Encoding.UTF8.GetString(bytes, 20, BitConverter.ToInt32(bytes, 12))).AsObject();
        }

        // glTF's right-handed axes become Unity's by reversing Z, as the 0.x importer does.
        public void Load()
        {
            if (Gltf == null) throw new InvalidOperationException("ParseGlb first");
            var scene = Gltf.DefaultScene ?? Gltf.LogicalScenes.FirstOrDefault();
            Root = new GameObject(string.IsNullOrEmpty(scene?.Name) ? "GLTF" : scene.Name);
            Nodes = new Transform[Gltf.LogicalNodes.Count];
            if (scene != null)
                foreach (var n in scene.VisualChildren) Build(n, Root.transform);
            try { OnLoad(); }
            catch { DestroyRootAndResources(); throw; }
        }

        void Build(Node node, Transform parent)
        {
            var t = Nodes[node.LogicalIndex] = new GameObject(node.Name ?? "node_" + node.LogicalIndex).transform;
            t.SetParent(parent, false);
            System.Numerics.Matrix4x4.Decompose(node.LocalMatrix, out var s, out var r, out var p);
            t.localPosition = new Vector3(p.X, p.Y, -p.Z);
            t.localRotation = new Quaternion(-r.X, -r.Y, r.Z, r.W);
            t.localScale = new Vector3(s.X, s.Y, s.Z);
            if (node.Mesh != null && (node.Skin != null || node.Mesh.Primitives.Any(x => x.MorphTargetsCount > 0)))
            {
                // No bones or materials are set on the renderer here, unlike UniGLTF, which
                // assigns the skin's bones and the primitives' materials.
                var smr = t.gameObject.AddComponent<SkinnedMeshRenderer>();
                smr.sharedMesh = MakeMesh(node.Mesh);
                smr.enabled = false;
            }
            else if (node.Mesh != null)
                t.gameObject.AddComponent<MeshRenderer>().enabled = false;
            foreach (var c in node.VisualChildren) Build(c, t);
        }

        // Blend-shape names: the mesh's (or its first primitive's) extras "targetNames", else the name of the VRM
        // blendShapeMaster group that binds the target, else the target's index.
        Mesh MakeMesh(SharpGLTF.Schema2.Mesh src)
        {
            var names = (src.Extras?["targetNames"] ?? src.Primitives[0].Extras?["targetNames"]) as JsonArray;
            var groups = Json["extensions"]?["VRM"]?["blendShapeMaster"]?["blendShapeGroups"] as JsonArray;
            // Only the blend-shape names are filled in: no vertices, triangles, normals, UVs or
            // bone weights are read, whereas UniGLTF's importer builds the whole mesh from the
            // primitives.
            var mesh = new Mesh { name = src.Name ?? "mesh_" + src.LogicalIndex };
            for (int i = 0; i < src.Primitives[0].MorphTargetsCount; i++)
            {
                var bound = groups?.FirstOrDefault(g => (g["binds"] as JsonArray)?.Any(b => (int?)b["mesh"] == src.LogicalIndex && (int?)b["index"] == i) == true);
                mesh.blendShapeNames.Add((string)names?[i] ?? (string)bound?["name"] ?? i.ToString());
            }
            meshes.Add(mesh);
            return mesh;
        }

        protected virtual void OnLoad() { }

        public void ShowMeshes()
        {
            foreach (var r in Root.GetComponentsInChildren<Renderer>(true)) r.enabled = true;
        }

        // Skinned bounds are what this switches on; the stand-in renderer keeps none, so there is nothing to set.
        public void EnableUpdateWhenOffscreen() { }

        public void DestroyRootAndResources()
        {
            if (Root) UnityEngine.Object.DestroyImmediate(Root);
            foreach (var m in meshes) UnityEngine.Object.DestroyImmediate(m);
            meshes.Clear();
        }
    }
}
