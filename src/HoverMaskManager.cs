// The mask shown over a list row's icon while hovered, with one button per action.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum HoverLayout { BotoomCenter }
public enum ActionType { Delete, Edit, Animoji }

public class HoverAction
{
    public Action action;
    public ActionType type;
}

public static class HoverMaskManager
{
    // The prefab holds a button "btn<ActionType>" for each type; those not asked for are hidden.
    public static GameObject GetHoverMask(HoverLayout layout, params HoverAction[] actions)
    {
        var mask = UILoadManager.get("HoverMask");
        foreach (Transform b in mask.transform) b.gameObject.SetActive(false);
        var shown = new List<RectTransform>();
        float width = 0;
        foreach (var a in actions)
        {
            var b = (RectTransform)mask.transform.Find("btn" + a.type);
            b.gameObject.SetActive(true);
            var act = a.action;
            b.GetComponent<Button>().onClick.AddListener(() => act?.Invoke());
            shown.Add(b);
            width += b.sizeDelta.x;
        }
        if (layout == HoverLayout.BotoomCenter)
        {
            // Side by side, in the order given, centred on the bottom edge.
            float x = -width / 2;
            foreach (var b in shown)
            {
                b.anchorMin = b.anchorMax = new Vector2(0.5f, 0);
                b.pivot = new Vector2(0.5f, 0);
                b.anchoredPosition = new Vector2(x + b.sizeDelta.x / 2, 0);
                x += b.sizeDelta.x;
            }
        }
        return mask;
    }
}
