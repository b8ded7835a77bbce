using System;
using System.Collections.Generic;
using System.Linq;
using AppMain;
using CdMsg;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using PureMVC.Patterns;
using PureMVC.Interfaces;

public class PanelExpMappingView : MonoBehaviour
{
    public Button btnExit;
    public Button btnClear;
    public Button btnSave;
    public Button btnAutoMap;
    public Transform mapperPanel;

    [HideInInspector]
    public bool completed = true;

    private string[] expArray;

    /// <summary>
    /// 运行时数据的映射信息，用于保存
    /// </summary>
    private RuntimeConfig configInfo = null;

    /// <summary>
    /// 模型路径，用于自适应退出时判断两次路径是否一致
    /// </summary>
    private string modelPath = null;

    /// <summary>
    /// 映射模板列表
    /// </summary>
    private List<ExpMapperObj> mappers = new List<ExpMapperObj>();

    #region Unity Lifecycle

    void OnEnable()
    {
        Init();
    }

    void Start()
    {
        btnExit.onClick.AddListener(() => { OnBtnExitClick(false); });
        btnClear.onClick.AddListener(OnBtnClearClick);
        btnSave.onClick.AddListener(OnBtnSaveClick);
        btnAutoMap.onClick.AddListener(OnBtnAutoMapClick);
    }

    #endregion

    #region UI Action

    /// <summary>
    /// 左侧面板切换时的退出
    /// </summary>
    /// <param name="isSwitch">true=切换，false=按钮退出</param>
    public void OnBtnExitClick(bool isSwitch)
    {
        if (isSwitch)
        {
            messageBox_manager.getDoubleButton("取消匹配", "需要先结束本次编辑才能使用其他功能哦！", "继续编辑", "保存并退出", () =>
            {
                messageBox_manager.Close();
            }, () =>
            {
                messageBox_manager.Close();
                OnBtnSaveClick();
            });
        }
        else
        {
            messageBox_manager.getDoubleButton("取消匹配", "确定要退出表情匹配吗？", "确定", "继续匹配", () =>
            {
                messageBox_manager.Close();

                MappingExit();

            }, () => { messageBox_manager.Close(); });
        }
    }

    void MappingExit()
    {
        completed = true;

        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new[]
            {
                new FunParam { BoolValue = "true" }
            }
        });
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleExpManager",
            MethodName = "ExitExpMapping"
        });

        configInfo = null;
        modelPath = null;

        if (VRMRoleData.editingIndex != -1)
        {
            VRMRoleData.editingIndex = -1;

            Facade.Instance.SendNotification("show_role", true);
            Facade.Instance.SendNotification("show_VRMrole", true);
            Facade.Instance.SendNotification("set_left", 1);
            Facade.Instance.SendNotification("set_role", 3);
            Facade.Instance.SendNotification("show_ExpMapping", false);
        }
        else if (Live2DRoleData.editingIndex != -1)
        {
            Live2DRoleData.editingIndex = -1;
            
            Facade.Instance.SendNotification("show_role", true);
            Facade.Instance.SendNotification("show_live2Drole", true);
            Facade.Instance.SendNotification("set_left", 1);
            Facade.Instance.SendNotification("set_role", 2);
            Facade.Instance.SendNotification("show_ExpMapping", false);
        }
    }

    /// <summary>
    /// 清空匹配
    /// </summary>
    private void OnBtnClearClick()
    {
        messageBox_manager.getDoubleButton("清空确认", "是否清空已匹配内容？", "清空", "取消", () =>
        {
            messageBox_manager.Close();
            ClearMapping();
        }, () => { messageBox_manager.Close();});
    }

    void ClearMapping()
    {
        if (configInfo == null)
        {
            return;
        }

        for (int i = 0; i < mappers.Count; i++)
        {
            mappers[i].dpShape.value = 0;

            //提交修改
            if (i < configInfo.mapList.Count)
            {
                configInfo.mapList[i] = -1;
            }
            else
            {
                configInfo.expExpandList[i - configInfo.mapList.Count].map = -1;
            }
        }
    }

    /// <summary>
    /// 保存匹配
    /// </summary>
    private void OnBtnSaveClick()
    {
        completed = true;

        //退出编辑模式
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new[]
            {
                new FunParam { BoolValue = "true" }
            }
        });
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleExpManager",
            MethodName = "ExitExpMapping"
        });

        // 更新数据
        if (VRMRoleData.editingIndex != -1 && configInfo != null)
        {
            VRMRoleData.data.roles[VRMRoleData.editingIndex].runtimeConfigInfo = configInfo;
            VRMRoleData.Instance2Json();

            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "VRMRoleData",
                MethodName = "Json2Instance"
            });
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain", className = "RoleManager",
                MethodName = "ActiveVRM",
                parameters = new[]
                {
                    new FunParam { IntValue = VRMRoleData.editingIndex.ToString()},
                    new FunParam { BoolValue = "false" }
                }
            });
            VRMRoleData.editingIndex = -1;
        }
        else if (Live2DRoleData.editingIndex != -1 && configInfo != null)
        {
            Live2DRoleData.data.roles[Live2DRoleData.editingIndex].runtimeConfigInfo = configInfo;
            Live2DRoleData.Instance2Json();

            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "Live2DRoleData",
                MethodName = "Json2Instance"
            });
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveLive2D",
                parameters = new[]
                {
                    new FunParam { IntValue = Live2DRoleData.editingIndex.ToString()}
                }
            });

            Live2DRoleData.editingIndex = -1;
        }

        configInfo = null;
        modelPath = null;

        Facade.Instance.SendNotification("show_ExpMapping", false);
    }

    /// <summary>
    /// 自动匹配
    /// </summary>
    private void OnBtnAutoMapClick()
    {
        if (configInfo == null || string.IsNullOrEmpty(modelPath))
        {
            return;
        }

        //执行匹配
        if (VRMRoleData.editingIndex != -1)
        {
            VRMBSMapperUtility.AutoMapperAnimoji(configInfo, modelPath);
        }
        else if (Live2DRoleData.editingIndex != -1)
        {
            Live2DBSMapperUtility.AutoMapperAnimoji(configInfo, modelPath);
        }

        for (int i = 0; i < mappers.Count; i++)
        {
            var mapper = mappers[i];

            if (i < configInfo.mapList.Count)
            {
                mapper.dpShape.value = configInfo.mapList[i]+1;
            }
            else
            {
                mapper.dpShape.value = configInfo.expExpandList[i - configInfo.mapList.Count].map + 1;
            }
        }
    }

    #endregion

    /// <summary>
    /// 初始化数据
    /// </summary>
    void Init()
    {
        completed = false;

        if (VRMRoleData.editingIndex != -1)
        {
            VRMRole role = VRMRoleData.data.roles[VRMRoleData.editingIndex];

            if (role.runtimeConfigInfo == null || role.runtimeConfigInfo.bsInfo == null)
            {
                return;
            }
            
            configInfo = role.runtimeConfigInfo.Clone();
            modelPath = role.vrm;
        }
        else if (Live2DRoleData.editingIndex != -1)
        {
            Live2DRole role = Live2DRoleData.data.roles[Live2DRoleData.editingIndex];

            if (role.runtimeConfigInfo == null || role.runtimeConfigInfo.bsInfo == null)
            {
                return;
            }

            configInfo = role.runtimeConfigInfo.Clone();
            modelPath = role.json;
        }
        else
        {
            return;
        }

        InitMappers();

        var bs = configInfo.bsInfo;

        var dp = new Dropdown.OptionDataList();
        dp.options = bs.Select(f => { return new Dropdown.OptionData(f.bs_name); }).ToList();
        dp.options.Insert(0, new Dropdown.OptionData("Null"));

        for (int i = 0; i < mappers.Count; i++)
        {
            var mapper = mappers[i];
            mapper.dpShape.options = dp.options;
            
            if (i<configInfo.mapList.Count)
            {
                mapper.dpShape.value = configInfo.mapList[i] + 1;
            }
            else
            {
                mapper.dpShape.value = configInfo.expExpandList[i-configInfo.mapList.Count].map + 1;
            }
        }
    }

    /// <summary>
    /// 初始化表情
    /// </summary>
    void InitMappers()
    {
        InitNormalExpMapper();

        InitExpandExpMapper();
    }

    void InitNormalExpMapper()
    {
        if (expArray == null)
        {
#if UNITY_ANDROID

            InitExpArray1();

#else
            InitExpArray();
#endif

            if (expArray.Length > 0)
            {
                for (int i = 0; i < expArray.Length; i++)
                {
                    var templateObj = ExpMapperObj_manager.get();
                    templateObj.transform.SetParent(mapperPanel, false);
                    var mapper = templateObj.GetComponent<ExpMapperObj>();

                    mapper.textExp.text = expArray[i];
                    mappers.Add(mapper);

                    var index = i;

                    mapper.btnPlay1.onClick.AddListener
                    (() =>
                    {
                        ProcessSender.Instance.DoProcessCall(new FunCall
                        {
                            Namespace = "AppMain",
                            className = "RoleExpManager",
                            MethodName = "PlayExpDefault",
                            parameters = new[]
                            {
                                new FunParam
                                {
                                    IntValue = index.ToString()
                                }
                            }
                        });

                    }
                    );

                    mapper.btnPlay2.onClick.AddListener
                    (() =>
                    {

                        ProcessSender.Instance.DoProcessCall(new FunCall
                        {
                            Namespace = "AppMain",
                            className = "RoleExpManager",
                            MethodName = "PlayExpRole",
                            parameters = new[]
                            {
                                new FunParam
                                {
                                    IntValue = (mapper.dpShape.value-1).ToString()
                                }
                            }
                        });
                    }
                    );

                    mapper.dpShape.onValueChanged.AddListener
                    (
                        (selected) =>
                        {
                            if (configInfo != null)
                            {
                                configInfo.mapList[index] = selected-1;
                            }
                        }
                    );
                }
            }
        }
    }

    void InitExpandExpMapper()
    {
        if (mapperPanel.childCount > expArray.Length)
        {
            for (int i = mapperPanel.childCount - 1; i > expArray.Length - 1; i--)
            {
                Destroy(mapperPanel.GetChild(i).gameObject);
                mappers.RemoveAt(i);
            }
        }

        if (configInfo.expExpandList.Count > 0)
        {
            for (int i = 0; i < configInfo.expExpandList.Count; i++)
            {
                var templateObj = ExpMapperObj_manager.get();
                templateObj.transform.SetParent(mapperPanel, false);
                var mapper = templateObj.GetComponent<ExpMapperObj>();

                mapper.textExp.text = configInfo.expExpandList[i].name;
                mappers.Add(mapper);

                var index = i;

                mapper.btnPlay1.onClick.AddListener
                (() =>
                {
                    ProcessSender.Instance.DoProcessCall(new FunCall
                    {
                        Namespace = "AppMain",
                        className = "RoleExpManager",
                        MethodName = "PlayExpExpandDefault",
                        parameters = new[]
                        {
                            new FunParam
                            {
                                IntValue = index.ToString()
                            }
                        }
                    });

                }
                );

                mapper.btnPlay2.onClick.AddListener
                (() =>
                {

                    ProcessSender.Instance.DoProcessCall(new FunCall
                    {
                        Namespace = "AppMain",
                        className = "RoleExpManager",
                        MethodName = "PlayExpRole",
                        parameters = new[]
                        {
                            new FunParam
                            {
                                IntValue = (mapper.dpShape.value-1).ToString()
                            }
                        }
                    });
                }
                );

                mapper.dpShape.onValueChanged.AddListener
                (
                    (selected) =>
                    {
                        if (configInfo != null)
                        {
                            configInfo.expExpandList[index].map = selected - 1;
                        }
                    }
                );
            }
        }
    }

    void InitExpArray()
    {
        string path = FilePath.AssetsPath + "Others/Animoji.txt";

        expArray = TxtUtility.ReadTxtLine(path);

        for (int i = 0; i < expArray.Length; i++)
        {
            var item = expArray[i].Split(' ');

            if (item.Length >= 3)
            {
                expArray[i] = item[2];
            }
        }
    }

    void InitExpArray1()
    {
        string path = FilePath.AssetsPath + "Others/Animoji1.txt";

        expArray = TxtUtility.ReadTxtLine(path);

        for (int i = 0; i < expArray.Length; i++)
        {
            var item = expArray[i].Split('_');

            if (item.Length >= 2)
            {
                expArray[i] = item[1];
            }
        }
    }

}
