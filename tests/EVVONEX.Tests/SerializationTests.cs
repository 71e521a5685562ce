/*
 * Round-trips a cyclic graph of Node objects split over two packages through BFSerializer and
 * BFDeserializer, both as raw bytes and as Base64. It also checks that a member whose type the
 * reading registry lacks stops the read. Node records the version it was read with, whether its
 * post-read hook ran, and the members whose read failed.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using Xunit;

namespace EVVONEX.Tests
{
  public class SerializationTests
  {
    class Node : IBFSerializable, IBFSerializablePackageID
    {
      public string Name;
      public Node Other;
      public List<int> Numbers;
      public FVector3 Position;
      public byte ReadVersion;
      public bool Posted;
      public List<string> Failed = new List<string>();
      public string PackageID { get; set; }

      /// <summary>
      /// VERSION 3 is handed back to Deserialize on read, which is what ReadVersion records.
      /// </summary>
      public byte VERSION { get { return 3; } }
      public void PreObjectSerialize() { }
      public void PostObjectDeserialize() { Posted = true; }

      public void Serialize(IBFMemberSerializer s)
      {
        s.SerializeMember("name", Name);
        s.SerializeMember("other", Other);
        s.SerializeMember("numbers", Numbers);
        s.SerializeMember("position", Position);
        // "bad" has no case in Deserialize, so reading it throws FormatException.
        // MemberDeserializationError logs it in Failed and returns true for that exception, and
        // the read carries on.
        s.SerializeMember("bad", 1);
      }

      public void Deserialize(byte version, string member, object value)
      {
        ReadVersion = version;
        switch (member)
        {
          case "name": Name = (string)value; break;
          case "other": Other = (Node)value; break;
          case "numbers": Numbers = (List<int>)value; break;
          case "position": Position = (FVector3)value; break;
          default: throw new FormatException(member);
        }
      }

      public bool MemberDeserializationError(string member, Exception exception)
      {
        Failed.Add(member);
        return exception is FormatException;
      }
    }

    class TestTypes : BFSerializableTypeRegistry
    {
      public TestTypes(bool lists = true)
      {
        Register(typeof(Node), () => new Node());
        // FVector3 is registered without a factory, unlike Node.
        Register(typeof(FVector3));
        if (lists)
        {
          // Without this registration, as with lists set to false, a List<int> member cannot be
          // read; MemberOfUnknownTypeFailsTheRead relies on that.
          RegisterListType<int>();
        }
      }
    }

    [Fact]
    public void GraphOverTwoPackagesRoundTrips()
    {
      var types = new TestTypes();
      // The numbers include a value above 255 and a negative one. Position mixes a fraction, a
      // negative and a large value.
      var a = new Node { Name = "a", Numbers = new List<int> { 1, 300, -5 }, Position = new FVector3((FixedPointNumber)1.5, (FixedPointNumber)(-2), (FixedPointNumber)300000) };
      // b lives in package "extra", and a and b point at each other, so the write both crosses
      // packages and closes a cycle.
      var b = new Node { Name = "b", PackageID = "extra", Other = a };
      a.Other = b;

      foreach (var read in new[] {
        BFDeserializer.Deserialize<Node>(types, BFSerializer.Serialize(types, a)),
        BFDeserializer.Base64DecodeAndDeserialize<Node>(types, BFSerializer.SerializeAndBase64Encode(types, a)) })
      {
        Assert.Equal("a", read.Name);
        Assert.Equal(new List<int> { 1, 300, -5 }, read.Numbers);
        Assert.Equal(a.Position, read.Position);
        Assert.Equal("b", read.Other.Name);
        // The cycle comes back as the same instance, not as a copy of a.
        Assert.Same(read, read.Other.Other);
        Assert.Equal(3, read.ReadVersion);
        // PostObjectDeserialize ran on both objects, including the one from the other package.
        Assert.True(read.Posted && read.Other.Posted);
        Assert.Equal(new[] { "bad" }, read.Failed);
      }
    }

    [Fact]
    public void MemberOfUnknownTypeFailsTheRead()
    {
      var bytes = BFSerializer.Serialize(new TestTypes(), new Node { Numbers = new List<int> { 1 } });
      // The reading registry lacks List<int>, so the read throws InvalidOperationException with a
      // message that names the member.
      var ex = Assert.Throws<InvalidOperationException>(() => BFDeserializer.Deserialize<Node>(new TestTypes(false), bytes));
      Assert.Contains("numbers", ex.Message);
    }
  }
}
