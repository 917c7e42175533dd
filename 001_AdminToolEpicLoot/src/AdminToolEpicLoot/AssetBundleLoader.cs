using System.IO;
using UnityEngine;

namespace AdminToolEpicLoot
{
    /// <summary>
    /// Loads the part's asset bundle, which ships inside this DLL as the resource "espassets".
    /// </summary>
    public static class AssetBundleLoader
    {
        public static AssetBundle espAssettb;

        public static void LoadBundles()
        {
            using Stream stream = typeof(AssetBundleLoader).Assembly.GetManifestResourceStream("espassets");
            using MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            espAssettb = AssetBundle.LoadFromMemory(memory.ToArray());
        }

        public static UnityEngine.Object LoadAsset(AssetBundle bundle, string name)
        {
            return bundle.LoadAsset(name);
        }
    }
}
