/*
 * Evaluates script expression trees against a Context holding a player map with a name and the
 * list 3, 5, 8. The first test covers paths, function calls, lazily evaluated arguments, maps,
 * arrays, format strings and lambdas. The second checks how failures are reported: through
 * TryEvaluate's error list, through OptionalExpression or by a throw from Evaluate.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class ScriptTests
  {
    static Expression L(object v) => new LiteralExpression(v);
    static Expression P(string path) => new PropertyExpression(path);
    static Expression Call(Expression f, params Expression[] args) => new FunctionExpression(f, args);

    /// <summary>
    /// Each call builds a fresh context over ScriptFunctions.Context, so no test sees values
    /// another test set.
    /// </summary>
    static Context Ctx()
    {
      var ctx = new Context(ScriptFunctions.Context);
      ctx.Set("player", new Dictionary<string, object> { { "name", "Ann" }, { "items", new List<object> { 3, 5, 8 } } });
      return ctx;
    }

    [Fact]
    public void ExpressionsEvaluateAgainstAContext()
    {
      var ctx = Ctx();
      Assert.Equal("Ann", P("player.name").Evaluate(ctx));
      Assert.Equal(3, P("player.items.count").EvaluateAs<int>(ctx));
      // first of 3, 5, 8 is 3, and 3 + 5 = 8.
      Assert.Equal(8, Call(P("add"), P("player.items.first"), L(5)).EvaluateAs<int>(ctx));
      // Compares the FixedPointNumber 0.5 with the int 0, so mixed number types compare.
      Assert.True(Call(P("greater_than_or_equal_to"), L(FixedPointNumber.OneHalf), L(0)).EvaluateAs<bool>(ctx));
      // unevaluated arguments: a predicate over "_", a fold over "a" and "b", a short-circuit
      Assert.Equal(5, Call(P("player.items.first"), Call(P("greater_than"), P("_"), L(4))).EvaluateAs<int>(ctx));
      // The fold sums the list: 3 + 5 = 8, then 8 + 8 = 16.
      Assert.Equal(16, Call(P("player.items.aggregate"), Call(P("add"), P("a"), P("b"))).EvaluateAs<int>(ctx));
      // false ends the "and" before "missing", a name the context lacks, is ever evaluated.
      Assert.False(Call(P("and"), L(false), P("missing")).EvaluateAs<bool>(ctx));
      // slice from index 1 drops the 3.
      Assert.Equal(new[] { 5, 8 }, Call(P("player.items.slice"), L(1)).EvaluateAsArray<int>(ctx));
      var map = new MapExpression(new Dictionary<Expression, Expression> { { L("n"), new ArrayExpression(P("player.name"), L(1)) } });
      Assert.Equal(new object[] { "Ann", 1 }, map.EvaluateAs<Dictionary<string, object[]>>(ctx)["n"]);
      Assert.Equal("{\"n\": [1, \"a\"]}", L(new Dictionary<string, object> { { "n", new List<object> { 1, "a" } } }).ToString());

      var format = new StringExpression();
      // The format's placeholders take the name "Ann" and the item count 3 in order.
      format.Deserialize(0, "_format", new LiteralExpression("{0} has {1}"));
      format.Deserialize(0, "_args", new[] { P("player.name"), P("player.items.count") });
      Assert.Equal("Ann has 3", format.Evaluate(ctx));

      var lambda = new LambdaExpression();
      // x has no default and y defaults to 10, so Invoke(4) gives 4 + 10 = 14 and Invoke(4, 2)
      // gives 6.
      lambda.Deserialize(0, "_args", new Dictionary<string, Expression> { { "x", null }, { "y", L(10) } });
      lambda.Deserialize(0, "_body", Call(P("add"), P("x"), P("y")));
      var fn = lambda.EvaluateAs<IScriptInvokable>(ctx);
      Assert.Equal(14, fn.Invoke(4));
      Assert.Equal(6, fn.Invoke(4, 2));
    }

    [Fact]
    public void FailuresAreReportedNotThrown()
    {
      var errors = new List<string>();
      object result;
      Assert.False(P("player").TryEvaluate(null, out result, errors));
      Assert.Contains("null context", errors[0]);
      // skip given a string fails. Each failure adds to the same errors list instead of throwing.
      Assert.False(Call(P("player.items.skip"), L("x")).TryEvaluate(Ctx(), out result, errors));
      Assert.False(P("player.age").TryEvaluate(Ctx(), out result, errors));
      // OptionalExpression turns the missing member into null, while plain Evaluate throws.
      Assert.Null(new OptionalExpression(P("player.age")).Evaluate(Ctx()));
      Assert.Throws<InvalidOperationException>(() => P("player.age").Evaluate(Ctx()));
    }
  }
}
