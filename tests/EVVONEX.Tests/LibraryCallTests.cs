/*
 * Exercises library calls the game leans on: the binary serializer's cross-package redirects,
 * script inspection of the shipped proto data, archive unpacking through BundleComp's native
 * library, and the town's content download and cache. The last test drives a full start from the
 * title through StartToTown and pulls assets with LoadAsset. It ends each run with Leave, which
 * also clears AssetManager so that the second start behaves as a fresh launch against the same
 * server.
 */
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Unity;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class LibraryCallTests
  {
    /// <summary>
    /// A minimal serializable with a package ID. Deserialize treats any member but "name" as
    /// "other" and casts its value to Part.
    /// </summary>
    class Part : IBFSerializable, IBFSerializablePackageID
    {
      public string Name;
      public Part Other;
      public string PackageID { get; set; }
      public byte VERSION { get { return 0; } }
      public void Serialize(IBFMemberSerializer s) { s.SerializeMember("name", Name); s.SerializeMember("other", Other); }
      public void Deserialize(byte version, string member, object value) { if (member == "name") Name = (string)value; else Other = (Part)value; }
      public void PreObjectSerialize() { }
      public void PostObjectDeserialize() { }
      public bool MemberDeserializationError(string member, Exception exception) { return false; }
    }

    class PartTypes : BFSerializableTypeRegistry
    {
      public PartTypes() { Register(typeof(Part), () => new Part()); }
    }

    // A part living in a second package is written as a redirect and read back as the object the reader names for it.
    [Fact]
    public void RedirectedObjectInAnotherPackageRoundTrips()
    {
      var types = new PartTypes();
      // shared sits in package "extra" while the root has no package ID, so writing the root
      // crosses a package boundary.
      var shared = new Part { Name = "shared", PackageID = "extra" };
      // The dictionary gives shared the redirect name "shared-part".
      var bytes = BFSerializer.Serialize(types, new Part { Name = "root", Other = shared }, new Dictionary<object, string> { { shared, "shared-part" } });
      var replacement = new Part { Name = "loaded elsewhere" };

      // The reader's dictionary resolves that redirect name to an object it already holds.
      // Assert.Same below shows that exact instance is placed in Other.
      var read = BFDeserializer.Deserialize<Part>(types, new Dictionary<string, object> { { "shared-part", replacement } }, bytes);

      Assert.Equal("root", read.Name);
      Assert.Same(replacement, read.Other);
    }

    // Scripts walk the shipped data through a dictionary of strings, a localized string and a dictionary of protos.
    [Fact]
    public void ScriptInspectWalksDictionariesAndStringsOfTheShippedData()
    {
      // Reads the shipped ProtoData text asset into RPGData with the game's own type registry,
      // SerializableTypes.Instance.
      var data = BFDeserializer.Deserialize<RPGData>(SerializableTypes.Instance, UnityEngine.Resources.Load<UnityEngine.TextAsset>("ProtoData").bytes);

      // Each ScriptInspect argument is one step of the path: the "strings" dictionary, then its
      // "yes" key. On the next line a further step reaches that string's "format" member, which
      // invokes to the same text.
      Assert.Equal("Yes", ((LocalizedString)data.ScriptInspect("strings", "yes")).Text);
      Assert.Equal("Yes", ((IScriptInvokable)data.ScriptInspect("strings", "yes", "format")).Invoke());
      // An integer key steps into the proto dictionary: entry 1 of "proto_sim_objects" has the
      // name "player".
      Assert.Equal("player", data.ScriptInspect<string>("proto_sim_objects", 1, "name"));
    }

    /// <summary>
    /// Starts an unpack and polls every 50 ms, at most 100 times, about five seconds. Any status at
    /// or past Succeeded counts as finished, so this relies on the enum's order. After the last try
    /// the request is returned whatever its status.
    /// </summary>
    static BundleComp.UnpackRequest Unpack(string input, string output)
    {
      var request = BundleComp.UnpackArchiveAsync(input, output);
      for (int i = 0; i < 100 && request.status < BundleComp.UnpackResult.Succeeded; i++) Thread.Sleep(50);
      return request;
    }

    // BundleComp's native library unpacks a .tar.gz, naming each file it writes; a damaged archive fails and the process lives on.
    [Fact]
    public void ArchiveUnpacksThroughTheNativeLibrary()
    {
      var dir = Directory.CreateTempSubdirectory("bundlecomp").FullName;
      var archive = Path.Combine(dir, "packed.tar.gz");
      using (var file = File.Create(archive))
      using (var gzip = new GZipStream(file, CompressionLevel.Optimal))
      using (var tar = new TarWriter(gzip, TarEntryFormat.Ustar))
      {
        // Writes a 1000-byte entry with no extension and a one-byte entry under a subfolder. The
        // byte 65 reads back as "A" below.
        tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, "a1b2") { DataStream = new MemoryStream(new byte[1000]) });
        tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, "sub/c3.txt") { DataStream = new MemoryStream(new byte[] { 65 }) });
      }
      // Seven bytes that do not form a complete archive, used for the failure case.
      File.WriteAllBytes(Path.Combine(dir, "broken.tar.gz"), new byte[] { 0x1f, 0x8b, 8, 0, 1, 2, 3 });

      var unpacked = Unpack(archive, Path.Combine(dir, "out"));
      // Both unpacks run to completion, or to the poll limit, before anything is asserted.
      var broken = Unpack(Path.Combine(dir, "broken.tar.gz"), Path.Combine(dir, "out2"));

      // The native call hands back its argument, which shows the library is loaded and callable.
      Assert.Equal(7, BundleComp.HelloFromBundleComp(7));
      Assert.Equal(BundleComp.UnpackResult.Succeeded, unpacked.status);
      // Output names are the entry's forward-slash path joined to the output folder, in the order
      // the entries were written. The file itself lands in a real subfolder, as the asserts below
      // show.
      Assert.Equal(new[] { Path.Combine(dir, "out", "a1b2"), Path.Combine(dir, "out", "sub/c3.txt") }, unpacked.outputFilenames);
      Assert.Equal(1000, new FileInfo(Path.Combine(dir, "out", "a1b2")).Length);
      Assert.Equal("A", File.ReadAllText(Path.Combine(dir, "out", "sub", "c3.txt")));
      Assert.Equal(BundleComp.UnpackResult.Failed, broken.status);
      Directory.Delete(dir, true);
    }

    // Starts the game on the server's stand-in and taps the title: the town's content check runs on the manifest read at the start.
    static GameObject StartToTown(GameServer.LocalGameServer server, System.Action beforeTown)
    {
      // Captures the current UX so the wait below can tell when this start has set up a new one.
      var ux = EVVONEX.Hammer.Hammer.UX;
      var root = TestGame.StartOn(server.Url);
      TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.UX != ux && dfGUIManager.Find("TitleDialog/TapToPlayLabel") != null && AssetManager.Manifest != null);
      // beforeTown runs after the manifest is read and before the tap. Any cache changes it makes
      // are therefore in place when the town checks its content.
      beforeTown();
      Assert.True(dfGUIManager.Find("TitleDialog/TapToPlayLabel").DoClick());
      return root;
    }

    static Texture2D LoadAsset(string name)
    {
      Texture2D texture = null;
      AssetManager.RequestAsset<Texture2D>(name, r => texture = r.asset);
      TestGame.RunFramesUntil(() => texture != null);
      return texture;
    }

    static void Leave(GameObject root)
    {
      TestGame.End(root);
      AssetManager.Cleanup(); // as a new run of the program
    }

    // From the start, the town downloads the manifest's bundles once (the packed one unpacked by BundleComp), an asset loads
    // from one, and a second run takes them from the cache; a bundle the server does not have fails its download.
    [Fact]
    public void TownDownloadsContentOnceAndLaterTakesItFromTheCache()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        // Clearing the manifest and cache first makes this start read the manifest anew rather
        // than reuse one left by an earlier test.
        AssetManager.Manifest = null;
        AssetManager.Cleanup();
        AssetManifest.BundleEntry town = null, icons = null;
        var root = StartToTown(server, () =>
        {
          town = AssetManager.Manifest.GetBundleByName("town");
          icons = AssetManager.Manifest.GetBundleByName("icons");
          // Deletes both of town's cache keys, its unpacked marker and icons' packed key, which
          // forces both bundles to be downloaded in this run.
          foreach (var key in new[] { AssetManager.GetCacheKey(town, true), AssetManager.GetCacheKey(town, false), "meta/unpacked/" + town.hash, AssetManager.GetCacheKey(icons, true) })
            File.Delete(AssetManager.GetCachePath(key));
        });
        // Waits until town has been unpacked and icons sits in the cache.
        TestGame.RunFramesUntil(() => AssetManager.IsUnpacked(town) && AssetManager.IsCached(AssetManager.GetCacheKey(icons, true), true));
        Assert.Equal("TownBackground", LoadAsset("UI/Textures/Town/TownBackground.png").name);
        // Adds a packed bundle only to the local manifest, so the server has nothing under its
        // hash.
        AssetManager.Manifest.bundles.Add(new AssetManifest.BundleEntry { name = "missing", hash = "0123", packed = true });
        IAssetRequest<AssetBundle> missing = null;
        AssetManager.LoadAssetBundle("missing", r => missing = r);
        TestGame.RunFramesUntil(() => missing != null);
        Leave(root);

        // Each of the two real bundles was served exactly once, and the missing bundle's hash is
        // not among them.
        Assert.Equal(new[] { icons.hash, town.hash }.OrderBy(h => h), server.ContentServed.OrderBy(h => h));
        Assert.False(AssetManager.IsCached(AssetManager.GetCacheKey(town, false), true));
        // The download error names the bundle and the server's status line.
        Assert.Equal("Bundle missing not downloaded: 404 Not Found", missing.error);

        // The second start deletes nothing, so assets from both bundles must come from the cache
        // and the served count stays at 2.
        root = StartToTown(server, () => { });
        Assert.Equal("QuestIcon", LoadAsset("UI/Textures/Icons/QuestIcon.png").name);
        Assert.Equal("TownBanner", LoadAsset("UI/Textures/Town/TownBanner.png").name);
        Leave(root);
        Assert.Equal(2, server.ContentServed.Count);
        // Leaves no manifest behind for later tests.
        AssetManager.Manifest = null;
      }
    }
  }
}
