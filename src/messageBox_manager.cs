// The program's message boxes, built from Resources/uiprefab prefabs under the UI root.
using System;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class messageBox_manager
{
    // The open one- or two-button box; a new one replaces it, Close destroys it.
    static GameObject current;

    public static void getOneButton(string text, string btn, Action onClick)
    {
        // Opening with replaces true destroys the box held in current, so a one- or two-button box
        // replaces the one open before it.
        var box = Open("OneButtonBox", true);
        SetText(box, "textMsg", text);
        Wire(box, "btnOk", btn, onClick);
    }

    public static void getDoubleButton(string title, string text, string okText, string cancelText, Action onOk, Action onCancel)
    {
        var box = Open("DoubleButtonBox", true);
        SetText(box, "textTitle", title);
        SetText(box, "textMsg", text);
        Wire(box, "btnOk", okText, onOk);
        Wire(box, "btnCancel", cancelText, onCancel);
    }

    // The caller destroys this box and hides the window mask it shows.
    public static GameObject getUpload(string title, string subtitle, string hint, string msg, Action b1, Action b2)
    {
        // Passing false leaves current alone: the upload box neither closes the open box nor is
        // closed by Close.
        var box = Open("UploadBox", false);
        SetText(box, "textTitle", title);
        SetText(box, "textSubtitle", subtitle);
        SetText(box, "textHint", hint);
        SetText(box, "textMsg", msg);
        // Null labels keep the button texts the prefab already has.
        Wire(box, "btnModify", null, b1);
        Wire(box, "btnIgnore", null, b2);
        Facade.Instance.SendNotification("mask_window", true);
        return box;
    }

    public static void Close()
    {
        // Unity's bool test on current is false for a box already destroyed elsewhere, so repeated
        // calls only clear the field.
        if (current) Object.Destroy(current);
        current = null;
    }

    static GameObject Open(string prefab, bool replaces)
    {
        if (replaces) Close();
        // Parent choice: the UIRootMediator's view object, else the root of any Canvas in the
        // scene, else no parent.
        var root = Facade.Instance.RetrieveMediator("UIRootMediator")?.ViewComponent as GameObject;
        if (!root) root = Object.FindObjectOfType<Canvas>()?.transform.root.gameObject;
        var box = GameObjectUtility.Instance.CreateGameObject("uiprefab/" + prefab, root ? root.transform : null);
        if (replaces) current = box;
        return box;
    }

    static void SetText(GameObject box, string path, string text) => box.transform.Find(path).GetComponent<Text>().text = text;

    static void Wire(GameObject box, string path, string label, Action action)
    {
        if (label != null) SetText(box, path + "/Text", label);
        // The click only runs the action (a null action does nothing); the box stays until the
        // action or Close removes it.
        box.transform.Find(path).GetComponent<Button>().onClick.AddListener(() => action?.Invoke());
    }
}
