// Stand-in for the game server's content download (not rebuilt): the asset manifest at /content/manifest and each bundle by its hash at /content/HASH,
// made from the bundles listed in its own folder (Content/bundles.json, next to the program as GameServerContent): a bundle's file names its assets,
// one a line (the stand-in engine's bundle, whose assets are blank placeholders), and a packed bundle is served as a .tar.gz archive holding that file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        static readonly Lazy<(string manifest, Dictionary<string, byte[]> files)> Content = new Lazy<(string, Dictionary<string, byte[]>)>(MakeContent);

        /// <summary>The bundle hashes served, one per download.</summary>
        public readonly ConcurrentQueue<string> ContentServed = new ConcurrentQueue<string>();

        static (string, Dictionary<string, byte[]>) MakeContent()
        {
            var listed = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameServerContent", "bundles.json")));
            var files = new Dictionary<string, byte[]>();
            foreach (Dictionary<string, object> bundle in (List<object>)listed["bundles"])
            {
                var assets = ((List<object>)bundle["assets"]).Cast<string>();
                var bytes = Encoding.UTF8.GetBytes(string.Join("\n", assets.Select(Path.GetFileNameWithoutExtension)) + "\n");
                var hash = Convert.ToHexStringLower(SHA1.HashData(bytes));
                bundle["hash"] = hash;
                files[hash] = Json.GetValue<bool>(bundle, "packed") ? Pack(hash, bytes) : bytes;
            }
            return (Json.Serialize(listed), files);
        }

        /// <summary>A .tar.gz holding one file, name, that unpacks to bytes.</summary>
        static byte[] Pack(string name, byte[] bytes)
        {
            var archive = new MemoryStream();
            using (var gzip = new GZipStream(archive, CompressionLevel.Optimal))
            using (var tar = new TarWriter(gzip, TarEntryFormat.Ustar))
                tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(bytes) });
            return archive.ToArray();
        }

        /// <summary>Answers a /content/ request (the manifest, or a bundle's file; 404 for an unknown hash); false for any other path.</summary>
        bool ServeContent(HttpListenerContext c)
        {
            var path = c.Request.Url.AbsolutePath;
            if (!path.StartsWith("/content/")) return false;
            var name = path.Substring("/content/".Length);
            byte[] bytes;
            if (name == "manifest")
                bytes = Encoding.UTF8.GetBytes(Content.Value.manifest);
            else if (Content.Value.files.TryGetValue(name, out bytes))
                ContentServed.Enqueue(name);
            else
                c.Response.StatusCode = (int)HttpStatusCode.NotFound;
            if (bytes != null) c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            c.Response.Close();
            return true;
        }
    }
}
