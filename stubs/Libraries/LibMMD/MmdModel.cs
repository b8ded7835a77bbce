// Stand-in for LibMMD's model data (LibMMD.Model): what MmdDrive reads of a PMX model.
using UnityEngine;

namespace LibMMD.Model
{
    public class MmdModel
    {
        public string Name;
        public Vector3[] Vertices;
        public Bone[] Bones;
        public Morph[] Morphs;
    }

    public class Bone
    {
        public string Name;
        public int ParentIndex;
        public Vector3 Position;
    }

    public class Morph
    {
        public enum MorphType { MorphTypeGroup = 0, MorphTypeVertex = 1 }

        public abstract class MorphData { }
        public class GroupMorph : MorphData { public int MorphIndex; public float MorphRate; }
        public class VertexMorph : MorphData { public int VertexIndex; public Vector3 Offset; }

        public string Name;
        public MorphType Type;
        public MorphData[] MorphDatas;
    }
}
