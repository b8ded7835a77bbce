using System;

namespace CdMsg
{
    /// <summary>
    /// A call of Namespace.className.MethodName ("" = global namespace) with its arguments as strings,
    /// one FunParam per parameter in order; null parameters means no arguments.
    /// </summary>
    [Serializable]
    public class FunCall
    {
        public string Namespace;
        public string className;
        public string MethodName;
        public FunParam[] parameters;

        public override string ToString()
        {
            return (string.IsNullOrEmpty(Namespace) ? "" : Namespace + ".") + className + "." + MethodName;
        }
    }

    /// <summary>One argument: exactly one field is set, and its name gives the parameter's type.</summary>
    [Serializable]
    public class FunParam
    {
        public string IntValue;
        public string StringValue;
        public string FloatValue;
        public string BoolValue;
        public string Vector3Value;
    }
}
