/*
 * Loads asset bundles from the streaming assets folder on demand, caches each by its lowercased
 * id, and also loads the dependencies listed in a manifest that the static constructor reads once.
 * LoadAsset and GetBundle both lowercase the id and defer to LoadBundle when the cache has no
 * entry. LoadAsset then takes the named asset out of the bundle and logs an error when either the
 * bundle or the asset comes back null.
 */
using UnityEngine;
using System.Collections.Generic;

public static class AssetBundleManager
{
    static AssetBundleManifest assetManifest;
    /// <summary>
    /// Keyed by lowercased bundle id. A bundle that failed to load is stored as null, so later
    /// lookups find the key and do not try the file again.
    /// </summary>
    private static Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();
    static AssetBundleManager()
	{
        var ab = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AssetBundles/Manifest");
        if (ab != null)
        {
            // Load asset manifest
            string[] assetNames = ab.GetAllAssetNames();
            // The first asset name in the manifest bundle is taken as the manifest. If that file
            // did not load, assetManifest stays null and dependency loading is skipped.
            assetManifest = ab.LoadAsset<AssetBundleManifest>(assetNames[0]);
        }
    }

    public static T LoadAsset<T>(string bundleId, string assetName) where T : Object {
        bundleId = bundleId.ToLower();

        AssetBundle ab;
        if (loadedBundles.TryGetValue(bundleId, out ab) && ab != null) {
            T asset = ab.LoadAsset<T>(assetName);
            if (asset == null) {
                Debug.LogError("Could not load asset " + bundleId + "." + assetName + ", asset not found");
            }
            return asset;
        }

        ab = LoadBundle(bundleId);
        if (ab == null) {
            Debug.LogError("Could not load asset " + bundleId + "." + assetName + ", bundle not found");
            return null;
        }

        T loadedAsset = ab.LoadAsset<T>(assetName);
        if (loadedAsset == null) {
            Debug.LogError("Could not load asset " + bundleId + "." + assetName + ", asset not found");
        }
        return loadedAsset;
    }

    public static AssetBundle GetBundle(string bundleId) {
        bundleId = bundleId.ToLower();
        AssetBundle ab = null;
        if (loadedBundles.TryGetValue(bundleId, out ab)) {
            return ab;
        }

        return LoadBundle(bundleId);
    }

    private static AssetBundle LoadBundle(string bundleId) {
        AssetBundle ab;
        if (loadedBundles.TryGetValue(bundleId, out ab)) {
            return ab;
        }


        float loadBundleStart = Time.realtimeSinceStartup;

        ab = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AssetBundles/" + bundleId);
        // The bundle is registered before its dependencies are walked, so a dependency chain that
        // leads back to this id stops at the ContainsKey check instead of recursing.
        loadedBundles.Add(bundleId, ab);

        float loadBundleEnd = Time.realtimeSinceStartup;

        if (ab != null) {
            UnityEngine.Debug.Log("Loaded bundle " + bundleId + ". Load time: " + (loadBundleEnd - loadBundleStart));
        } else {
            Debug.LogError("Could not load bundle " + bundleId);
        }

        if (assetManifest != null) {
            string[] dependencyBundles = assetManifest.GetAllDependencies(bundleId);
            foreach (var dependency in dependencyBundles) {
                if (!loadedBundles.ContainsKey(dependency)) {
                    LoadBundle(dependency);
                }
            }
        }

        return ab;
    }
}
