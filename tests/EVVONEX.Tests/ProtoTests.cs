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

    // A weighted table never rolls an excluded item; listing what could drop shows every item with its share of the weight.
    [Fact]
    public void RandomTableRollsIncludedItemsAndListsChances()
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

      var chances = table.Roll(null, new Context()).ToDictionary(r => (string)r["name"], r => (double)r[RandomItem.CHANCE]);
      Assert.Equal(new Dictionary<string, double> { { "a", 20.0 }, { "b", 60.0 }, { "c", 20.0 } }, chances);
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

    // An action is refused while a requirement fails or a cost is short; run, it pays its cost and runs its effects with its owner.
    [Fact]
    public void ActionChecksRequirementsAndPaysCosts()
    {
      int gold = 5;
      var ran = new List<object>();
      var action = new ProtoAction {
        Requirements = new List<Requirement> { new Requirement { Expression = new PropertyExpression("ready") } },
        Costs = new List<Cost> { new Cost { Resource = L(new GetterSetter<int>(() => gold, v => gold = v)), Amount = L(3) } },
        Effects = new List<Effect> { new DelegateEffect(c => ran.Add(c.ScriptGet("owner"))) } };
      var context = new Context(new Dictionary<string, object> { { "ready", false } });
      Assert.Equal(ProtoAction.EvalResult.RequirementsFailed, action.Evaluate(context, null));

      context.Set("ready", true);
      Assert.True(action.CanExecute(context));
      action.Execute("hero", context);
      Assert.Equal(2, gold);
      Assert.Equal(new object[] { "hero" }, ran);
      Assert.Equal(ProtoAction.EvalResult.CostsFailed, action.Evaluate(context, null));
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
