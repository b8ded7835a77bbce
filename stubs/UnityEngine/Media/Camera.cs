// Stand-in for Unity's Camera, Shader, renderers and Mesh: no rendering, a camera fills its target with its clear colour.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0);
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                foreach (var root in Engine.Roots)
                    foreach (var cam in root.GetComponentsInChildren<Camera>())
                        if (cam.enabled && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        /// <summary>
        /// Unlike Unity's Camera.Render, this draws nothing: it only fills the target texture with
        /// backgroundColor, and leaves it as it was for Depth or Nothing clear flags or when there
        /// is no target.
        /// </summary>
        public void Render()
        {
            if (targetTexture != null && clearFlags != CameraClearFlags.Nothing && clearFlags != CameraClearFlags.Depth)
                targetTexture.Fill(backgroundColor);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new Shader named as asked, where Unity's Shader.Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        float[] weights;
        public Mesh sharedMesh { get; set; }

        public float GetBlendShapeWeight(int index) =>
            weights != null && index >= 0 && index < weights.Length ? weights[index] : 0;

        public void SetBlendShapeWeight(int index, float value)
        {
            int n = sharedMesh ? sharedMesh.blendShapeCount : 0;
            if (index < 0 || index >= n) { Debug.LogError("SetBlendShapeWeight: Index " + index + " is out of bounds."); return; }
            if (weights == null || weights.Length < n) System.Array.Resize(ref weights, n);
            weights[index] = value;
        }
    }

    public class Mesh : Object
    {
        public List<string> blendShapeNames { get; set; } = new List<string>();
        public int blendShapeCount => blendShapeNames.Count;
        public string GetBlendShapeName(int shapeIndex) => blendShapeNames[shapeIndex];
    }
}
