/*
 * Drives an expression editor panel. On each enable it takes the edit role out of live driving,
 * resets its face, and loads into one slider per line of Animoji.txt either a blank expression or
 * a clone of the stored one at ExpressionData.editingIndex. Slider moves are forwarded one channel
 * at a time through CdMsg.ProcessSender, and the isSetValue flag mutes that forwarding whenever
 * the code fills the sliders itself. Save and Save As copy the slider values into an expression,
 * write the list to JSON, have the other side reload it and render an icon, then restore driving,
 * clear the role and switch panels by PureMVC notifications. Exit undoes the same setup without
 * writing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using AppMain;
using PureMVC.Patterns;

public class PanelEditExpView : MonoBehaviour
{
    public Button btnExit;  //退出
    public Button btnReSet;  //重置
    public Button btnSave;  //保存
    public Button btnSaveAs;  //另存为
    public InputField inputName;  //表情名
    public InputField inputTime;  //过度时间
    public Button btnSnapShot;  //刷新

    public Toggle[] tgs;  //显示区域
    public Transform slidersPanel;  //滑动条容器

    public RectTransform contentRect; //设置滚动内容大小

    /// <summary>
    /// One slider per line of Animoji.txt, in file order; list index i is also channel i in
    /// expbs[0].bss and in the snapshot's expressions array. Filled once by InitExpPanels and kept
    /// across enables.
    /// </summary>
    List<SliderInputField> sliderInputs = new List<SliderInputField>();

    /// <summary>
    /// Working copy being edited: a new Expression or a Clone of the stored entry, so the stored
    /// list changes only when Save or Save As writes it back.
    /// </summary>
    private Expression curExp;

    //完成标识,只有在编辑面板完成（保存、另存、退出）操作后才为true
    [HideInInspector]
    public bool completed = true;

    List<SliderInputField> roleSliderInputs = new List<SliderInputField>();
    
    /// <summary>
    /// While true, slider change events are not forwarded to SetFaceExpression; set around every
    /// bulk SetValue so loading, resetting or snapshotting does not send one call per slider.
    /// </summary>
    private bool isSetValue = false;
    /// <summary>
    /// On the first activation OnEnable runs before Start, so Init builds the sliders before Start
    /// wires the buttons and toggles; later activations reload the expression each time the panel
    /// is shown.
    /// </summary>
    private void OnEnable()
    {
        Init();
    }
    
    void Start()
    {
        btnExit.onClick.AddListener(OnExitClick);
        btnSave.onClick.AddListener(OnSaveClick);
        btnSaveAs.onClick.AddListener(OnSaveAsClick);

        btnReSet.onClick.AddListener(OnReSetClick);
        btnSnapShot.onClick.AddListener(OnSnapShotClick);

        int i = 0;
        foreach (var tg in tgs)
        {
            // Per-iteration copy for the closure; capturing the shared counter i would give every
            // lambda its final value.
            int index = i++;
            tg.onValueChanged.AddListener((value) => SetSlidersEnabled(index, value));
        }
    }

    /// <summary>
    /// 设置显示block
    /// </summary>
    private void SetSlidersEnabled(int index, bool isOn)
    {
        // Only a toggle turning on acts; a toggle turning off changes nothing, so the visibility
        // set by the toggle that turns on stays.
        if (isOn)
        {
            // Toggles are told apart by GameObject name: "all" shows every slider, "else" shows
            // those matching none of eye, brow or mouth, and any other name shows sliders whose
            // lowercased name contains it, e.g. a toggle named "mouth" shows "MouthOpen". The
            // toggle name itself is not lowercased, so only a lower-case toggle name can match.
            if (tgs[index].name == "all")
            {
                for (int i = 0; i < sliderInputs.Count; i++)
                {
                    sliderInputs[i].gameObject.SetActive(true);
                }
            }
            else if (tgs[index].name == "else")
            {
                for (int i = 0; i < sliderInputs.Count; i++)
                {
                    string name = sliderInputs[i].name.ToLower();
                    sliderInputs[i].gameObject.SetActive(!name.Contains("eye") && !name.Contains("brow") && !name.Contains("mouth"));
                }
            }
            else
            {
                for (int i = 0; i < sliderInputs.Count; i++)
                {
                    sliderInputs[i].gameObject.SetActive(sliderInputs[i].name.ToLower().Contains(tgs[index].name));
                }
            }
        }
    }

    /// <summary>
    /// Runs every frame so the scroll content follows sliders being shown or hidden by the region
    /// toggles.
    /// </summary>
    private void Update()
    {
        SetContentSize();
    }

    private void SetContentSize()
    {
        // Height is zeroed first, then set to the sum of the shown child heights.
        contentRect.sizeDelta = new Vector2(contentRect.rect.width, 0f);

        float height = 0;
        // Only active children count; e.g. three shown children of height 40 and two hidden ones
        // give 120.
        for (int i = 0; i < contentRect.childCount; i++)
        {
            if (contentRect.GetChild(i).gameObject.activeSelf)
            {
                height += contentRect.GetChild(i).GetComponent<RectTransform>().rect.height;
            }
        }

        contentRect.sizeDelta = new Vector2(contentRect.rect.width, height);
    }

    /// <summary>
    /// Called from OnEnable; the three calls bring up the edit role, turn driving off with
    /// SetAllDrive(false) and reset its face, so the face starts from reset values before the
    /// sliders are applied.
    /// </summary>
    private void Init()
    {
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveEditRole"
        });
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = "false"
                }
            }
        });

        // 设置表情全部为初始值
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "ReSetFaceExpression",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    IntValue = "0"
                }
            }
        });

        // Marks an edit in progress until Save, Save As or the Exit confirmation sets it back to
        // true.
        completed = false;

        // Sliders are built only once; later enables reuse the existing ones.
        if (sliderInputs == null || sliderInputs.Count == 0)
        {
            InitExpPanels();
        }

        // editingIndex -1 means a new expression; any other value indexes
        // ExpressionData.data.createsExps.
        if (ExpressionData.editingIndex == -1)
        {
            curExp = new Expression
            {
                name = "未命名",
                type = ExpressionType.Create.ToString()
            };
            // The new expression gets one ExpBss sized to the slider count; the code reads and
            // writes only expbs[0].
            curExp.expbs.Add(new ExpBss(sliderInputs.Count));
            // Save As copies an existing entry, so it is offered only when editing.
            btnSaveAs.gameObject.SetActive(false);
        }
        else
        {
            curExp = ExpressionData.data.createsExps[ExpressionData.editingIndex].Clone();
           
            btnSaveAs.gameObject.SetActive(true);
            
            // Plays the stored expression at editingIndex on the role.
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
            {
                Namespace = "AppMain",
                className = "ExpressionManager",
                MethodName = "playCreateExp" ,
                parameters = new CdMsg.FunParam[]
                {
                    new CdMsg.FunParam
                    {
                        IntValue = ExpressionData.editingIndex.ToString()
                    }
                }
            });
        }

        // 显示名称
        inputName.text = curExp.name;
        inputTime.text = curExp.transTime.ToString();

        // 设值前,先屏蔽事件
        if (sliderInputs != null && sliderInputs.Count > 0)
        {
            isSetValue = true;

            for (int i = 0; i < sliderInputs.Count; i++)
            {
                // Stored data may hold fewer channels than there are sliders, or null entries;
                // those sliders show 0. E.g. 40 stored channels and 52 sliders leave sliders 40 to
                // 51 at 0.
                if (curExp.expbs[0].bss.Count > i && curExp.expbs[0].bss[i] != null)
                {
                    sliderInputs[i].SetValue(curExp.expbs[0].bss[i].value);
                }
                else // old data
                {
                    sliderInputs[i].SetValue(0);
                }
            }

            isSetValue = false;
        }
    }

    /// <summary>
    /// 初始化一些动态ui
    /// </summary>
    private void InitExpPanels()
    {
        string[][] array = InitExpArray();
        if (array != null && array.Length > 0)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // Each line gives one slider: field [1] becomes the GameObject name, which the
                // region toggles filter on and Save stores as the channel name, and field [2] the
                // visible title; each line needs at least three space-separated fields.
                GameObject sliderObj = UILoadManager.get("SliderInputField");
                sliderObj.transform.SetParent(slidersPanel, false);
                sliderObj.name = array[i][1];

                SliderInputField sliderInput = sliderObj.GetComponent<SliderInputField>();
                sliderInput.title.text = array[i][2];
                sliderInput.slider.onValueChanged.AddListener((value) =>
                {
                    // The channel index sent is the slider's position among slidersPanel's
                    // children, which equals its list index only while the panel holds just these
                    // sliders in load order.
                    if (!isSetValue) OnValueChanged(sliderObj.transform.GetSiblingIndex(), sliderInput.GetValue());
                });
                // Every channel is limited to 0..1.
                sliderInput.min = 0;
                sliderInput.max = 1;
                sliderInputs.Add(sliderInput);
            }
        }
    }

    /// <summary>
    /// 读取表情占位符数据
    /// </summary>
    private string[][] InitExpArray()
    {
        string[] strs = TxtUtility.ReadTxtLine(FilePath.AssetsPath + "Others/Animoji.txt");
        
        string[][] result = new string[strs.Length][];
        for (int i = 0; i < strs.Length; i++)
        {
            // Lines are split on single spaces, so two spaces in a row give an empty field and
            // shift the later ones.
            string[] array = strs[i].Split(' ');
            result[i] = array;
        }

        return result;
    }

    private void OnValueChanged(int index, float value)
    {
        // Sends one channel to the face: a first argument 0 (the same value passed to
        // ReSetFaceExpression), the channel index, and the value as text.
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetFaceExpression",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    IntValue = "0"
                },
                new CdMsg.FunParam
                {
                    IntValue = index.ToString()
                },
                new CdMsg.FunParam
                {
                    FloatValue = value.ToString()
                }
            }
        });
    }

    public void OnExitClick()
    {
        // The branches differ only in wording; confirming runs CreateCancel, and the second button
        // just closes the box and keeps editing.
        if (ExpressionData.editingIndex == -1)
        {
            messageBox_manager.getDoubleButton("取消创建", "确定要取消创建表情吗？", "确定", "继续创建", () =>
            {
                CreateCancel();
                messageBox_manager.Close();

            }, messageBox_manager.Close);
        }
        else
        {
            messageBox_manager.getDoubleButton("取消编辑", "表情未保存，确定返回？", "确定", "取消", () =>
            {
                CreateCancel();
                messageBox_manager.Close();

            }, messageBox_manager.Close);
        }
    }

    /// <summary>
    /// Undoes what Init set up: driving back on, role cleared, editingIndex reset and panels
    /// switched back. curExp is dropped, and the stored list is untouched because Init worked on a
    /// clone.
    /// </summary>
    private void CreateCancel()
    {
        
            // 恢复角色表情为初始值
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = "true"
                }
            }
        });
            
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "Clear"
        });

        completed = true;
        AppMain.ExpressionData.editingIndex = -1;

        Facade.Instance.SendNotification("set_left", 5);
        Facade.Instance.SendNotification("show_expression", true);
        Facade.Instance.SendNotification("show_createexp", true);
        Facade.Instance.SendNotification("show_editexp", false);
    }

    private void OnSaveClick()
    {
        // A new expression saves at once; editing asks first, because saving replaces the stored
        // entry.
        if (ExpressionData.editingIndex == -1)
        {
            Save();
        }
        else
        {
            messageBox_manager.getDoubleButton("保存确认",
                ExpressionData.editingIndex == -1 ? "确认保存表情？" : "确定保存新表情，替换掉原表情？", "保存", "取消", () =>
                {
                    messageBox_manager.Close();
                    Save();
                }, () => { messageBox_manager.Close(); });
        }
    }

    private void Save()
    {
        completed = true;

        curExp.name = inputName.text;
        // Unparsable transition time becomes 0, e.g. "1.5" gives 1.5 and "abc" gives 0.
        curExp.transTime = float.TryParse(inputTime.text, out float f) ? f : 0;
        for (int i = 0; i < sliderInputs.Count; i++)
        {
            // Stored data with fewer channels than there are sliders gets the channels it lacks
            // added.
            if (i < curExp.expbs[0].bss.Count)
            {
                curExp.expbs[0].bss[i] = new ExpressionBs(sliderInputs[i].name, sliderInputs[i].GetValue());
            }
            else
            {
                curExp.expbs[0].bss.Add(new ExpressionBs(sliderInputs[i].name, sliderInputs[i].GetValue()));
            }
        }

        if (ExpressionData.editingIndex == -1)
        {
            // New expressions go in at position 1, after whatever sits at position 0, not at the
            // end.
            ExpressionData.data.createsExps.Insert(1, curExp);
        }
        else
        {
            // Editing replaces the entry in place, then resets editingIndex so the next enable
            // starts a new expression unless it is set again.
            ExpressionData.data.createsExps[ExpressionData.editingIndex] = curExp;
            ExpressionData.editingIndex = -1;
        }

        // Writes the list to JSON here, then has the other process reload it through Json2Instance
        // so both sides hold the same list.
        ExpressionData.Instance2Json();

        // 重载创建表情
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "ExpressionData",
            MethodName = "Json2Instance",

        });
        
        // The resource folder is created before genIcon is called with curExp.icon.
        if (!Directory.Exists(curExp.resDir))
        {
            Directory.CreateDirectory(curExp.resDir);
        }

        // genIcon gets the icon path, two vectors sent as JSON, a flag and 0.14; Save As sends the
        // same values.
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "genIcon",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    StringValue = curExp.icon,
                },
                new CdMsg.FunParam
                {
                    Vector3Value = JsonUtility.ToJson(new Vector3(0f, 1.75f, 1f)),
                },
                new CdMsg.FunParam
                {
                    Vector3Value = JsonUtility.ToJson(new Vector3(0f, -180, 0)),
                },
                new CdMsg.FunParam
                {
                    BoolValue = "true",
                },
                new CdMsg.FunParam
                {
                    FloatValue  = "0.14",
                }
            }
           
        });
        
         // Driving is turned back on and the role cleared as in CreateCancel, but only the create
         // and edit panels are switched here.
         CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
         {
             Namespace = "",
             className = "AIHandler",
             MethodName = "SetAllDrive",
             parameters = new CdMsg.FunParam[]
             {
                 new CdMsg.FunParam
                 {
                     BoolValue = "true"
                 }
             }
         });
         
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "Clear"
        });

        Facade.Instance.SendNotification("show_createexp", true);
        Facade.Instance.SendNotification("show_editexp", false);
    }

    private void OnSaveAsClick()
    {
        completed = true;

        // Works on a second clone, so curExp and the stored entry at editingIndex stay unchanged;
        // the copy takes the panel's name, time and slider values.
        Expression cloneExp = curExp.Clone();
        cloneExp.name = inputName.text;
        cloneExp.transTime = float.TryParse(inputTime.text, out float f) ? f : 0;
        for (int i = 0; i < sliderInputs.Count; i++)
        {
            if (i < cloneExp.expbs[0].bss.Count)
            {
                cloneExp.expbs[0].bss[i] = new ExpressionBs(sliderInputs[i].name, sliderInputs[i].GetValue());
            }
            else
            {
                cloneExp.expbs[0].bss.Add(new ExpressionBs(sliderInputs[i].name, sliderInputs[i].GetValue()));
            }
        }

        AppMain.ExpressionData.editingIndex = -1;
        // The id gets "(1)" appended, e.g. "smile" becomes "smile(1)".
        cloneExp.id += "(1)";
        // Inserted at position 1 like a new expression; entries from position 1 on move down one
        // place but are otherwise kept.
        ExpressionData.data.createsExps.Insert(1, cloneExp);

        ExpressionData.Instance2Json();
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "ExpressionData",
            MethodName = "Json2Instance",
        });

        
        
        if (!Directory.Exists(cloneExp.resDir))
        {
            Directory.CreateDirectory(cloneExp.resDir);
        }

        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "genIcon",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    StringValue = cloneExp.icon,
                },
                new CdMsg.FunParam
                {
                    Vector3Value = JsonUtility.ToJson(new Vector3(0f, 1.75f, 1f)),
                },
                new CdMsg.FunParam
                {
                    Vector3Value = JsonUtility.ToJson(new Vector3(0f, -180, 0)),
                },
                new CdMsg.FunParam
                {
                    BoolValue = "true",
                },
                new CdMsg.FunParam
                {
                    FloatValue  = "0.14",
                }
            }
           
        });
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = "true"
                }
            }
        });
        
       
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "Clear"
        });

        Facade.Instance.SendNotification("show_createexp", true);
        Facade.Instance.SendNotification("show_editexp", false);
    }

    public void OnReSetClick()
    {
        // Nothing is reset until the user confirms; cancelling only closes the box.
        messageBox_manager.getDoubleButton("确认重制", "重制后将覆盖现有参数", "确定", "取消", OnClick_RestoreDefault_Yes, messageBox_manager.Close);
    }

    public void OnClick_RestoreDefault_Yes()
    {
        messageBox_manager.Close();

        // Zeroes both the working expression and every slider with forwarding muted, then resets
        // the face with one ReSetFaceExpression call instead of one SetFaceExpression per slider.
        isSetValue = true;

        for (int i = 0; i < curExp.expbs[0].bss.Count; i++)
        {
            curExp.expbs[0].bss[i].value = 0;
        }
        
        foreach (var iFaceInput in sliderInputs)
        {
            iFaceInput.SetValue(0);
        }

        isSetValue = false;

        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "ReSetFaceExpression",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    IntValue = "0"
                }
            }
        });
    }

    public void OnSnapShotClick()
    {
        // Asks the other process for the current face frame, then reads its reply as JSON from
        // MemoryMapper and clears it.
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "GetExpPreFrameAndPlay"
        });
        
        // 获得数据
        AIHandler.KsFaceInfo ksFaceInfo = 
            Newtonsoft.Json.JsonConvert.DeserializeObject<AIHandler.KsFaceInfo>(MemoryMapper.ReadString());
        MemoryMapper.StringClear();

        isSetValue = true;
        for (int i = 0; i < sliderInputs.Count; i++)
        {
            // expressions is read by slider index, so it needs at least one entry per slider;
            // values are rounded to five decimals, e.g. 0.1234567 becomes 0.12346. Only the
            // sliders change here; curExp takes the values when Save or Save As reads them.
            float value = (float)Math.Round(ksFaceInfo.expressions[i], 5);
            sliderInputs[i].SetValue(value);
        }
        isSetValue = false;
    }
}
