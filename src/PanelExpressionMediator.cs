/*
 * Mediator for the expression panel. It loads expression data and registers sub-mediators for the
 * default, create and record panels. Its toggles work as three tabs, each sending show_defaultexp,
 * show_createexp or show_recordexp. On "show_expression" it shows or hides the panel, and
 * "set_exp" selects a tab by index.
 */
using System.Collections;
using System.Collections.Generic;
using AppMain;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

using CdMsg;

public class PanelExpressionMediator : Mediator
{
    public new const string NAME = "PanelExpressionMediator";
    bool isEditing = false;
    private PanelExpressionView View;
    int index_RightClick = 0;
    bool isRecording = true;

    private struct KsFaceInfo
    {
        public int track_id;
        public float[] expressions;
        public float[] miscs;
        public float[] extend_exps;
    }

    public PanelExpressionMediator(object viewComponent)
        : base(NAME, viewComponent)
    {

        View = ((GameObject)ViewComponent).GetComponent<PanelExpressionView>();

        // Loads the data in this process, then requests the same Json2Instance through
        // ProcessSender so both sides read it.
        ExpressionData.Json2Instance();

        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "ExpressionData",
            MethodName = "Json2Instance"
        });
        

        int i = 0;

        foreach (var item in View.tgs)
        {
            // Copies the counter for each toggle, so each closure keeps its own tab number (0, 1,
            // 2) rather than the shared i.
            var index = i++;
            item.onValueChanged.AddListener
            (
                (isOn) =>
                {
                    OnValueChanged(index, isOn);
                }
            );
        }

        // Default_Panel is searched with true and the other two with false. Each panel that is
        // found becomes the view of its own sub-mediator.
        GameObject panel_default = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Default_Panel", true);
        Facade.RegisterMediator(new PanelDefaultExpMediator(panel_default));

        GameObject panel_create = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Create_Panel", false);
        Facade.RegisterMediator(new PanelCreateExpMediator(panel_create));

        GameObject panel_record = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Record_Panel", false);
        Facade.RegisterMediator(new PanelRecordExpMediator(panel_record));
    }

    void OnValueChanged(int index, bool b)
    {
        // When a toggle turns on, only its own notification carries true; for example, index 1 on
        // sends false, true, false. A toggle turning off sends false to all three.
        SendNotification("show_defaultexp", (index == 0) & b);
        SendNotification("show_createexp", (index == 1) & b);
        SendNotification("show_recordexp", (index == 2) & b);
    }

    /// <summary>
    /// Stores the flag and, only when recording starts, turns expression driving back on; stopping
    /// sends nothing.
    /// </summary>
    void onRecord(bool record)
    {
        isRecording = record;
        if (isRecording)
        {
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetExpDrive",
                parameters = new[]
                {
                    new FunParam { BoolValue = "true" }
                }
            });
        }
    }

    /// <summary>
    /// Sets one face expression weight: the first argument is fixed at 0, index picks the
    /// expression, and the value is sent as a string.
    /// </summary>
    void OnValueChanged(int index, float value)
    {
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetFaceExpression",
            parameters = new[]
            {
                new FunParam { IntValue = "0" },
                new FunParam { IntValue = index.ToString() },
                new FunParam { FloatValue = value.ToString() }
            }
        });

    }

    
    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_expression":
                {
                    View.gameObject.SetActive((bool)notification.Body);

                    // On hide, expression driving is restored, and the first toggle that is on is
                    // reported again, so the sub-panels match the selected tab. The return ends
                    // the handler at that first match.
                    if (!(bool)notification.Body)
                    {
                        ProcessSender.Instance.DoProcessCall(new FunCall
                        {
                            Namespace = "",
                            className = "AIHandler",
                            MethodName = "SetExpDrive",
                            parameters = new[]
                            {
                                new FunParam { BoolValue = "true" }
                            }
                        });

                        //遍历view tg 开关，进来都是默认表情界面
                        int index = 0;
                        foreach (var item in View.tgs)
                        {
                            var i = index++;
                            if (item.isOn)
                            {
                                OnValueChanged(i, true);
                                return;
                            }
                        }
                    }
                }
                break;
            case "set_exp":
                {
                    // Body is a tab index. Turning that toggle on fires the listener added in the
                    // constructor when the value changes; an index outside tgs throws.
                    int exp_panel = (int)notification.Body;

                    View.tgs[exp_panel].isOn = true;
                }
                break;
        }
    }
    public override IList<string> ListNotificationInterests()
    {
        var result = new List<string>();
        result.Add("show_expression");
        result.Add("set_exp");
        return result;
    }
    public override void OnRegister()
    {
    }
    public override void OnRemove()
    {
    }
}
