// Stand-in for LibMMD's Unity component (LibMMD.Unity3D.MmdGameObject), with the maker's InitAIDrive.
using System;
using System.Collections.Generic;
using LibMMD.Model;
using LibMMD.Motion;
using UnityEngine;

namespace LibMMD.Unity3D
{
    public enum MmdConfigSwitch { AsConfig, ForceTrue, ForceFalse }

    public class MmdUnityConfig
    {
        public MmdConfigSwitch EnableDrawSelfShadow = MmdConfigSwitch.AsConfig;
        public MmdConfigSwitch EnableCastShadow = MmdConfigSwitch.AsConfig;
    }

    public class MmdGameObject : MonoBehaviour
    {
        MmdModel model;
        Transform[] bones;
        Vector3[] rest;
        VmdMotion motion;
        float motionTime;
        dynamic drive;
        Vector3[] morphOffsets;

        public bool Playing { get; set; }
        // The motion file loaded last (the console shows it).
        public string MotionPath { get; private set; }
        public MmdUnityConfig Config { get; private set; } = new MmdUnityConfig();

        public static GameObject CreateGameObject(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<MmdGameObject>();
            return go;
        }

        /// <summary>
        /// This stub builds only a bare bone hierarchy under a "Bones" child, with no mesh or
        /// materials; LibMMD's component also builds a renderable mesh for the model.
        /// </summary>
        public bool LoadModel(string path)
        {
            try { model = PmxReader.Read(path); }
            catch (Exception e) { Debug.LogError("load pmx failed: " + e.Message); return false; }
            var old = transform.Find("Bones");
            if (old) DestroyImmediate(old.gameObject);
            var root = new GameObject("Bones").transform;
            root.SetParent(transform, false);
            bones = new Transform[model.Bones.Length];
            rest = new Vector3[bones.Length];
            for (int i = 0; i < bones.Length; i++) bones[i] = new GameObject(model.Bones[i].Name).transform;
            for (int i = 0; i < bones.Length; i++)
            {
                int p = model.Bones[i].ParentIndex;
                bool hasParent = p >= 0 && p < bones.Length && p != i;
                bones[i].SetParent(hasParent ? bones[p] : root, false);
                bones[i].localPosition = rest[i] = model.Bones[i].Position - (hasParent ? model.Bones[p].Position : Vector3.zero);
            }
            return true;
        }

        // The drive is the program's own MmdDrive, bound by name so that this library builds without it.
        public void InitAIDrive()
        {
            if (model == null) return;
            drive = gameObject.AddComponent(Type.GetType("MmdDrive", true));
            drive.Init(model);
            morphOffsets = new Vector3[model.Vertices.Length];
        }

        public void UpdateConfig(MmdUnityConfig config) => Config = config;

        public bool LoadMotion(string path)
        {
            motion = VmdMotion.Read(path);
            MotionPath = path;
            motionTime = 0;
            return true;
        }

        void LateUpdate()
        {
            if (model == null) return;
            if (Playing && motion != null) motionTime += Time.deltaTime;
            float frame = motion == null || motion.Length == 0 ? 0 : motionTime * 30f % (motion.Length + 1);
            for (int i = 0; i < bones.Length; i++)
            {
                Vector3 pos = Vector3.zero;
                Quaternion rot = Quaternion.identity;
                motion?.Sample(model.Bones[i].Name, frame, out pos, out rot);
                bones[i].localPosition = rest[i] + pos;
                bones[i].localRotation = rot;
            }
            if (drive == null) return;
            drive.CalculateMorphVertexOffset(model, morphOffsets);
            foreach (KeyValuePair<int, Quaternion> kv in (Dictionary<int, Quaternion>)drive.GetBonePoseImage(model))
                bones[kv.Key].localRotation = bones[kv.Key].localRotation * kv.Value;
        }
    }
}
