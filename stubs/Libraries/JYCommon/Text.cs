// Stand-in for the in-house JYCommon text helper.
namespace JYCommon.Utils
{
    public static class Text
    {
        public static string Format(string format, params object[] args) => string.Format(format, args);
    }
}
