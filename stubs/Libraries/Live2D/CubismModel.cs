// Stand-in for Live2D Cubism Core's model and parameter components (Live2D.Cubism.Core).
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public class CubismModel : MonoBehaviour
    {
        public string MocPath;
        public string[] TexturePaths;
        public CubismParameter[] Parameters => GetComponentsInChildren<CubismParameter>(true);
    }

    public class CubismParameter : MonoBehaviour
    {
        public string Id;
        public float MinimumValue, MaximumValue, DefaultValue, Value;
    }

    public static class CubismModelExtensions
    {
        public static CubismModel FindCubismModel(this GameObject self, bool includeParents = false)
        {
            for (var t = self.transform; t != null; t = includeParents ? t.parent : null)
            {
                var m = t.GetComponent<CubismModel>();
                if (m != null) return m;
            }
            return null;
        }
    }
}
