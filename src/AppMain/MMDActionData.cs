/*
 * Keeps the imported MMD motions in one static MMDActionSet stored as MMDAction.json, falling back
 * to an empty set when the file is missing or unreadable. Each motion's .vmd and icon sit in a
 * folder named by its id.
 */
using System;
using System.Collections.Generic;

namespace AppMain
{
    /// <summary>The imported MMD motions (.vmd), newest first.</summary>
    public static class MMDActionData
    {
        const string FILE = "/MMDAction.json";

        public static MMDActionSet data;

        public static void Json2Instance()
        {
            data = JsonStore.Load<MMDActionSet>(FILE) ?? new MMDActionSet();
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }
    }

    [Serializable]
    public class MMDActionSet
    {
        public List<MMDAction> actions = new List<MMDAction>();

        public void AddItem(MMDAction action)
        {
            // Inserting at 0 shifts every earlier motion's index up by one; only the id stays
            // fixed.
            actions.Insert(0, action);
        }

        public void RemoveItem(int index)
        {
            actions.RemoveAt(index);
        }
    }

    [Serializable]
    public class MMDAction
    {
        public string id;
        public string name;

        public MMDAction(string name, string id)
        {
            this.name = name;
            this.id = id;
        }

        // Paths follow the current id, which callers replace after construction.
        public string dir => FilePath.DataPath + "/MMDAction/" + id;
        public string action => dir + "/action.vmd";
        public string icon => dir + "/icon.png";
    }
}
