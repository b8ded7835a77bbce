/*
 * Keeps one active character on screen at a time and switches it between several sources: preset
 * prefabs, preset custom roles read from JSON, user custom roles, Live2D models, VRM files and MMD
 * models. Each Active method runs the same sequence: it loads the data lists once through
 * InitRoles, stores the camera pose for the outgoing role, destroys that role, and then builds the
 * new one. Only after the build succeeds does it record curIndex, roleName and roleTypeCurrent,
 * and setting roleTypeCurrent raises OnRoleTypeChanged. ActiveEditRole backs up the active role's
 * type and id, and ActiveTemp later uses that backup to rebuild the role through the matching
 * Active method. Results reach the outside through MemoryMapper.WriteString, either as JSON values
 * or as the path of the file a custom role was loaded from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Live2D.Cubism.Core;
using LibMMD.Unity3D;
using Newtonsoft.Json;
using UnityEngine;
using Live2D.Cubism.Framework.Json;
using UnityEngine.UI;
using VRM;

namespace AppMain
{
    /// <summary>
    /// Every member is static, so all callers share one active role, one backup slot and one set of
    /// loaded lists.
    /// </summary>
    public class RoleManager
    {
        /// <summary>
        /// Non-null only while a VRM (not MMD) role is shown; its Root is that role's object, so
        /// DestroyCurRole releases the role through this context and then clears it.
        /// </summary>
        static VRMImporterContext vrmContext;
        //角色类型改变事件
        public static Action <RoleType> OnRoleTypeChanged;
        //默认角色列表
        protected static List<UnityEngine.Object> defaultRoles = new List<UnityEngine.Object>();
        //当前角色
        public static GameObject roleCurrent = null;
        public static Mesh roleMesh = null;
        /// <summary>
        /// Set only by ActiveLive2D and reported by GetLive2DIndex; it stays -1 until a Live2D role
        /// has been loaded once.
        /// </summary>
        static int live2DIndex = -1;

        //当前角色类型
        static RoleType curType = RoleType.Null;

        /// <summary>
        /// Assigning this property always raises OnRoleTypeChanged, even when the new value equals
        /// the old one, so Clear raises it with Null every time it runs.
        /// </summary>
        public static RoleType roleTypeCurrent
        {
            get { return curType;}
            set
            {
                // The field is written before the event fires, so handlers that read
                // roleTypeCurrent already see the new type.
                curType = value;
                OnRoleTypeChanged?.Invoke(value);
            }
        }
        //角色选项卡枚举，默认，自定义，live2d
        static TabIndex curTabIndex = TabIndex.Tab_Default;

        public static TabIndex CurTabIndex
        {
            get { return curTabIndex; }
            set { curTabIndex = value; }
        }
        //当前角色下标，编辑角色时使用
        static string curIndex;
        protected static string[,] dfuRolePath = new string[,]
            {{"roles", "nvhai6.prefab"}};

        protected static UnityEngine.Object dfuObj = null;
        //编辑角色时，临时存储角色下标
        static string roleName;

        public static string RoleName {
            get { return roleName; }
            set { roleName = value; } }
        /// <summary>
        /// Holds the curIndex that ActiveEditRole backed up; ActiveTemp reads it together with
        /// tempType and then sets it to null.
        /// </summary>
        static string tempIndex;
        
        //是否移动瞳孔状态
        public static bool isPupilMove = false;
        
        //默认角色列表
        public static string[,] rolePaths =
            {{"roles", "nvhai.prefab"}, {"roles", "nvpu2.prefab"}, {"roles", "zhangyuniang2.prefab"}, {"roles", "xionggui2.prefab"}, {"roles", "daxiaojie.prefab"} };
        /// <summary>
        /// Five [folder, file] rows, the same count as rolePaths, in the same two-column layout
        /// that rolePaths passes to asset loading.
        /// </summary>
        public static string[,] roleIconPaths =
            {{"roles", "预设角色头像1.png"}, {"roles", "预设角色头像2.png"}, {"roles", "预设角色头像5.png"}, {"roles", "预设角色头像3.png"}, {"roles", "预设角色头像4.png"} };

        public static string[] roleNames = {"波兔", "妹抖酱", "章鱼娘", "兄贵护士", "大小姐" };

        /// <summary>
        /// All five entries are Default.
        /// </summary>
        public static RoleType[] roleTypes =
            new RoleType[] {RoleType.Default, RoleType.Default, RoleType.Default, RoleType.Default, RoleType.Default};
        //临时存储角色类型
        static RoleType tempType = RoleType.Null;
        /// <summary>
        ///     获得当前活跃角色的信息
        /// </summary>
        public static void GetRoleInfo()
        {
            // Newtonsoft serializes the enum as its integer value by default, so the consumer
            // receives a bare number.
            MemoryMapper.WriteString(JsonConvert.SerializeObject(roleTypeCurrent));
        }

        public static void GetLive2DIndex()
        {
            // Writes -1 if no Live2D role has been activated yet.
            MemoryMapper.WriteString(JsonConvert.SerializeObject(live2DIndex));
        }

        /// <summary>
        ///     返回当前角色类型及角色下标
        /// </summary>
        /// <returns></returns>
        public static string GetRoleInfo(out int type)
        {
            // The returned string is a row number ("0" to "4") for prefab roles and the role id
            // for custom, Live2D, VRM and MMD roles. It is "" after a failed lookup and null
            // initially or after Clear.
            type = (int) roleTypeCurrent;
            return curIndex;
        }
        
        /// <summary>
        /// Cache behind the skin property; callers should go through skin so that the cache is
        /// refilled.
        /// </summary>
        public static SkinnedMeshRenderer skin_ = null;

        public static SkinnedMeshRenderer skin
        {
            get
            {
                // Unity's bool conversion treats a destroyed renderer as false, so once
                // DestroyCurRole removes the old role, the next read scans the new role.
                if (!skin_ && roleCurrent)
                {
                    // Every renderer with more than 10 blend shapes overwrites skin_, so the last
                    // one in hierarchy order wins. For counts 5, 52 and 30 the third renderer is
                    // picked. If none qualify, the result is null and the scan repeats on every
                    // read.
                    foreach (var i in roleCurrent.GetComponentsInChildren<SkinnedMeshRenderer>())
                        if (i.sharedMesh.blendShapeCount > 10)
                            skin_ = i;
                }

                return skin_;
            }
        }

        /// <summary>
        /// Null until InitCustomJson2Instance runs; after that it is never null, because both
        /// failure paths put an empty set in its place. IsDefaultCustom reads it without calling
        /// InitRoles first.
        /// </summary>
        public static BundleCustomRoleSet defaultCustomRoles;
        /// <summary>
        /// 读取默认角色数据
        /// </summary>
        public static void InitCustomJson2Instance()
        {
            try
            {
                // Reads the preset custom roles from a fixed path under FilePath.AssetsPath.
                var jsonStr = File.ReadAllText(FilePath.AssetsPath + "defaultRes/DefaultCustomRoleSet.json");
                defaultCustomRoles = JsonUtility.FromJson<BundleCustomRoleSet>(jsonStr);
                // A null result from FromJson is replaced with an empty set, so later code can
                // read .roles without a null check on the set.
                if (defaultCustomRoles ==null)
                {
                    defaultCustomRoles = new BundleCustomRoleSet();
                }
                // This call sits inside the try, so an exception here also replaces the roles that
                // were already parsed with an empty set.
                CheckCustomDefaultVersion();
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file or bad JSON, leaves an empty set and logs
                // the exception instead of throwing.
                defaultCustomRoles = new BundleCustomRoleSet();
                Debug.LogError(e.ToString());
            }
        }
        /// <summary>
        /// Upgrades each role whose version is below 2 in place: it fills the three fields added
        /// for version 2 and sets version to 2, so running it again changes nothing. Only the
        /// objects in memory are changed.
        /// </summary>
        static void CheckCustomDefaultVersion()
        {
            if (defaultCustomRoles.roles.Count > 0)
            {
                for (int i = 0; i < defaultCustomRoles.roles.Count; i++)
                {
                    var role = defaultCustomRoles.roles[i];
                    if (role.version < 2)
                    {
                        role.yachiColor = new Color(1,1,1,1);
                        role.zuiOutlineColor = new Color(0.36862746f, 0.22352941f, 0.22352941f, 1);
                        role.zuiOutlineWidth = 0.1f;
                        role.version = 2;
                    }
                }
            }
        }
        /// <summary>
        ///     初始化默认角色
        /// </summary>
        public static void InitRoles()
        {
            // defaultRoles.Add accepts whatever LoadAsset returns, so after the first call the
            // count is 5 and this block does not run again.
            if (defaultRoles.Count == 0)
            {
                AssetsManager.LoadAsset<Shader>("mtoon","MToon.shader");
                // Length of a 2D array counts every element: 5 rows × 2 columns = 10, and 10/2
                // gives the 5 rows.
                for (int i = 0; i < rolePaths.Length/2; i++)
                {
                    defaultRoles.Add(AssetsManager.LoadAsset<GameObject>(rolePaths[i,0],rolePaths[i,1]));
                }
                // The data lists loaded here (CustomRoleData.data, Live2DRoleData.data,
                // VRMRoleData.data, MMDActionData.data) are read directly by the Active,
                // ActiveTemp and PlayActionMMD methods.
                InitCustomJson2Instance();
                CustomRoleData.Json2Instance();
                Live2DRoleData.Json2Instance();
                VRMRoleData.Json2Instance();
                MMDActionData.Json2Instance();
            }
        }
        
        /// <summary>
        ///     将当前角色对象销毁
        /// </summary>
        static void DestroyCurRole()
        {
            // For a VRM role this destroys roleCurrent itself, because vrmContext.Root was
            // assigned to it.
            if (vrmContext != null)
            {
                vrmContext.DestroyRootAndResources();
                vrmContext = null;
            }

            // Unity's == reports an already destroyed object as null, so after the VRM path above
            // this branch is skipped. The field itself keeps its destroyed reference, and later
            // code relies on the same == or bool check.
            if (roleCurrent != null)
            {
                
                UnityEngine.Object.DestroyImmediate(roleCurrent);
            }

        }

        /// <summary>
        ///     清除所有模型数据，用于出入时，但不会将当前激活角色数据侵害
        /// </summary>
        public static void Clear()
        {
            // This does not save the camera position. ActiveTemp then restores the role backed up
            // by ActiveEditRole, if there is one.
            DestroyCurRole();
            // These are reset before ActiveTemp runs, so if there is no backup, the state ends as
            // Null with a null id.
            curIndex = null;
            roleTypeCurrent = RoleType.Null;
            // roleCurrent is already destroyed here, so SaveRolePlayerPos inside the Active method
            // that ActiveTemp calls returns without saving.
            ActiveTemp();
        }

        public static void SetRoleVisible(bool visible)
        {
            if (roleCurrent != null)
            {
                roleCurrent.SetActive(visible);
            }
        }

        /// <summary>
        ///     得到角色表情列表
        /// </summary>
        /// <returns></returns>
        public static List<string> getExpNames()
        {
            // Names come out in blend-shape index order, so position i matches the index that
            // setExp expects.
            if (skin)
            {
                var names = new List<string>();
                var mesh = skin.sharedMesh;
                if (mesh != null)
                {
                    for (int i = 0; i < mesh.blendShapeCount; i++)
                    {
                        names.Add(mesh.GetBlendShapeName(i));
                    }
                }

                return names;
            }

            return new List<string>();
        }

        /// <summary>
        ///     获取角色表情对应的blendshape控件的值
        /// </summary>
        /// <returns></returns>
        public static List<float> getExpValues()
        {
            if (skin)
            {
                var values = new List<float>();
                var mesh = skin.sharedMesh;
                if (mesh != null)
                {
                    for (int i = 0; i < mesh.blendShapeCount; i++)
                    {
                        // Weights are read from the renderer instance, while names come from its
                        // shared mesh; both use the same index.
                        values.Add(skin.GetBlendShapeWeight(i));
                    }
                }

                return values;
            }

            return new List<float>();
        }

        /// <summary>
        ///     设置角色表情
        /// </summary>
        /// <param name="index">表情对应下标</param>
        /// <param name="value">blendshape权重</param>
        public static void setExp(int index, float value)
        {
            if (skin)
            {
                skin.SetBlendShapeWeight(index, value);
            }
        }

        /// <summary>
        ///     激活默认角色
        /// </summary>
        /// <param name="index">下标</param>
        public static void ActiveDefault(int index)
        {
            // Indices 0 to defaultRoles.Count-1 pick a prefab, and the next
            // defaultCustomRoles.roles.Count indices pick a preset custom role.
            if (defaultRoles.Count == 0)
                InitRoles();
            //保存当前角色位置信息
            SaveRolePlayerPos();

            DestroyCurRole();
            //设置选项卡
            CurTabIndex = TabIndex.Tab_Default;
            if (index != -1 && index < defaultRoles.Count)
            {
                //实例化默认角色
                roleCurrent = UnityEngine.Object.Instantiate(defaultRoles[index]) as GameObject;
                //记录下标
                curIndex = index.ToString();
                //记录角色的名字
                roleName = defaultRoles[index].name;
                //记录角色类型
                roleTypeCurrent = RoleType.Default;

                // Runs after roleTypeCurrent is set to Default, because PlayAction3D only plays
                // for the Default and VRM types.
                PlayAction3D(0);
            }
            else if(index >= defaultRoles.Count && index < defaultRoles.Count + defaultCustomRoles.roles.Count)
            {
                // With 5 prefabs, index 6 gives customIndex 1, the second preset custom role.
                int customIndex = index - defaultRoles.Count;
                var role = defaultCustomRoles.roles[customIndex];
                
                GameObject roleObj = CustomRoleLoader.loadmodel(role, out var filepath);
                // The path is written before the null check, so it is reported even when loading
                // fails.
                MemoryMapper.WriteString(filepath);
                // On failure it returns before any of the state fields are written.
                if (roleObj == null)
                    return;
                // A wrapper object named after the role id becomes roleCurrent, and the loaded
                // model becomes its child; ParamApplyModel therefore searches children for
                // VirtualArchorHandler.
                roleCurrent = new GameObject(role.id);
                roleObj.transform.SetParent(roleCurrent.transform);
                //当前角色为自定义角色时，应用参数
                ParamApplyModel(role);

                //记录下标
                curIndex = defaultCustomRoles.roles[customIndex].id;
                //记录角色的名字
                roleName = defaultCustomRoles.roles[customIndex].name;
                //记录角色类型
                roleTypeCurrent = RoleType.Custom;
            }
        }
        /// <summary>
        /// ActiveTemp uses this to decide whether a backed-up custom id belongs to the preset set
        /// or to the user's own list.
        /// </summary>
        public static bool IsDefaultCustom(string id)
        {
            return !string.IsNullOrEmpty(id) && defaultCustomRoles.FindRole(id, out _);
        }
        /// <summary>
        /// Activates a preset custom role by id, the same way as the custom branch of
        /// ActiveDefault. An empty or unknown id leaves the Null state with curIndex and roleName
        /// set to "".
        /// </summary>
        public static void ActiveCustomDefault(string id)
        {
            if (defaultRoles.Count == 0)
                InitRoles();
            //保存当前角色位置信息
            SaveRolePlayerPos();

            DestroyCurRole();
            //设置选项卡
            CurTabIndex = TabIndex.Tab_Default;
            if (!string.IsNullOrEmpty(id) && defaultCustomRoles.FindRole(id, out var role))
            {

                GameObject roleObj = CustomRoleLoader.loadmodel(role, out var filepath);
                MemoryMapper.WriteString(filepath);
                if (roleObj == null)
                    return;
                roleCurrent = new GameObject(role.id);
                roleObj.transform.SetParent(roleCurrent.transform);
                //当前角色为自定义角色时，应用参数
                ParamApplyModel(role);

                //记录下标
                curIndex = id;
                //记录角色的名字
                roleName = role.name;
                //记录角色类型
                roleTypeCurrent = RoleType.Custom;
            }
            else
            {
                //记录下标
                curIndex = "";
                //记录角色的名字
                roleName = "";
                //记录角色类型
                roleTypeCurrent = RoleType.Null;
            }
        }

        /// <summary>
        ///     激活编辑角色
        /// </summary>
        public static void ActiveEditRole()
        {
            // Always shows prefab 0 and does not call SaveRolePlayerPos. A second call before
            // ActiveTemp overwrites the backup with this role's own Default/"0" values.
            if (defaultRoles.Count == 0)
                InitRoles();
            DestroyCurRole();

            roleCurrent = UnityEngine.Object.Instantiate(defaultRoles[0]) as GameObject;
            //备份当前角色数据，进入装扮前调用
            tempType = roleTypeCurrent;
            tempIndex = curIndex;

            curIndex = "0";
            roleTypeCurrent = RoleType.Default;
        }

        /// <summary>
        ///     激活当前用来编辑的角色，退出装扮，测试用，或离开
        /// </summary>
        public static void ActiveTemp()
        {
            // Custom roles are looked up again by id. An id that no longer exists gives FindIndex
            // -1, which the Active methods turn into an empty Null state.
            if (tempType != RoleType.Null && !string.IsNullOrEmpty(tempIndex))
            {
                // A Default backup holds a numeric string; if it does not parse, no branch runs
                // and the backup is just cleared.
                if (tempType == RoleType.Default && int.TryParse(tempIndex, out var index))
                {
                    ActiveDefault(index);
                }
                else if (tempType == RoleType.Custom)
                {
                    // The preset set is checked first; otherwise the id is looked up in the user's
                    // list, and an id that is not there reaches ActiveCustom as -1.
                    if (IsDefaultCustom(tempIndex)) ActiveCustomDefault(tempIndex); else ActiveCustom(CustomRoleData.data.roles.FindIndex(f => f.id == tempIndex));
                }
                else if (tempType == RoleType.Live2D)
                {
                    ActiveLive2D(Live2DRoleData.data.roles.FindIndex(f => f.id == tempIndex));
                }
                else if (tempType == RoleType.VRM || tempType == RoleType.MMD)
                {
                    // VRM and MMD roles share VRMRoleData, and the flag picks the loader.
                    ActiveVRM(VRMRoleData.data.roles.FindIndex(f => f.id == tempIndex), tempType == RoleType.MMD);
                }
            }

            // The backup is cleared whether or not a role was restored, so a second ActiveTemp
            // does nothing.
            tempType = RoleType.Null;
            tempIndex = null;
            
        }

        /// <summary>
        ///     激活自定义角色
        /// </summary>
        /// <param name="index">角色下标</param>
        public static void ActiveCustom(int index)
        {
            if (defaultRoles.Count == 0)
                InitRoles();
            //角色信息存档
            SaveRolePlayerPos();

            DestroyCurRole();
            //设置选项卡
            CurTabIndex = TabIndex.Tab_Custom;
            // Valid indices run from 0 to CustomRoleData.data.roles.Count-1; -1 means not found
            // and gives the Null state.
            if (index != -1 && index < CustomRoleData.data.roles.Count)
            {
                // Same build steps as ActiveCustom(string) below, but the role is chosen by its
                // position in the user's list.
                var role = CustomRoleData.data.roles[index];
                
                GameObject roleObj =CustomRoleLoader.loadmodel(role, out var filepath);
                MemoryMapper.WriteString(filepath);
                if (roleObj== null)
                    return;
                roleCurrent = new GameObject(role.id);
                roleObj.transform.SetParent(roleCurrent.transform);
                //当前角色为自定义角色时，应用参数
                ParamApplyModel(role);

                //记录下标
                curIndex = CustomRoleData.data.roles[index].id;
                //记录角色的名字
                roleName = CustomRoleData.data.roles[index].name;
                //记录角色类型
                roleTypeCurrent = RoleType.Custom;
            }
            else
            {
                //记录下标
                curIndex = "";
                //记录角色的名字
                roleName = "";
                //记录角色类型
                roleTypeCurrent = RoleType.Null;
            }
        }
        
        /// <summary>
        ///     根据角色ID激活自定义角色
        /// </summary>
        public static void ActiveCustom(string id)
        {
            if (defaultRoles.Count == 0)
                InitRoles();
            //角色信息存档
            SaveRolePlayerPos();

            DestroyCurRole();
            //设置选项卡
            CurTabIndex = TabIndex.Tab_Custom;
            // Looks the id up in the user's custom list only; preset custom roles go through
            // ActiveCustomDefault.
            if (!string.IsNullOrEmpty(id) && CustomRoleData.data.FindRole(id, out var role))
            {
                
                GameObject roleObj= CustomRoleLoader.loadmodel(role, out var filepath);
                MemoryMapper.WriteString(filepath);
                if (roleObj == null)
                    return;
                roleCurrent = new GameObject(role.id);
                roleObj.transform.SetParent(roleCurrent.transform);
                //当前角色为自定义角色时，应用参数
                ParamApplyModel(role);

                //记录下标
                curIndex = id;
                //记录角色的名字
                roleName = role.name;
                //记录角色类型
                roleTypeCurrent = RoleType.Custom;
            }
            else
            {
                //记录下标
                curIndex = "";
                //记录角色的名字
                roleName = "";
                //记录角色类型
                roleTypeCurrent = RoleType.Null;
            }
        }

        /// <summary>
        ///     自定义角色应用参数
        /// </summary>
        /// <param name="customRole"></param>
        public static void ParamApplyModel(CustomRole customRole)
        {
            //如果对象下参数列表为空，则应用默认参数，并把默认参数添加到参数字典
            if (customRole.modelParams == null || customRole.modelParams.Count == 0)
            {
                // If modelParams is null, the ?.Add below is skipped. curParam still names the
                // default entry, but the modelParams check further down then skips the shape
                // values, so only pupil and color fields are applied.
                var paramData = ParamData.Json2Instance_default();
                if (paramData != null)
                {
                    customRole.curParam = paramData.name;
                    customRole.modelParams?.Add(paramData);
                }
            }

            // Expects roleCurrent to be the new role already; the Active methods call this after
            // building it and before setting roleTypeCurrent, so type-change handlers see the
            // values already applied.
            if (roleCurrent != null)
            {
                VirtualArchorHandler va = roleCurrent.GetComponentInChildren<VirtualArchorHandler>();
                if (va)
                {
                    // The pupil flag comes from the shared isPupilMove, not from the role, so the
                    // choice made in SetPupilMove carries over to every role loaded later.
                    va.pupil_could_move = isPupilMove;
                    va.outlineColor = customRole.skinColor;
                    va.outlineWidth = customRole.skinWidth;
                    va.mouthColor = customRole.mouthColor;
                    va.yachiColor = customRole.yachiColor;
                    va.zuiOutlineWidth = customRole.zuiOutlineWidth;
                    va.zuiOutlineColor = customRole.zuiOutlineColor;
                    if (customRole.modelParams != null)
                    {
                        // Picks the first parameter set whose name equals curParam; if none
                        // matches, only the pupil and color fields are applied.
                        ModelParam param = customRole.modelParams.Find(f => f.name == customRole.curParam);
                        if (param != null)
                        {
                            va.shape = param.hair_1; 
                            va.velocity = param.hair_2; 
                            // mouth_1 is split by sign: -0.3 gives xiaozui 0.3 and dazui 0, 0.5
                            // gives xiaozui 0 and dazui 0.5, and 0 gives 0 for both.
                            va.xiaozui = param.mouth_1 < 0 ? -param.mouth_1 : 0; 
                            va.dazui = param.mouth_1 > 0 ? param.mouth_1 : 0; 
                            va.jawopen = param.jawopen;
                            va.degree = param.mouth_2; 
                            va.tgmoxingzhi = param.mouth_3; 
                            va.moxingzhi = param.mouth_4; 
                            // One rotateLR value drives both yaw fields, and one swingLR value
                            // drives both roll fields below.
                            va.yaw_zuocelian = param.rotateLR; 
                            va.yaw_youcelian = param.rotateLR;
                            va.roll_zuowaitou = param.swingLR; 
                            va.roll_youwaitou = param.swingLR; 
                          va.pitch_ditou = param.leanForward; 
                          va.picch_yangtou = param.leanBack;

                        }
                    }
                }
            }
            
        }
        
        /// <summary>
        ///     自定义角色应用参数
        /// </summary>
        /// <param name="param"></param>
        public static void ParamApplyModel(ModelParam param)
        {
            // Applies only the pupil flag and shape values, leaving the role's colors as they are;
            // a null param or a missing role does nothing.
            if (roleCurrent != null && param!=null)
            {
                VirtualArchorHandler va = roleCurrent.GetComponentInChildren<VirtualArchorHandler>();
                if (va)
                {
                    //瞳孔移动控制
                    
                    va.pupil_could_move = isPupilMove;
                    
                    va.shape = param.hair_1; 
                    va.velocity = param.hair_2; 
                    va.xiaozui = param.mouth_1 < 0 ? -param.mouth_1 : 0; 
                    va.dazui = param.mouth_1 > 0 ? param.mouth_1 : 0; 
                    va.jawopen = param.jawopen;
                    va.degree = param.mouth_2; 
                    va.tgmoxingzhi = param.mouth_3; 
                    va.moxingzhi = param.mouth_4; 
                    va.yaw_zuocelian = param.rotateLR; 
                    va.yaw_youcelian = param.rotateLR;
                    va.roll_zuowaitou = param.swingLR; 
                    va.roll_youwaitou = param.swingLR; 
                   va.pitch_ditou = param.leanForward; 
                   va.picch_yangtou = param.leanBack;

                }
            }
            
        }

        /// <summary>
        ///     设置瞳孔的移动控制
        /// </summary>
        /// <param name="value"></param>
        public static void SetPupilMove(bool value)
        {
            
            // Stored first so that later ParamApplyModel calls also pass the value to roles loaded
            // afterwards.
            isPupilMove = value;
            if (roleCurrent != null)
            {
                VirtualArchorHandler archor = roleCurrent.GetComponentInChildren<VirtualArchorHandler>();
                if (archor)
                {
                    archor.pupil_could_move = value;
                }
            }
        }

        /// <summary>
        ///     激活Live2D角色
        /// </summary>
        /// <param name="index">角色下标</param>
        public static void ActiveLive2D(int index)
        {
            if (defaultRoles.Count == 0)
                InitRoles();
            SaveRolePlayerPos();
            // Motion clips belong to the Live2D role being loaded, so the shared clip list is
            // emptied before any new clips are added.
            ActionManager.clips.Clear();
            DestroyCurRole();
            //激活角色格式
            CurTabIndex = TabIndex.Tab_Live2D;
            if (index != -1 && index < Live2DRoleData.data.roles.Count)
            {
                // The wrapper is named "Live2D", and the loaded model's transform becomes its
                // child.
                roleCurrent =new GameObject("Live2D");
                Live2DRoleLoader.release();
                var model=Live2DRoleLoader.loadModel( Live2DRoleData.data.roles[index].json);
        

                model.SetParent(roleCurrent.transform);

                //加载及播放动作

                if (Directory.Exists(Live2DRoleData.data.roles[index].motions))
                {
                  
                    // Every .json file under the motions folder, including subfolders, becomes one
                    // clip added in enumeration order; that position is the index PlayAction2D
                    // passes on. Every clip gets the same name.
                    foreach (var i in Directory.GetFiles(Live2DRoleData.data.roles[index].motions, "*.json",
                        SearchOption.AllDirectories))
                    {
                        var cma3JsonObj = CubismMotion3Json.LoadFrom(File.ReadAllText(i));
                        AnimationClip clip = cma3JsonObj.ToAnimationClip(true, false, true);
                        clip.name="lxq";
                      
                        ActionManager.clips.Add(clip);

                    }                  
                    // The Animation component is added only when the motions folder exists, so
                    // without it PlayAction2D finds no Animation.
                    model.gameObject.AddComponent<UnityEngine.Animation>();
                }
                
                // Expects the loaded model to carry a live2Ddrive component and hands it the
                // role's data.
                model.GetComponent<live2Ddrive>().live2DRole = Live2DRoleData.data.roles[index];

                live2DIndex = index;
                //记录下标
                curIndex = Live2DRoleData.data.roles[index].id;

                //记录角色的名字
                roleName = Live2DRoleData.data.roles[index].name;

                //记录角色类型
                roleTypeCurrent = RoleType.Live2D;
            }
            else
            {
                //记录下标
                curIndex = "";
                //记录角色类型
                roleTypeCurrent = RoleType.Null;
            }
        }

        public static void PlayAction2D(int index)
        {
            // roleCurrent is not null-checked here, so it must be set. Both components are
            // searched in children because the Live2D model sits under the wrapper.
            var ani = roleCurrent.GetComponentInChildren<UnityEngine.Animation>();

            var drive = roleCurrent.GetComponentInChildren<live2Ddrive>();

            ActionManager.playAction(ani, drive, index);
        }

        /// <summary>
        /// 激活VRM角色
        /// </summary>
        /// <param name="index"></param>
        /// <param name="isMMD"></param>
        public static void ActiveVRM(int index, bool isMMD)
        {
            if (defaultRoles.Count == 0)
                InitRoles();
            //角色信息存档
            SaveRolePlayerPos();

            DestroyCurRole();
            //设置选项卡
            CurTabIndex = TabIndex.Tab_VRM;
            if (index != -1 && index < VRMRoleData.data.roles.Count)
            {
                
                if (!isMMD)
                {
                    //实例化VRM角色
                    vrmContext = new VRMImporterContext();

                    //load from bytes
                    var bytes = File.ReadAllBytes(VRMRoleData.data.roles[index].vrm);
                    // The steps run in order: parse the GLB bytes, build the model, then show its
                    // meshes. Root is only usable after Load.
                    vrmContext.ParseGlb(bytes);
                    vrmContext.Load();
                    vrmContext.ShowMeshes();
                    vrmContext.EnableUpdateWhenOffscreen();
                    vrmContext.ShowMeshes();

                    // roleCurrent and vrmContext.Root are the same object from here on, which
                    // DestroyCurRole relies on.
                    roleCurrent = vrmContext.Root;

                    // Resets the root's local transform to the origin, unit scale and no rotation.
                    roleCurrent.transform.localPosition = new Vector3(0f, 0f, 0f);
                    roleCurrent.transform.localScale = Vector3.one;
                    roleCurrent.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                    // vrmDrive receives the role data; GetCurRoleHeight later reads the height
                    // from it.
                    roleCurrent.AddComponent<vrmDrive>();
                    roleCurrent.GetComponent<vrmDrive>().vrmRole = VRMRoleData.data.roles[index];

                    //记录下标
                    curIndex = VRMRoleData.data.roles[index].id;

                    //记录角色的名字
                    roleName = VRMRoleData.data.roles[index].name;

                    //记录角色类型
                    roleTypeCurrent = RoleType.VRM;

                    // Called after roleTypeCurrent becomes VRM, because PlayAction3D checks the
                    // type.
                    PlayAction3D(0);

                }
                else
                {
                    //MMD角色
                    roleCurrent = LibMMD.Unity3D.MmdGameObject.CreateGameObject("MmdGameObject");

                    // The MMD root is set to a fixed transform: one tenth scale, 0.1 units lower,
                    // turned 180 degrees around Y.
                    roleCurrent.transform.localScale = Vector3.one * 0.1f;
                    roleCurrent.transform.localPosition = new Vector3(0, -0.1f, 0);
                    roleCurrent.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    var mmdObj = roleCurrent.GetComponent<MmdGameObject>();
                    caceMMDGameObject = mmdObj;

                    // MMD roles store their model path in the same vrm field that VRM roles use.
                    mmdObj.LoadModel(VRMRoleData.data.roles[index].vrm);

                    mmdObj.InitAIDrive();
                    // ForceTrue turns on both self-shadow drawing and shadow casting through the
                    // config.
                    mmdObj.UpdateConfig(new MmdUnityConfig()
                    {
                        EnableDrawSelfShadow = MmdConfigSwitch.ForceTrue, EnableCastShadow = MmdConfigSwitch.ForceTrue
                    });
                    //播放
                    mmdObj.Playing = true;
                    
                    //记录下标
                    curIndex = VRMRoleData.data.roles[index].id;

                    //记录角色的名字
                    roleName = VRMRoleData.data.roles[index].name;

                    //记录角色类型
                    roleTypeCurrent = RoleType.MMD;
                }
            }
            else
            {
                //记录下标
                curIndex = "";
                //记录角色的名字
                roleName = "";
                //记录角色类型
                roleTypeCurrent = RoleType.Null;
            }
        }

        private static MmdGameObject caceMMDGameObject;
        /// <summary>
        /// 播放MMD Action
        /// </summary>
        /// <param name="index"></param>
        public static void PlayActionMMD(int index)
        {
            // Any failure, such as no role, a role without MmdGameObject, or an index outside
            // MMDActionData.data.actions, is caught and logged, and nothing else happens.
            try
            {
                roleCurrent.GetComponent<MmdGameObject>().LoadMotion(MMDActionData.data.actions[index].action);
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
        }

        public static void PlayAction3D(int index)
        {
            if (roleCurrent)
            {
                // Only Default and VRM roles are driven through an Animator; for other types this
                // does nothing.
                if (roleTypeCurrent == RoleType.Default || roleTypeCurrent == RoleType.VRM)
                {
                    var animator = roleCurrent.GetComponent<Animator>();

                    // With root motion off, the clip cannot move the role's root transform.
                    animator.applyRootMotion = false;

                    ActionManager.playAction(animator, index);
                }
            }
        }

        /// <summary>
        ///     停止播放动作
        /// </summary>
        public static void StopAction()
        {
            if (roleCurrent)
            {
                // MMD and Custom roles are not handled, so they keep playing.
                if (roleTypeCurrent == RoleType.Default || roleTypeCurrent == RoleType.VRM)
                {
                    var animator = roleCurrent.GetComponent<Animator>();
                    animator.applyRootMotion = false;
                    //播放空动作，相当于停止播放动作
                    ActionManager.playAction(animator, 0);
                }
                else if (roleTypeCurrent == RoleType.Live2D)
                {
                    var ani = roleCurrent.GetComponentInChildren<UnityEngine.Animation>();
                    var drive = roleCurrent.GetComponentInChildren<live2Ddrive>();

                    // -1 is the value passed for the Live2D stop, where the 3D case above passes
                    // 0.
                    ActionManager.playAction(ani, drive, -1);
                }
            }
        }

        /// <summary>
        ///     制作角色头像，备用
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        /// <param name="ortho"></param>
        /// <param name="orthoSize"></param>
        public static void genIcon(string path,Vector3 pos,Vector3 rot,bool ortho = true,float orthoSize = 5.0f)
        {
            // Renders the current scene from a temporary camera at pos and rot into a 512×512
            // render texture, writes it to path through LoadUtils.OutputRt, then destroys the
            // camera.
            GameObject shotCamera = new GameObject("iconCamera");
            Camera camera = shotCamera.AddComponent<Camera>();
            camera.transform.position = pos;
            camera.transform.eulerAngles = rot;
            camera.clearFlags = CameraClearFlags.SolidColor;
            //设置正交相机 
            camera.orthographic = ortho;
            camera.orthographicSize = orthoSize;
            // A perspective camera gets a 0.1 near plane; an orthographic one gets -2.7.
            camera.nearClipPlane= (ortho)?-2.7f:0.1f;
            camera.farClipPlane = 200;
            camera.rect = new Rect(0, 0, 1, 1);
            RenderTexture rt = RenderTexture.GetTemporary(512, 512);
            camera.targetTexture = rt;
            camera.Render();
            camera.Render();
            // The camera's target is cleared before the texture is written out and the camera
            // destroyed.
            camera.targetTexture = null;
            LoadUtils.OutputRt(rt, path);
            UnityEngine.Object.DestroyImmediate(shotCamera);
        }

        /// <summary>
        ///     获得当前角色对象
        /// </summary>
        /// <returns></returns>
        public static GameObject GetCurRole()
        {
            // Through Unity's == a destroyed role yields a plain null here, so callers can test
            // the result with an ordinary null check.
            if (roleCurrent != null)
                return roleCurrent;
            else
                return null;
        }

        /// <summary>
        ///     得到保存的玩家摄像机位置
        /// </summary>
        /// <param name="trans"></param>
        /// <returns></returns>
        public static bool GetCurRolePlayerTrans(out RoleTrans trans)
        {
            // When the method returns false, trans is a new, empty RoleTrans rather than null.
            trans = new RoleTrans();
            // Default roles are excluded here, matching SaveRolePlayerPos, which never stores a
            // pose for them.
            if (roleCurrent != null && roleTypeCurrent != RoleType.Default && !string.IsNullOrEmpty(curIndex))
            {
                // Entries are matched by the role id in curIndex, and the first match is returned.
                int index = RoleTransJson.data.roleTranss.FindIndex(f => f.id == curIndex);
                if (index != -1)
                {
                    trans = RoleTransJson.data.roleTranss[index];
                    return true;
                }
            }

            return false;
        }

        public static float GetCurRoleHeight()
        {
            if (roleCurrent == null)
                return 0;
            // Only components on the root object are searched. Default roles try vrmDrive, then
            // DefaultRoleDrive, then DefaultRoleDriveCustomBs, and the first one found wins.
            if (roleTypeCurrent == RoleType.Default)
            {
                vrmDrive vrmdrive = roleCurrent.GetComponent<vrmDrive>();
                if (vrmdrive != null)
                {
                    return vrmdrive.GetRoleHeight();
                }

                DefaultRoleDrive driveDefault = roleCurrent.GetComponent<DefaultRoleDrive>();
                if (driveDefault != null)
                {
                    return driveDefault.GetRoleHeight();
                }

                DefaultRoleDriveCustomBs driveDefaultCus = roleCurrent.GetComponent<DefaultRoleDriveCustomBs>();
                if (driveDefaultCus != null)
                {
                    return driveDefaultCus.GetRoleHeight();
                }
            }
            else if (roleTypeCurrent == RoleType.Custom)
            {
            }
            else if (roleTypeCurrent == RoleType.Live2D)
            {
                // A Live2D role returns 0 whether or not the drive is present.
                live2Ddrive l2d = roleCurrent.GetComponent<live2Ddrive>();
                if (l2d != null)
                {
                    return 0;
                }
            }
            else if (roleTypeCurrent == RoleType.VRM)
            {
                vrmDrive vrmdrive = roleCurrent.GetComponent<vrmDrive>();
                if (vrmdrive != null)
                {
                    return vrmdrive.GetRoleHeight();
                }
            }

            //MMD角色暂时无此方法
            return 0;
        }
        /// <summary>
        ///     保存玩家摄像机位置
        /// </summary>
        static void SaveRolePlayerPos()
        {
            // A missing or destroyed role, a Default role, or a null id means nothing is stored,
            // so this must run while the outgoing role still exists.
            if (roleCurrent == null || roleTypeCurrent == RoleType.Default || curIndex == null)
                return;
            
            int curItemIndex = RoleTransJson.data.roleTranss.FindIndex(f => f.id == curIndex );
            
            Camera cam = Camera.main;
            // With no main camera, nothing is saved, not even a new entry.
            if (cam == null)
                return;
            // An existing entry for the id is overwritten in place; otherwise AddItem creates a
            // new one. orthographicSize is stored even for a perspective camera.
            if (curItemIndex != -1)
            {
                RoleTransJson.data.roleTranss[curItemIndex].playerPos = cam.transform.position;
                RoleTransJson.data.roleTranss[curItemIndex].playerAng = cam.transform.eulerAngles;
                RoleTransJson.data.roleTranss[curItemIndex].playerSize = cam.orthographicSize;
            }
            else
            {
                var transform = cam.transform;
                RoleTransJson.data.AddItem(curIndex, transform.position, transform.eulerAngles, cam.orthographicSize);
            }
        }
    }
}
