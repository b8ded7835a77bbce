/*
 * A MonoBehaviour that holds the action panel's UI references: a built-in toggle list, a separate
 * MMD list, a no-actions tip and a create button. It has helpers to clear either list and to
 * choose which one is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelActionView : MonoBehaviour
{
    public Transform group_;
    public ToggleGroup group;
    public GameObject noActionsObj;
    public Text noActionText;
    public ScrollRect scrollView;

    public GameObject mmdActions;

    public Transform mmdActionsGroupRoot;
    public ToggleGroup mmdActionsToggleGroup;
    public ScrollRect mmdActionsScrollView;

    public Button btnCreateNew;

    /// <summary>
    /// DestroyImmediate removes the toggles at once rather than at the end of the frame, so a
    /// rebuild in the same frame starts from an empty group. The default GetComponentsInChildren
    /// skips inactive objects, so inactive toggles are left behind.
    /// </summary>
    public void RemoveTogglesInPanelCustom()
    {
        Toggle[] toggles = group_.GetComponentsInChildren<Toggle>();
        foreach (Toggle t in toggles)
        {
            GameObject.DestroyImmediate(t.gameObject);
        }
    }
    public void RemoveMMDActionToggles()
    {
        Toggle[] toggles = mmdActionsGroupRoot.GetComponentsInChildren<Toggle>();
        foreach (Toggle t in toggles)
        {
            GameObject.DestroyImmediate(t.gameObject);
        }
    }

    /// <summary>
    /// Always hides the MMD list; with isHave false it also shows the tip text in place of the
    /// list.
    /// </summary>
    public void SetIsHaveActions(bool isHave, string tips = "")
    {
        noActionsObj.SetActive(!isHave);
        scrollView.gameObject.SetActive(isHave);
        mmdActions.SetActive(false);
        if (!isHave)
        {
            noActionText.text = tips;
        }
    }

    public void SetMMDActions()
    {
        mmdActions.SetActive(true);
        noActionsObj.SetActive(false);
        scrollView.gameObject.SetActive(false);
    }
}
