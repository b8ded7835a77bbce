// Stand-in for Unity's Animator, Avatar, Animation and AnimationClip: clips are blank, so playing one holds the rest pose.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    [Serializable]
    public struct HumanBone
    {
        public string boneName, humanName;
    }

    [Serializable]
    public struct HumanDescription
    {
        public HumanBone[] human;
    }

    public class Avatar : Object
    {
        public HumanDescription humanDescription { get; set; }
        public bool isHuman => humanDescription.human != null && humanDescription.human.Length > 0;
        /// <summary>
        /// Always true in this stub, unlike Unity, where isValid reports whether the avatar data is
        /// valid.
        /// </summary>
        public bool isValid => true;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] List<(Transform t, Vector3 pos, Quaternion rot)> rest;
        public bool applyRootMotion { get; set; } = true;
        public Avatar avatar { get; set; }
        public bool isHuman => avatar != null && avatar.isHuman;
        // The clip that the last output of a playing graph drives it with (the console shows it).
        public AnimationClip playingClip { get; internal set; }

        // The bones a humanoid clip drives (every descendant without a human avatar), recorded once.
        internal void CaptureRest()
        {
            if (rest != null) return;
            var names = isHuman ? new HashSet<string>(avatar.humanDescription.human.Select(h => h.boneName)) : null;
            rest = GetComponentsInChildren<Transform>(true)
                .Where(t => t != transform && (names == null || names.Contains(t.name)))
                .Select(t => (t, t.localPosition, t.localRotation)).ToList();
        }

        internal void RestorePose()
        {
            if (rest == null || !isActiveAndEnabled) return;
            foreach (var (t, pos, rot) in rest)
                if (t) { t.localPosition = pos; t.localRotation = rot; }
        }
    }

    public class Animation : Behaviour
    {
        readonly List<(string name, AnimationClip clip)> clips = new List<(string, AnimationClip)>();
        AnimationClip playing;
        float startTime;
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        public void AddClip(AnimationClip clip, string newName)
        {
            clips.RemoveAll(c => c.name == newName);
            clips.Add((newName, clip));
        }

        public bool Play()
        {
            if (clip == null) return false;
            playing = clip;
            startTime = Time.time;
            return true;
        }
        public void Stop() => playing = null;

        public bool isPlaying
        {
            get
            {
                if (playing == null || !isActiveAndEnabled) return false;
                var mode = wrapMode == WrapMode.Default ? playing.wrapMode : wrapMode;
                return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever || Time.time - startTime < playing.length;
            }
        }
    }
}
