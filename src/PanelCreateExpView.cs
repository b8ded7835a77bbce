/*
 * Lists the user's created expressions as toggle rows under group and turns clicks into
 * cross-process calls. OnEnable rebuilds the rows, and a left click selects a row, switches off
 * expression drive in the other process, then plays that index. Edit stores the chosen index in
 * ExpressionData.editingIndex before swapping to the editor.
 */
using AppMain;
using CdMsg;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

// The user's expressions (ExpressionData.createsExps): a click plays one; btnCreate and a row's hover Edit open the editor.
public class PanelCreateExpView : MonoBehaviour
{
    public Transform group;
    public ToggleGroup togglegroup;
    public Button btnCreate;

    void Start()
    {
        btnCreate.onClick.AddListener(() => Edit(-1));
    }

    // Rebuilt on every show, so what the editor saved is listed.
    void OnEnable()
    {
        // Destroyed immediately, so the old rows are gone before new ones are parented.
        for (int i = group.childCount - 1; i >= 0; i--)
            DestroyImmediate(group.GetChild(i).gameObject);
        var exps = ExpressionData.data.createsExps;
        for (int i = 0; i < exps.Count; i++)
        {
            // A per-iteration copy: lambdas capturing i would all see its final value, exps.Count.
            int k = i;
            GameObject row = CustomToggle_manager.get();
            row.name = exps[i].id;
            row.transform.SetParent(group, false);
            row.GetComponent<Toggle>().group = togglegroup;
            row.GetComponentInChildren<InputField>(true).text = exps[i].name;
            // A null texture leaves the row's default front image.
            Texture2D tex = LoadUtils.loadTexture(exps[i].icon, false);
            if (tex)
                row.transform.Find("front").GetComponent<Image>().sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            EventListener.Get(row).onLeftClick = e =>
            {
                row.GetComponent<Toggle>().isOn = true;
                // AIHandler shows manual values only while the expression drive is off.
                ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "", className = "AIHandler", MethodName = "SetExpDrive", parameters = new[] { new FunParam { BoolValue = "false" } } });
                ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "ExpressionManager", MethodName = "playCreateExp", parameters = new[] { new FunParam { IntValue = k.ToString() } } });
            };
            // Entry 0 is the fixed neutral expression.
            if (i == 0)
                continue;
            // Each mask is a child of its row, so it goes with the row on the next rebuild.
            GameObject hoverMask = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter, new HoverAction { action = () => Edit(k), type = ActionType.Edit });
            hoverMask.transform.SetParent(row.transform, false);
            hoverMask.SetActive(false);
            EventListener.Get(row).onEnter = e => hoverMask.SetActive(true);
            EventListener.Get(row).onExit = e => hoverMask.SetActive(false);
        }
    }

    void Edit(int index)
    {
        // -1, from btnCreate, means a new expression; a hover can never pass 0, since entry 0 gets
        // no mask.
        ExpressionData.editingIndex = index;
        Facade.Instance.SendNotification("show_createexp", false);
        Facade.Instance.SendNotification("show_editexp", true);
    }
}
