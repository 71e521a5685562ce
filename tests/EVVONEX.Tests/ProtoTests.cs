using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  public class ProtoTests
  {
    static Expression L(object v) => new LiteralExpression(v);

    // A weighted table never rolls an excluded item (the chances of what could drop: RpgTests.PotentialDungeonListsItsLootWithChances).
    [Fact]
    public void RandomTableRollsOnlyIncludedItems()
    {
      var table = new RandomTable { Items = new List<RandomItem> {
        new RandomItem { Name = "a", Weight = L((FixedPointNumber)1L) },
        new RandomItem { Name = "b", Weight = L((FixedPointNumber)3L) },
        new RandomItem { Name = "c", IncludeIf = L(false) } } };
      var random = new EVVONEX.Core.Random(7);
      var rolled = Enumerable.Range(0, 40).Select(i => table.Roll(random, new Context()).Single()["name"]).ToList();
      Assert.DoesNotContain("c", rolled);
      Assert.Contains("a", rolled);
      Assert.Contains("b", rolled);
    }
  
    // A panel builds its children under the host with the list's default width, is named in the caller's context, runs its init effects after its children and wires clicks.
    [Fact]
    public void PanelInstantiatesItsControls()
    {
      var seen = new List<object>();
      var panel = new ProtoPanel { Name = "box", Children = new ProtoControl.ProtoControlList {
        Defaults = new Dictionary<string, Expression> { { "width", L(50f) } },
        Controls = new List<ProtoControl> {
          new ProtoLabel { Name = "title", Text = L("Hi") },
          new ProtoButton { Name = "ok", Width = L(80f), ClickEffects = new List<Effect> { new DelegateEffect(c => seen.Add("clicked")) } } } },
        InitEffects = new List<Effect> { new DelegateEffect(c => seen.Add(c.ScriptGet("title"))) } };
      var context = new Context();
      dfControl built = null;
      panel.Instantiate(new GameObject("dialog").AddComponent<dfPanel>(), context, c => built = c);

      var label = (dfLabel)built.Controls[0];
      var button = (dfButton)built.Controls[1];
      Assert.Equal(new[] { "Hi", "50", "80" }, new[] { label.Text, label.Width.ToString(), button.Width.ToString() });
      Assert.Same(built, context.ScriptGet("box"));
      Assert.True(button.DoClick());
      Assert.Equal(new object[] { label, "clicked" }, seen);
    }

    // An action is refused while a requirement fails; run, it runs its effects with its owner (costs: RpgTests.NamedCommandPaysItsCostOrIsRefusedWhenShort).
    [Fact]
    public void ActionChecksRequirementsAndRunsWithItsOwner()
    {
      var ran = new List<object>();
      var action = new ProtoAction {
        Requirements = new List<Requirement> { new Requirement { Expression = new PropertyExpression("ready") } },
        Effects = new List<Effect> { new DelegateEffect(c => ran.Add(c.ScriptGet("owner"))) } };
      var context = new Context(new Dictionary<string, object> { { "ready", false } });
      Assert.Equal(ProtoAction.EvalResult.RequirementsFailed, action.Evaluate(context, null));

      context.Set("ready", true);
      Assert.True(action.CanExecute(context));
      action.Execute("hero", context);
      Assert.Equal(new object[] { "hero" }, ran);
    }

    // Proto data survives the binary round trip: a set of tags, a typed value's expressions, a number the writer packs small, the look's nested protos, shared schemas by ID.
    [Fact]
    public void ProtoDataRoundTrips()
    {
      var data = new RPGData {
        ProtoSimObjects = new Dictionary<int, ProtoSimObject> { { 3, new ProtoAction { Name = "act", ProtoID = 3, Tags = new TagCollection { "a" } } } },
        UXWidgets = new Dictionary<string, ProtoUX> { { "w", new ProtoUX { Model = new ProtoModel { DefaultBlendTime = 0.5f, Attachments = new Dictionary<string, ProtoAttachment> { { "a", new ProtoAttachment() } } } } } },
        SharedValueCollections = new ProtoValueCollectionsByID { { 1, new ProtoValueCollection() } } };
      var back = BFDeserializer.Deserialize<RPGData>(SerializableTypes.Instance, BFSerializer.Serialize(SerializableTypes.Instance, data));
      var act = (ProtoAction)back.ProtoSimObjects[3];
      Assert.Equal(3, act.ProtoID);
      Assert.Contains("a", act.Tags);
      Assert.Equal(0.5f, back.UXWidgets["w"].Model.DefaultBlendTime);
      Assert.True(back.UXWidgets["w"].Model.Attachments["a"].Visible);
      Assert.Single(back.SharedValueCollections);
      var value = new ProtoIntValue { Name = "gold", Value = new LiteralExpression(5L), MaxAttrib = new LiteralExpression(9L) };
      var valueBack = BFDeserializer.Deserialize<ProtoIntValue>(SerializableTypes.Instance, BFSerializer.Serialize(SerializableTypes.Instance, value));
      Assert.Equal(new object[] { "gold", 5L, 9L }, new object[] { valueBack.Name, valueBack.Value.EvaluateAs<long>(null), valueBack.MaxAttrib.EvaluateAs<long>(null) });
    }
  }
}
