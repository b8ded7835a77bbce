// PanelDefaultRoleView uses FunCall/FunParam/ProcessSender without a using of its own.
global using CdMsg;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace CdMsg
{
    /// <summary>
    /// Runs a FunCall (in the other program in split mode) and returns once the target has run. Replies travel through
    /// MemoryMapper, never through a return value.
    /// </summary>
    public class ProcessSender
    {
        /// <summary>
        /// The one shared sender; callers reach DoProcessCall through it.
        /// </summary>
        public static ProcessSender Instance { get; } = new ProcessSender();

        /// <summary>
        /// In split mode ProcessChannel.Call sends the call to the other program and blocks until
        /// its reply line comes back, running that program's incoming calls meanwhile; if the other
        /// program cannot be reached the call is logged and dropped. Otherwise Dispatch runs it
        /// here at once.
        /// </summary>
        public void DoProcessCall(FunCall call)
        {
            if (ProcessChannel.Split)
            {
                ProcessChannel.Call(call);
            }
            else
            {
                Dispatch(call);
            }
        }

        /// <summary>
        /// Resolves the call in this assembly and runs it here: static methods directly, instance
        /// methods on the live scene singleton. Failures are logged, not thrown.
        /// </summary>
        public static void Dispatch(FunCall call)
        {
            // A null or empty Namespace leaves className alone; Namespace "AppMain" with className
            // "AppMain" looks up "AppMain.AppMain".
            string typeName = string.IsNullOrEmpty(call.Namespace) ? call.className : call.Namespace + "." + call.className;
            // Only this assembly is searched; a name it lacks gives null and ends at the "no
            // method matches" log.
            Type type = typeof(ProcessSender).Assembly.GetType(typeName);
            FunParam[] args = call.parameters ?? new FunParam[0];
            MethodInfo method = null;
            object[] values = null;
            if (type != null)
            {
                // Exact parameter counts first, then methods that fill the rest with defaults.
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
                    .Where(m => m.Name == call.MethodName).OrderBy(m => m.GetParameters().Length != args.Length))
                {
                    // Ordering by the boolean puts false first, so overloads whose parameter count
                    // equals the argument count are tried before the rest; the first one Bind
                    // accepts wins.
                    values = Bind(m.GetParameters(), args);
                    if (values != null)
                    {
                        method = m;
                        break;
                    }
                }
            }
            if (method == null)
            {
                Debug.LogError("ProcessCall: no method matches " + call);
                return;
            }
            object target = null;
            if (!method.IsStatic)
            {
                // Instance methods need a target: a public static parameterless GetInstance on the
                // type is preferred, otherwise a live scene object of that type.
                MethodInfo getInstance = type.GetMethod("GetInstance", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                target = getInstance != null ? getInstance.Invoke(null, null) : UnityEngine.Object.FindObjectOfType(type);
                // The second test catches a destroyed Unity object, whose reference is not null
                // but compares equal to null through Unity's overloaded operator.
                if (target == null || target is UnityEngine.Object o && o == null)
                {
                    Debug.LogError("ProcessCall: no live instance for " + call);
                    return;
                }
            }
            try
            {
                method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                // As across processes, a failing target does not break the caller.
                Debug.LogError("ProcessCall " + call + ": " + e.InnerException);
            }
        }

        /// <summary>
        /// Returns one value per parameter, or null when the arguments cannot fill them: more
        /// arguments than parameters, a missing argument for a non-optional parameter, or a
        /// mismatch. Trailing optional parameters get their declared defaults, so two arguments
        /// bind to a three-parameter method whose third is optional.
        /// </summary>
        static object[] Bind(ParameterInfo[] ps, FunParam[] args)
        {
            if (args.Length > ps.Length)
            {
                return null;
            }
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                if (i >= args.Length)
                {
                    if (!ps[i].IsOptional)
                    {
                        return null;
                    }
                    values[i] = ps[i].DefaultValue;
                    continue;
                }
                FunParam a = args[i];
                Type t = ps[i].ParameterType;
                try
                {
                    // Each argument must carry the field matching the parameter's exact type; one
                    // with only IntValue "3" binds to an int but not to a float or string.
                    // FloatValue "1,5" becomes "1.5" and parses to 1.5f in any culture; BoolValue
                    // " True " is trimmed and parsed case-insensitively; Vector3Value is JSON read
                    // by JsonUtility.
                    if (a.IntValue != null && t == typeof(int))
                        values[i] = int.Parse(a.IntValue, CultureInfo.InvariantCulture);
                    else if (a.StringValue != null && t == typeof(string))
                        values[i] = a.StringValue;
                    else if (a.FloatValue != null && t == typeof(float))
                        values[i] = float.Parse(a.FloatValue.Replace(',', '.'), CultureInfo.InvariantCulture);
                    else if (a.BoolValue != null && t == typeof(bool))
                        values[i] = bool.Parse(a.BoolValue.Trim());
                    else if (a.Vector3Value != null && t == typeof(Vector3))
                        values[i] = JsonUtility.FromJson<Vector3>(a.Vector3Value);
                    else
                        return null;
                }
                catch (Exception)
                {
                    // A parse error rejects this overload instead of throwing, so the next
                    // candidate is tried.
                    return null;
                }
            }
            return values;
        }
    }
}
