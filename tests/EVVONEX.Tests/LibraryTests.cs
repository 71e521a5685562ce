using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using EVVONEX.Chat;
using EVVONEX.Networking;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class LibraryTests
  {
    // A chat server answering at once: each call hands out the next batch of n messages numbered on from the last.
    sealed class BatchChatClient : IChatClient
    {
      public int Sent, Polls;
      public bool Outstanding;
      ChannelPollResult Batch(int n)
      {
        var msgs = Enumerable.Range(Sent, n).Select(i => new Dictionary<string, object> { { "text", "m" + i } }).ToList();
        Sent += n;
        return new ChannelPollResult { ChannelDesc = new ChannelDescriptor { ChannelID = "c1", Language = "en" }, Messages = msgs };
      }
      public void SendMessage(ChannelDescriptor d, Dictionary<string, object> m, Action<ChannelDescriptor> ok, Action<string> err) { }
      public void RequestLanguages(Action<Dictionary<string, int>> ok, Action<string> err) { }
      public void RequestChannel(string language, Action<ChannelPollResult> ok, Action<string> err) { ok(Batch(30)); }
      public void PollChannel(ChannelDescriptor d, TimeSpan delay, Action<ChannelPollResult> ok, Action<string> err) { Polls++; ok(Batch(15)); }
      public bool HasOutstandingChannelQuery(ChannelDescriptor d) { return Outstanding; }
      public void CancelChannelQuery(ChannelDescriptor d) { }
    }

    // Chat: the first check joins the channel, the next polls it; only the newest 40 messages stay, a pending poll is not doubled.
    [Fact]
    public void ChatJoinsPollsAndKeepsTheNewestForty()
    {
      var chat = ChatManager.Instance;
      var client = new BatchChatClient();
      chat.Client = client;
      chat.Primary.Reset(ChannelDescriptor.MakeInvalid()); // a started game's channel may be left over
      try
      {
        chat.CheckForNewChatMessages();
        Assert.Equal("c1/en", chat.Primary.ChannelDesc.ToString());
        Assert.False(chat.Primary.IsInitial);
        chat.CheckForNewChatMessages();
        client.Outstanding = true;
        chat.CheckForNewChatMessages();
        Assert.Equal(1, client.Polls);
        Assert.Equal(40, chat.Primary.History.Count);
        Assert.Equal("m5", chat.Primary.History[0].Data["text"]);
      }
      finally
      {
        chat.Client = null;
        chat.Primary.Reset(ChannelDescriptor.MakeInvalid());
      }
    }

    // HTTP: a server that answers after the client's time-out gives a "Request timeout" error, not the late body.
    [Fact]
    public void HttpRequestTimesOutWhenTheServerIsTooSlow()
    {
      var seen = new ConcurrentQueue<string>();
      using (SessionTests.Serve(seen, p => { Thread.Sleep(2500); return "late"; }, out var url))
      {
        BFHttpResponse got = null;
        new BFHttpClient_TimeOut(1).StartRequest(new BFHttpRequest { Url = url + "/slow", Method = "GET" }, (q, r) => got = r);
        SessionTests.RunFramesUntil(() => got != null);
        Assert.Equal("Request timeout", got.Error?.Message);
      }
    }

    // Rendering: with fast lighting, the scene settings, a light, a probe, a lightmapped room and a crossfader set their materials each frame.
    [Fact]
    public void RenderBehavioursDriveTheirMaterialsEachFrame()
    {
      BFLight.EnableFastLighting = true;
      var tintShader = new Shader { name = "MiviTo/UnlitTint" };
      BFShaderUtility.AddShader(tintShader);
      var lamp = new GameObject("lamp").AddComponent<BFLight>();
      lamp.Light.type = LightType.Directional;
      lamp.TintAdd = new Color(0f, 0f, 0.5f, 0f);
      BFLightmapped.TintLight = lamp;

      var room = new GameObject("room");
      var settings = room.AddComponent<BFRenderSettings>();
      settings.ambientLight = Color.black;
      typeof(BFRenderSettings).GetField("useCurrentRenderSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
      settings.enabled = false;
      settings.enabled = true;
      var floor = room.AddComponent<MeshRenderer>();
      var asset = new Material(Shader.Find("Mobile/Unlit")) { color = Color.white };
      floor.sharedMaterial = asset;
      room.AddComponent<BFLightmapped>();
      var fader = room.AddComponent<BFTextureCrossfader>();
      fader.Textures = new[] { new Texture2D(1, 1), new Texture2D(2, 2) };
      fader.AltTextureIndex = 1;
      fader.AltTextureBlend = 0.25f;

      var hero = new GameObject("hero");
      var skin = hero.AddComponent<MeshRenderer>();
      var heroShader = Shader.Find("Standard");
      skin.sharedMaterial = new Material(heroShader);
      var probe = hero.AddComponent<BFLightProbe>();
      try
      {
        PlayerLoop.RunFrame();
        Assert.Equal(Color.black, RenderSettings.ambientLight);
        var m = floor.sharedMaterial;
        Assert.NotSame(asset, m);
        Assert.Same(tintShader, m.shader);
        Assert.Equal(new Color(1f, 1f, 1.5f, 1f), m.color);
        Assert.True(m.IsKeywordEnabled("ENABLE_ALT_TEX"));
        Assert.Same(fader.Textures[1], m.GetTexture("_AltTex"));
        Assert.Equal(0.25f, m.GetFloat("_AltTexBlend"));
        // The light shines along +z, so the probe's linear band lights the -z side; ambient is black.
        Assert.True(skin.sharedMaterial.GetVector("_SHAr").z < 0f);
        Assert.Equal("MiviTo/VertexLitBFSH", skin.sharedMaterial.shader.name);
        probe.enabled = false;
        Assert.Same(heroShader, skin.sharedMaterial.shader);
      }
      finally
      {
        BFLightmapped.TintLight = null;
        BFLight.EnableFastLighting = false;
        BFShaderUtility.ClearShaders();
        RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f);
        UnityEngine.Object.DestroyImmediate(lamp.gameObject);
        UnityEngine.Object.DestroyImmediate(room);
        UnityEngine.Object.DestroyImmediate(hero);
      }
    }
  }
}
