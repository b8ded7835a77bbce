/*
 * Loads the action clips for 3D models and plays the clips for both 3D and Live2D models. init
 * loads each bundle named in actionNames once, sorts its assets into animation clips and icon
 * textures, fills the display-name table, and makes sure the shared PlayableGraph exists. The
 * Animator overload of playAction plays a clips3d entry through that graph and replaces the last
 * output. The legacy Animation overload plays an entry of clips after resetting the live2Ddrive.
 * Release destroys the graph, so init must run again before the Animator overload is used.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace AppMain
{
    public class ActionManager
    {
        /// <summary>
        /// Each entry also names a bundle file, so adding an action here needs a matching ".bundle"
        /// under defaultRes/action3D.
        /// </summary>
        public static string[] actionNames = new string[]
        {
        "Breath","Angry","Crying","Disappointed","Idle","Laughing","Standing Greeting","Thinking","Threatening","Waving","Yawn"
        };

        /// <summary>
        /// Filled in bundle order, then asset order within each bundle; the Animator overload of
        /// playAction uses these positions as its index.
        /// </summary>
        public static List<AnimationClip> clips3d = new List<AnimationClip>();
        /// <summary>
        /// Collected apart from clips3d, so a bundle with a clip and no texture shifts the two
        /// lists out of step.
        /// </summary>
        public static List<Texture2D> clips3dIcon = new List<Texture2D>();
        //动作对照
        public static Dictionary<string, string> clipTransName = new Dictionary<string, string>();
        //动作关联
        public static List<AnimationClip> clips = new List<AnimationClip>();
        //静态变量保存不同模型类的动画状态，0为live2D,1为3D
        public static bool is3d = false;

        /// <summary>
        /// These are structs; the default output is invalid, so the first playAction call finds
        /// nothing to destroy.
        /// </summary>
        private static PlayableGraph m_graph;
        private static AnimationPlayableOutput m_output;
        private static AnimationClipPlayable m_playable;

        //获取该角色2D动作数量
        public static void GetLive2DActionCount()
        {
            // The count is sent as JSON through MemoryMapper.WriteString; five clips give the
            // string "5".
            MemoryMapper.WriteString(JsonConvert.SerializeObject(clips.Count));
        }

        public static void init()
        {
            // Loads only while clips3d is empty, so repeat calls reuse the loaded clips.
            if (clips3d.Count == 0)
            {
                //载入3D动作动画
                foreach (string actionName in actionNames)
                {
                    AssetBundle ab = AssetBundle.LoadFromFile(FilePath.AssetsPath + "defaultRes/action3D/" + actionName + ".bundle");
                    // Every asset is typed with an "as" cast and a Unity truth check, so assets
                    // that are neither clips nor textures are skipped.
                    UnityEngine.Object[] Array = ab.LoadAllAssets();
                    for (int i = 0; i < Array.Length; i++)
                    {
                        var item = Array[i];
                        var clip = item as AnimationClip;
                        if (clip)
                        {
                            clips3d.Add(clip);
                        }
                        var tex = item as Texture2D;
                        if (tex)
                        {
                            clips3dIcon.Add(tex);
                        }
                    }
                }

                #region 动作名称汉化
                //动作汉化
                clipTransName.Clear();
                // Dictionary.Add throws on a duplicate key, which is why the table is cleared
                // first.
                clipTransName.Add("Idle", "慵懒");
                clipTransName.Add("Crying", "哭泣");
                clipTransName.Add("Waving", "挥手");
                clipTransName.Add("Standing Greeting", "打招呼");
                clipTransName.Add("Laughing", " 大笑");
                clipTransName.Add("Disappointed", "失落");
                clipTransName.Add("Angry", "生气");
                clipTransName.Add("Yawn", " 打哈欠");
                clipTransName.Add("Thinking", "思考");
                clipTransName.Add("Threatening", "威胁");
                clipTransName.Add("Praying", "祈祷");
                clipTransName.Add("Breath", "无");
                clipTransName.Add("Dance", "跳舞");

                //默认动作
                foreach (var tex in clips3dIcon)
                {
                    // Icon names not already in the table get the fallback label; the check keeps
                    // Add from throwing when two icons share a name.
                    if (!clipTransName.ContainsKey(tex.name))
                    {
                        clipTransName.Add(tex.name, "未定义");
                    }
                }
                #endregion
            }
            // Made again after Release destroys it, since playAction needs it alive.
            if (!m_graph.IsValid())
            {
                m_graph = PlayableGraph.Create();
            }
        }
        /// <summary>
        /// 播放3D模型动作(动画曲线形式)
        /// </summary>
        public static void playAction(Animator anim, int index)
        {
            // The output and playable of the previous call are destroyed, so only the new one drives.
            if (m_output.IsOutputValid())
            {
                m_graph.DestroyOutput(m_output);
                m_graph.DestroyPlayable(m_playable);
            }
            AnimationPlayableOutput animOutput = AnimationPlayableOutput.Create(m_graph, "AnimationOutput", anim);
            // clips3d[index] throws if index is outside the loaded clips.
            AnimationClipPlayable playable = AnimationClipPlayable.Create(m_graph, clips3d[index]);
            animOutput.SetSourcePlayable(playable);
            m_output = animOutput;
            m_playable = playable;
            m_graph.Play();
        }

        public static void playAction(UnityEngine.Animation animation, live2Ddrive drive, int index)
        {
            if (animation != null && drive != null)
            {
                // An index of -1 means stop: the animation halts, the drive parameters reset and
                // nothing new plays.
                if (index == -1)
                {
                    animation.Stop();
                    if (drive)
                    {
                        drive.resetParam();
                    }
                    return;
                }
                // Indexes at or past the end of clips do nothing.
                if (clips.Count > 0 && index < clips.Count)
                {
                    animation.Stop();
                    if (drive)
                    {
                        drive.resetParam();
                    }

                    AnimationClip clip = clips[index];
                    animation.wrapMode = clip.wrapMode;
                    // The clip is registered under its own name before it is assigned, because
                    // Animation.Play needs it in the component's clip set.
                    animation.AddClip(clip, clip.name);
                    animation.clip = clip;
                    animation.Play();
                }
            }
        }

        public static void Release()
        {
            m_graph.Destroy();
        }
    }
}
