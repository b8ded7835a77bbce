/*
 * Keeps the user-made expressions in a static ExpressionSet that Json2Instance loads from a JSON
 * file through JsonStore and Instance2Json saves. An expression is a named list of ExpBss, each a
 * list of name and value pairs, and its icon lives in a folder named by its id. Json2Instance must
 * run before data is read, and ExpressionManager calls it when data is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AppMain
{
    public enum ExpressionType
    {
        Default,
        Create
    }

    /// <summary>The user-made expressions. Entry 0 is a fixed neutral one; new ones go in at 1.</summary>
    public static class ExpressionData
    {
        const string FILE = "/Expression.json";

        public static ExpressionSet data;
        // The expression being edited, -1 = a new one.
        public static int editingIndex = -1;

        public static void Json2Instance()
        {
            data = JsonStore.Load<ExpressionSet>(FILE) ?? new ExpressionSet();
            // When the loaded list is empty, whether the file was missing or held no entries, a
            // neutral entry is put first. Its single ExpBss holds no values, so playing it through
            // ExpressionManager only clears face 0.
            if (data.createsExps.Count == 0)
            {
                var neutral = new Expression { id = "default", name = "默认", type = ExpressionType.Default.ToString() };
                neutral.expbs.Add(new ExpBss(0));
                data.createsExps.Add(neutral);
            }
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }
    }

    [Serializable]
    public class ExpressionSet
    {
        public List<Expression> createsExps = new List<Expression>();
    }

    [Serializable]
    public class Expression
    {
        public string id = Guid.NewGuid().ToString();
        public string name;
        public string type;
        public float transTime;
        public List<ExpBss> expbs = new List<ExpBss>();

        public string resDir => FilePath.DataPath + "/Expression/" + id;
        public string icon => resDir + "/icon.png";

        public Expression Clone()
        {
            // The round trip through JsonUtility gives a deep copy that keeps the same id, so the
            // copy shares resDir and icon with its source.
            return JsonUtility.FromJson<Expression>(JsonUtility.ToJson(this));
        }
    }

    /// <summary>One face's channel values, one entry per editor slider.</summary>
    [Serializable]
    public class ExpBss
    {
        public List<ExpressionBs> bss = new List<ExpressionBs>();

        public ExpBss(int count)
        {
            // Fills the list with count blank entries, each with an empty name and value 0.
            for (int i = 0; i < count; i++)
            {
                bss.Add(new ExpressionBs("", 0));
            }
        }
    }

    [Serializable]
    public class ExpressionBs
    {
        public string name;
        public float value;

        public ExpressionBs(string name, float value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
