using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class WidgetTests
  {
    static Expression L(object v) => new LiteralExpression(v);

    // The game as it runs: Hammer boots (title shown), then a player holding the given values plays on it.
    static RPGSim StartGame(Dictionary<string, IProtoValue> values, params ProtoCommand[] commands)
    {
      return TestGame.StartGame(new RPGData { RPGSimCommands = commands.ToDictionary(c => c.Name) }, boot: true, values: values);
    }

    // A model on a prefab with two clips: "idle" and "attack" (a second long), a hand bone.
    static ScriptableUXObject Model(UXObject parent)
    {
      var go = Resources.Load<GameObject>("Models/Knight");
      var anim = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
      foreach (var n in new[] { "idle", "attack" }) anim.AddClip(new AnimationClip { name = n, length = 1f }, n);
      if (go.transform.childCount == 0) new GameObject("Hand_R").transform.SetParent(go.transform, false);
      var proto = new ProtoUX { Name = "knight", Values = new ProtoValueCollection(), Model = new ProtoModel { Prefab = "Models/Knight",
        Bones = new Dictionary<string, string> { { "hand", "Hand_R" } },
        Animations = new Dictionary<string, ProtoAnimInfo> { { "idle", new ProtoAnimInfo { Name = "idle" } }, { "attack", new ProtoAnimInfo { Name = "attack" } } } } };
      var ux = new ScriptableUXObject(parent, proto);
      TestGame.Frames(3);
      return ux;
    }

    // UX objects: the player's twin follows its sim values; a model under it starts with its idle and plays
    // the "animation" effect.
    [Fact]
    public void PlayerTwinFollowsValuesAndAModelAnimates()
    {
      var sim = StartGame(new Dictionary<string, IProtoValue> { { "gold", new ProtoIntValue { Name = "gold", Value = L(10L) } } });
      var ux = EVVONEX.Hammer.Hammer.UX.PlayerUX;
      ((ISettable)sim.Player.Values["gold"]).Set(15L);
      PlayerLoop.RunFrame();
      var model = Model(ux);
      var anim = model.GameObject.GetComponentInChildren<Animation>();
      bool idling = anim.IsPlaying("idle");
      new AnimationEffect { Name = L("attack") }.Execute(model.Context);
      bool attacking = anim.IsPlaying("attack");
      model.Destroy();
      var twin = EVVONEX.Hammer.Hammer.UX.Manager.GetUXForSim(sim.Player);
      TestGame.End();

      Assert.Same(ux, twin);
      Assert.Equal(15L, System.Convert.ToInt64(ux.ScriptGet("gold").UnwrapGettable()));
      Assert.True(idling && attacking);
      Assert.Empty(ux.Children);
    }

    // Inspectors read by scripts: a model's bones (through their aliases) and animations, a GameObject's
    // default inspector.
    [Fact]
    public void ModelBonesAndAnimationsReadByScripts()
    {
      StartGame(new Dictionary<string, IProtoValue>());
      var model = Model(EVVONEX.Hammer.Hammer.UX.PlayerUX);
      var ctx = model.Context;
      var hand = new PropertyExpression("this.bones.hand.name").Evaluate(ctx);
      var looping = new PropertyExpression("this.animations.attack.looping").Evaluate(ctx);
      var length = new PropertyExpression("this.animations.attack.length").Evaluate(ctx);
      var widget = model.GameObject.AddComponent<DefaultGameObjectInspector>();
      var childCount = widget.AsScriptInspectable().ScriptGet("child_count");
      model.Destroy();
      TestGame.End();

      Assert.Equal("Hand_R", hand);
      Assert.False((bool)looping);
      Assert.Equal(1f, (float)length);
      Assert.Equal(1, childCount);
    }

    class Label : Effect
    {
      public override void Execute(IScriptInspectable context_)
        => ((GameObject)context_.ScriptGet("item")).GetComponent<dfLabel>().Text = context_.ScriptGet("data").ToString();
    }

    // Scroll list in a data dialog (auto reset off): it builds the rows in view and one past; a drag adds a row
    // when the last comes into view, then reuses the first for the next data once it has left the view.
    [Fact]
    public void ScrollPanelRecyclesRowsAsItScrolls()
    {
      var ctx = new Context(ScriptFunctions.Context);
      new UXManager(new EffectTests.Clock(), ctx);
      var list = new ProtoBFScrollPanel { Name = "List", Width = L(100f), Height = L(100f), AutoLayout = L(true), AutoReset = L(false),
        FlowDirection = L(dfScrollPanel.LayoutDirection.Vertical), Data = L(Enumerable.Range(0, 20).Cast<object>().ToList()),
        ItemControl = new ProtoLabel { Name = "Row", Width = L(100f), Height = L(30f) }, InitItem = new ProtoEffect { Effects = new List<Effect> { new Label() } } };
      var dialog = UIManager.Instance.PushDialog<ScriptedDialog>(new ScriptSetupState { Context = ctx, Params = new Dictionary<string, object>(),
        Proto = new ProtoDialog { Name = "rows", Controls = new ProtoControl.ProtoControlList { Controls = new List<ProtoControl> { list } } } });
      PlayerLoop.RunFrame();
      var panel = (BFScrollPanel)dfGUIManager.Find("rows/List");
      var built = panel.Controls.Count;
      for (int i = 0; i < 13; i++) panel.ScrollPosition += new Vector2(0, 5); // a drag
      var rows = panel.Controls.ConvertAll(c => ((dfLabel)c).Text);
      UIManager.Instance.PopDialog(dialog);
      PlayerLoop.RunFrame();

      Assert.Equal(5, built);
      Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, rows);
    }

    // Progress bar: raised, the back bar jumps ahead in the "up" colour, then the front bar fills up to it.
    [Fact]
    public void ProgressBarFillsUpToItsTarget()
    {
      var bar = Object.Instantiate(Resources.Load<BFProgressBar>("UI/Prefabs/BFProgressBar"));
      bar.FX = null; // the placeholder's effects panel holds none of its Up/Down effects
      PlayerLoop.RunFrame();
      bar.CurrentValue = 20f;
      bar.TargetValue = 60f;
      TestGame.Frames(5);
      var midway = new[] { bar.BackBar.Value, bar.FrontBar.Value };
      var up = bar.BackBar.ProgressColor;
      for (int i = 0; i < 120 && bar.Animating; i++) PlayerLoop.RunFrame();
      Object.Destroy(bar.gameObject);

      Assert.True(midway[0] > midway[1]);
      Assert.Equal(bar.UpColor, up);
      Assert.Equal(60f, bar.CurrentValue);
      Assert.Equal(60f, bar.FrontBar.Value);
    }

    // Cost line: held of needed, red while short; it follows the resource and turns green once affordable.
    [Fact]
    public void CostItemFollowsItsResource()
    {
      RPGData.LoadedData = new RPGData { Strings = new Dictionary<string, LocalizedString> { { "ratio", new LocalizedString("{0}/{1}") } } };
      var gold = new VarValue<long>(3);
      var item = Object.Instantiate(Resources.Load<CostItem>("UI/Prefabs/CostItem"));
      item.Setup(null, new Cost.Data { Resource = gold, Amount = 5 });
      var shortText = item.Label.Text + " " + item.Label.Color;
      gold.Set(7L);
      Object.Destroy(item.gameObject);

      Assert.Equal("3/5 " + (Color32)Color.red, shortText);
      Assert.Equal("7/5", item.Label.Text);
      Assert.Equal((Color32)Color.green, item.Label.Color);
    }

    // Dynamic sprite: an atlas name shows the atlas sprite; a resource path loads a texture in its place.
    [Fact]
    public void DynamicSpriteShowsAnAtlasSpriteOrALoadedTexture()
    {
      StartGame(new Dictionary<string, IProtoValue>());
      RPGData.LoadedData.Controls = new Dictionary<string, ProtoControl>();
      var sprite = Object.Instantiate(Resources.Load<DynamicSprite>("UI/Prefabs/DynamicSprite"));
      PlayerLoop.RunFrame();
      sprite.SetSprite("gem");
      var atlas = new[] { sprite.AtlasSprite.IsVisible, sprite.TextureSprite.IsVisible };
      var name = sprite.AtlasSprite.SpriteName;
      sprite.SetSprite("UI/Textures/gem");
      TestGame.Frames(3);
      var atlasShown = sprite.AtlasSprite.IsVisible;
      var loaded = sprite.TextureSprite.Texture?.name;
      Object.Destroy(sprite.gameObject);
      TestGame.End();

      Assert.Equal(new[] { true, false }, atlas);
      Assert.Equal("gem", name);
      Assert.False(atlasShown);
      Assert.Equal("gem", loaded);
    }
  }
}
