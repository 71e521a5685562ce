using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using Xunit;

namespace EVVONEX.Tests
{
  public class LibraryCallTests
  {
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
      var shared = new Part { Name = "shared", PackageID = "extra" };
      var bytes = BFSerializer.Serialize(types, new Part { Name = "root", Other = shared }, new Dictionary<object, string> { { shared, "shared-part" } });
      var replacement = new Part { Name = "loaded elsewhere" };

      var read = BFDeserializer.Deserialize<Part>(types, new Dictionary<string, object> { { "shared-part", replacement } }, bytes);

      Assert.Equal("root", read.Name);
      Assert.Same(replacement, read.Other);
    }

    // Scripts walk the shipped data through a dictionary of strings, a localized string and a dictionary of protos.
    [Fact]
    public void ScriptInspectWalksDictionariesAndStringsOfTheShippedData()
    {
      var data = BFDeserializer.Deserialize<RPGData>(SerializableTypes.Instance, UnityEngine.Resources.Load<UnityEngine.TextAsset>("ProtoData").bytes);

      Assert.Equal("Yes", ((LocalizedString)data.ScriptInspect("strings", "yes")).Text);
      Assert.Equal("Yes", ((IScriptInvokable)data.ScriptInspect("strings", "yes", "format")).Invoke());
      Assert.Equal("player", data.ScriptInspect<string>("proto_sim_objects", 1, "name"));
    }
  }
}
