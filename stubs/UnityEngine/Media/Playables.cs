// Stand-in for Unity's PlayableGraph, AnimationClipPlayable and AnimationPlayableOutput: a playing output puts its animator's bones back to rest every frame.
using System.Collections.Generic;
using UnityEngine.Animations;

namespace UnityEngine.Playables
{
    public interface IPlayable { }
    public interface IPlayableOutput { }

    public struct PlayableGraph
    {
        internal sealed class Data
        {
            public bool playing, destroyed;
            public readonly List<AnimationPlayableOutput> outputs = new List<AnimationPlayableOutput>();
            public void Step()
            {
                if (!playing) return;
                outputs.RemoveAll(o => !o.animator);
                foreach (var o in outputs)
                    if (o.animator && o.source != null) { o.animator.RestorePose(); o.animator.playingClip = o.source; }
            }
        }
        internal Data data;

        public static PlayableGraph Create() => Create(null);
        public static PlayableGraph Create(string name)
        {
            var g = new PlayableGraph { data = new Data() };
            Engine.AnimationStep += g.data.Step;
            return g;
        }
        public bool IsValid() => data != null && !data.destroyed;
        public void Play() { if (IsValid()) data.playing = true; }
        public void Stop() { if (IsValid()) data.playing = false; }
        public void Destroy()
        {
            if (!IsValid()) return;
            data.destroyed = true;
            data.playing = false;
            Engine.AnimationStep -= data.Step;
        }
        public void DestroyOutput<U>(U output) where U : struct, IPlayableOutput
        {
            if (IsValid() && output is AnimationPlayableOutput o) data.outputs.RemoveAll(x => x.slot == o.slot);
        }
        // A playable here is only its clip, which holds nothing to free.
        public void DestroyPlayable<U>(U playable) where U : struct, IPlayable { }
    }

    public struct Playable : IPlayable
    {
        internal AnimationClip clip;
    }

    public static class PlayableOutputExtensions
    {
        public static void SetSourcePlayable<U, V>(this U output, V sourcePlayable)
            where U : struct, IPlayableOutput where V : struct, IPlayable
        {
            if (output is AnimationPlayableOutput o && o.slot != null)
                o.slot.source = sourcePlayable is AnimationClipPlayable c ? c.clip : sourcePlayable is Playable p ? p.clip : null;
        }
        public static bool IsOutputValid<U>(this U output) where U : struct, IPlayableOutput
            => output is AnimationPlayableOutput o && o.slot?.graph != null && !o.slot.graph.destroyed && o.slot.graph.outputs.Exists(x => x.slot == o.slot);
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable : IPlayable
    {
        internal AnimationClip clip;
        /// <summary>
        /// The graph argument is ignored: the playable holds only its clip and is not registered
        /// with any graph, unlike Unity, where it belongs to the graph it was created in.
        /// </summary>
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) => new AnimationClipPlayable { clip = clip };
        public static implicit operator Playable(AnimationClipPlayable p) => new Playable { clip = p.clip };
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        internal sealed class Slot { public Animator animator; public AnimationClip source; public PlayableGraph.Data graph; }
        internal Slot slot;
        internal Animator animator => slot?.animator;
        internal AnimationClip source => slot?.source;

        /// <summary>
        /// The name argument is ignored, and the output captures the target animator's rest pose so
        /// that playing restores it rather than sampling the clip.
        /// </summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            var o = new AnimationPlayableOutput { slot = new Slot { animator = target, graph = graph.data } };
            if (target) target.CaptureRest();
            graph.data?.outputs.Add(o);
            return o;
        }
    }
}
