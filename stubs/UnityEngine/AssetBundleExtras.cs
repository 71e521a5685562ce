// Stand-in for UnityEngine's AssetBundle loading (LoadFromMemory, LoadFromFile, LoadAsset): the game's art is missing, so a bundle's assets are the Resources placeholders.
using System;
using System.IO;

namespace UnityEngine
{
    public static class AssetBundleExtras
    {
        extension(AssetBundle)
        {
            /// <summary>A bundle for any non-empty data; null for none.</summary>
            public static AssetBundle LoadFromMemory(byte[] binary) { return binary != null && binary.Length > 0 ? new AssetBundle() : null; }
            /// <summary>A bundle for a non-empty file; null when there is none.</summary>
            public static AssetBundle LoadFromFile(string path) { return File.Exists(path) && new FileInfo(path).Length > 0 ? new AssetBundle { name = Path.GetFileName(path) } : null; }
        }

        public static Object LoadAsset(this AssetBundle bundle, string name, Type type) { return Resources.Load(name, type); }
    }
}
