// The console: the stand-in's screen, mouse and keyboard (PLAN.md "The console"), one command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Live2D.Cubism.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

class GameConsole
{
    /// <summary>
    /// Deadline on the caller's millisecond clock, set by the wait command. It starts at 0, so the
    /// console is not waiting until wait is used with a positive time.
    /// </summary>
    long waitUntil;

    public bool Waiting(long now) { return now < waitUntil; }

    /// <summary>
    /// Splits the line at its first space into a command word and a trimmed remainder, then
    /// dispatches on the word. A blank line does nothing, and bad input is reported through Error
    /// and dropped.
    /// </summary>
    public void Run(string line, long now)
    {
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "click": Pointer(rest, ConsolePointer.Click); break;
            case "rclick": Pointer(rest, go => ConsolePointer.Click(go, PointerEventData.InputButton.Right)); break;
            case "enter": Pointer(rest, ConsolePointer.Enter); break;
            case "exit": Pointer(rest, ConsolePointer.Exit); break;
            case "drag":
                // Only the first space separates the two paths, so the source path cannot hold a
                // space while the target path can. Each path that is not found prints its own
                // message.
                string[] two = rest.Split(' ', 2);
                GameObject source = Find(two[0]), target = two.Length > 1 ? Find(two[1].Trim()) : null;
                if (source != null && target != null) ConsolePointer.Drag(source, target);
                break;
            case "set":
                // The value is whatever follows the last space, so the path may hold spaces and
                // the value may not. With no space after the first character, nothing is looked up
                // and nothing is printed.
                int cut = rest.LastIndexOf(' ');
                GameObject go = cut > 0 ? Find(rest.Substring(0, cut)) : null;
                if (go != null && !ConsolePointer.Set(go, rest.Substring(cut + 1))) Error("nothing to set on " + rest.Substring(0, cut));
                break;
            case "key":
                // "ctrl+shift+s" gives three names, each parsed to a KeyCode ignoring case. Names
                // that fail to parse are reported, but they still go to Desktop.PressKeys as
                // typed, while Input gets only the parsed codes.
                string[] keys = rest.Split('+', StringSplitOptions.RemoveEmptyEntries);
                var codes = new List<KeyCode>();
                foreach (string k in keys)
                {
                    if (Enum.TryParse(k, true, out KeyCode code)) codes.Add(code);
                    else Error("no key " + k);
                }
                Input.SetHeld(codes);
                Desktop.PressKeys(keys);
                break;
            case "mouse":
                // "mouse 0 10 -5" gives button 0 with a move of 10, -5. An unparsable word becomes
                // NaN and fails the check, as do a count other than three and a button outside 0
                // to 2. A button such as 1.5 passes and is truncated to 1.
                float[] move = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
                if (move.Length != 3 || move.Any(float.IsNaN) || move[0] < 0 || move[0] > 2) { Error("mouse takes BUTTON (0, 1 or 2) DX DY"); break; }
                EventSystem.PointerOver = null;
                Input.SetMouse((int)move[0], move[1], move[2]);
                break;
            case "scroll":
                // Number yields NaN when parsing fails, and that NaN serves as the error signal
                // here.
                if (float.IsNaN(Number(rest))) Error("scroll takes steps");
                else Input.SetScroll(Number(rest));
                break;
            case "file": Desktop.NextOpenFile = rest; break;
            case "context": Context(rest); break;
            case "wait":
                // "wait 1.5" at now = 2000 sets the deadline to 3500. The seconds are cut to whole
                // milliseconds, and a negative value leaves the console not waiting.
                if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds)) waitUntil = now + (long)(seconds * 1000);
                else Error("wait takes seconds");
                break;
            case "tree":
                var sb = new StringBuilder();
                // With no path, every scene root is dumped. A path that is not found prints its
                // error followed by an empty tree.
                if (rest.Length == 0) foreach (GameObject root in Engine.Roots) Tree(root, 0, sb);
                else if (Find(rest) is GameObject top) Tree(top, 0, sb);
                Console.Out.Write(sb.ToString());
                break;
            case "quit": Application.Quit(); break;
            default: Error("unknown command " + words[0]); break;
        }
    }

    /// <summary>
    /// Formats with at most two decimals and no trailing zeros: 0.5 gives "0.5", 1.234 gives "1.23"
    /// and 2 gives "2".
    /// </summary>
    static string Number(float n) => n.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Parses with the invariant culture, so "1.5" reads the same under any locale; NaN marks text
    /// that is not a number.
    /// </summary>
    static float Number(string text) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN;

    /// <summary>
    /// activeInHierarchy is false when the object or any of its parents is inactive, so an object
    /// under a hidden panel is refused. The act's bool result is ignored.
    /// </summary>
    static void Pointer(string path, Func<GameObject, bool> act)
    {
        GameObject go = Find(path);
        if (go == null) return;
        if (!go.activeInHierarchy) { Error(path + " is not shown"); return; }
        act(go);
    }

    // The method of a component on PATH marked [ContextMenu(ITEM)], run as the inspector's menu does.
    static void Context(string rest)
    {
        // Candidates yields at most one object, so this body runs at most once. When the item is
        // not on that object, the search ends with an error instead of trying a shorter path.
        foreach (GameObject go in Candidates(rest, out string item))
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                // Searches public and non-public instance methods across every MonoBehaviour in
                // component order. The first method whose menu item matches exactly is invoked
                // with no arguments.
                foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var attr = m.GetCustomAttribute<ContextMenu>();
                    if (attr != null && attr.menuItem == item) { m.Invoke(mb, null); return; }
                }
            }
            Error("no context item " + item + " on the object");
            return;
        }
    }

    // "context PATH ITEM" where PATH and ITEM may both hold spaces: the longest PATH that names an object.
    static IEnumerable<GameObject> Candidates(string rest, out string item)
    {
        // Cuts run from the last space leftwards, so "Canvas/Panel Reset All" first tries path
        // "Canvas/Panel Reset" with item "All", then "Canvas/Panel" with "Reset All". Lookup is
        // used instead of Find so that the misses print nothing.
        for (int cut = rest.LastIndexOf(' '); cut > 0; cut = rest.LastIndexOf(' ', cut - 1))
        {
            GameObject go = Lookup(rest.Substring(0, cut));
            if (go != null) { item = rest.Substring(cut + 1); return new[] { go }; }
        }
        item = null;
        Error("no object in " + rest);
        return Array.Empty<GameObject>();
    }

    // Names from a scene root down; "name#k" is the k-th (from 0) of the children with that name.
    static GameObject Lookup(string path)
    {
        // The first name must equal a root's name exactly, with no "#k" allowed there. Null roots
        // are skipped, roots sharing that name are tried in turn, and the first whose whole path
        // resolves wins.
        string[] names = path.Split('/');
        foreach (GameObject root in Engine.Roots)
        {
            if (root == null || root.name != names[0]) continue;
            Transform t = root.transform;
            for (int i = 1; t != null && i < names.Length; i++) t = Child(t, names[i]);
            if (t != null) return t.gameObject;
        }
        return null;
    }

    static Transform Child(Transform parent, string name)
    {
        // "Item#2" returns the third child named "Item". A '#' at the start, or a suffix that is
        // not a number, leaves the name whole with k at 0, meaning the first match.
        int hash = name.LastIndexOf('#'), k = 0;
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out k)) name = name.Substring(0, hash);
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform c = parent.GetChild(i);
            // k counts down only on name matches, so children with other names do not use up the
            // index.
            if (c.name == name && k-- == 0) return c;
        }
        return null;
    }

    /// <summary>
    /// Wraps Lookup and prints a message on a miss, so callers only need to check for null.
    /// </summary>
    static GameObject Find(string path)
    {
        GameObject go = Lookup(path);
        if (go == null) Error("no object at " + path);
        return go;
    }

    /// <summary>
    /// Messages go to standard output with a "[Console]" prefix, the same stream as the tree
    /// output.
    /// </summary>
    static void Error(string message) { Console.Out.WriteLine("[Console] " + message); }

    static void Tree(GameObject go, int depth, StringBuilder sb)
    {
        // An inactive object is left out together with its whole subtree. Each level indents by
        // two spaces.
        if (!go.activeInHierarchy) return;
        sb.Append(' ', depth * 2).Append(go.name).Append(Shows(go)).Append('\n');
        for (int i = 0; i < go.transform.childCount; i++) Tree(go.transform.GetChild(i).gameObject, depth + 1, sb);
    }

    // What an object shows on screen.
    static string Shows(GameObject go)
    {
        var parts = new List<string>();
        // An object with an InputField reports only that field's text, and a Text component on the
        // same object is not listed.
        if (go.GetComponent<InputField>() is InputField input) parts.Add("input \"" + input.text + "\"");
        else if (go.GetComponent<Text>() is Text text) parts.Add("\"" + text.text + "\"");
        if (go.GetComponent<Toggle>() is Toggle toggle) parts.Add(toggle.isOn ? "on" : "off");
        if (go.GetComponent<Slider>() is Slider slider) parts.Add("value " + slider.value.ToString(CultureInfo.InvariantCulture));
        if (go.GetComponent<Dropdown>() is Dropdown dropdown)
            parts.Add("value " + dropdown.value + (dropdown.captionText != null ? " \"" + dropdown.captionText.text + "\"" : ""));
        if (go.GetComponent<Image>() is Image image && image.sprite != null) parts.Add("sprite " + image.sprite.name);
        if (go.GetComponent<RawImage>() is RawImage raw && raw.texture != null) parts.Add("texture " + raw.texture.width + "x" + raw.texture.height);
        // Outside the UI: where an object stands and how it is turned, when not at rest; a 2D camera's size; the
        // blend-shape weights that are not 0; a Live2D parameter's value that is not its default; the
        // clip an Animator plays and the motion an MMD model plays.
        if (!(go.transform is RectTransform))
        {
            // UI objects with a RectTransform skip position and rotation. Other objects list them
            // only when they differ from zero and identity.
            if (go.transform.localPosition != Vector3.zero) parts.Add("at " + go.transform.localPosition);
            if (go.transform.localRotation != Quaternion.identity) parts.Add("turn " + go.transform.localEulerAngles);
        }
        if (go.GetComponent<Camera>() is Camera cam && cam.orthographic) parts.Add("size " + Number(cam.orthographicSize));
        // Only blend shapes whose current weight is not 0 are listed, each as its name and weight.
        if (go.GetComponent<SkinnedMeshRenderer>() is SkinnedMeshRenderer skin && skin.sharedMesh)
            for (int i = 0; i < skin.sharedMesh.blendShapeCount; i++)
                if (skin.GetBlendShapeWeight(i) != 0) parts.Add(skin.sharedMesh.GetBlendShapeName(i) + " " + Number(skin.GetBlendShapeWeight(i)));
        if (go.GetComponent<CubismParameter>() is CubismParameter parameter && parameter.Value != parameter.DefaultValue) parts.Add("value " + Number(parameter.Value));
        if (go.GetComponent<Animator>() is Animator animator && animator.playingClip != null) parts.Add("playing " + animator.playingClip.name);
        // Matches only while Playing is true and MotionPath is a non-null string.
        if (go.GetComponent<LibMMD.Unity3D.MmdGameObject>() is { Playing: true, MotionPath: string motion }) parts.Add("playing " + motion);
        // Returns an empty string when there is nothing to show. Otherwise, a Text reading Start
        // on a Toggle that is on gives a space followed by ["Start", on].
        return parts.Count == 0 ? "" : " [" + string.Join(", ", parts) + "]";
    }
}
