// Stand-in for UnityEngine's AssetBundle loading (LoadFromMemory, LoadFromFile, LoadAsset): the game's art is missing, so a bundle's file lists the names of its assets, one a line,
// and those assets are the Resources placeholders.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class AssetBundleExtras
    {
        extension(AssetBundle)
        {
            /// <summary>A bundle for any non-empty data; null for none.</summary>
            public static AssetBundle LoadFromMemory(byte[] binary) { return binary != null && binary.Length > 0 ? new AssetBundle { assetNames = Names(binary) } : null; }
            /// <summary>A bundle for a non-empty file; null when there is none.</summary>
            public static AssetBundle LoadFromFile(string path) { return File.Exists(path) && new FileInfo(path).Length > 0 ? new AssetBundle { name = Path.GetFileName(path), assetNames = Names(File.ReadAllBytes(path)) } : null; }
        }

        static string[] Names(byte[] binary) { return Encoding.UTF8.GetString(binary).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries); }

        /// <summary>The placeholder for an asset the bundle holds; null for one it does not.</summary>
        public static Object LoadAsset(this AssetBundle bundle, string name, Type type) { return Array.IndexOf(bundle.assetNames, name) >= 0 ? Resources.Load(name, type) : null; }
    }
}
