using System.Collections.Generic;
using UnityEngine;

// Loads assets by name from the asset bundles, each kept loaded after its first use. A bundle "<name>" is the
// file FilePath.AssetsPath + "bundles/<name>.bundle".
public static class AssetsManager
{
    static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

    public static T LoadAsset<T>(string bundle, string asset) where T : Object
    {
        if (!bundles.TryGetValue(bundle, out var ab) || !ab)
            bundles[bundle] = ab = AssetBundle.LoadFromFile(FilePath.AssetsPath + "bundles/" + bundle + ".bundle");
        if (!ab)
        {
            Debug.LogError("No asset bundle " + bundle);
            return null;
        }
        return ab.LoadAsset<T>(asset);
    }
}
