/*
 * Instantiates prototype values into a name-keyed dictionary of gettables, creating each value
 * only once its dependencies can be evaluated in the given context. Collection prototypes are
 * flattened first: each gets an empty nested collection registered under its name, and its members
 * become pending entries aimed at that collection's own dictionary. Pending entries are then
 * created in repeated passes until a pass creates nothing. Any leftovers raise an error naming
 * their unresolved dependencies, and a callback token is fired at the end unless the caller
 * supplied one.
 */
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.Sim;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVONEX.PELMEVEL.RPG
{
    public static class ProtoValueExtensions
    {
        /// <summary>
        /// Pairs a prototype with the dictionary its instance goes into, which for collection
        /// members is that collection's AllValues rather than the top-level dictionary.
        /// </summary>
        class PendingValueInstance
        {
            public Dictionary<string, IGettable> values;
            public IProtoValue proto;
        }

        /// <summary>
        /// Nested collections are written into the target dictionary right away, before any member
        /// exists. For example, a collection holding two plain prototypes yields two pending
        /// entries whose values field is the new collection's AllValues. Assigning by name lets a
        /// later prototype with the same name replace an earlier entry.
        /// </summary>
        private static List<PendingValueInstance> CreatePendingValueInstances(
            List<IProtoValue> protoValues_,
            Dictionary<string, IGettable> values_
        )
        {
            var pendingValueInstances = new List<PendingValueInstance>();
            for (var i = 0; i < protoValues_.Count; i++) {
                var proto = protoValues_[i];

                var collectionProto = proto as ProtoValueCollection;
                if (collectionProto != null) {
                    var valueCollection = new ValueCollection();
                    var valueCollectionGettable = new NestedValueCollection(valueCollection);
                    values_[collectionProto.Name] = valueCollectionGettable;
                    pendingValueInstances.AddRange(
                        CreatePendingValueInstances(
                            new List<IProtoValue>(collectionProto.Values.Values),
                            valueCollection.AllValues
                        )
                    );
                    continue;
                }

                pendingValueInstances.Add(
                    new PendingValueInstance {
                        values = values_,
                        proto = protoValues_[i]
                    }
                );
            }
            return pendingValueInstances;
        }

        // Resolve dependencies, given a list of dependencies
        // We do this by looping and evaluating the dependencies in order
        public static void CreateValueInstances(
            this List<IProtoValue> protoValues_,
            Dictionary<string, IGettable> values_,
            IScriptInspectable context_,
            Sim.Simulation simulation_,
            CallbackToken dependencyToken_ = null,
            string scope_ = null
        )
        {

            var token = dependencyToken_ ?? new CallbackToken();
            // An explicit scope wins; otherwise the context's "value_scope" script value is used,
            // defaulting to null.
            var scope = scope_ ?? context_.ScriptGetOrDefault<string>("value_scope", null);
            var valuesToEvaluate = CreatePendingValueInstances(protoValues_, values_);

            // Despite its name, this flag is true when the last pass created nothing; the loop
            // repeats only after a pass that made progress.
            bool evaluatedAny = false;
            while (!evaluatedAny && valuesToEvaluate.Count > 0)
            {
                evaluatedAny = true;
                for (var i = 0; i < valuesToEvaluate.Count; i++)
                {
                    var valueToEvaluate = valuesToEvaluate[i];
                    var p = valueToEvaluate.proto;

                    // Prototypes whose dependencies aren't ready stay pending for a later pass, so
                    // values depending on others created in this same call can appear in any
                    // order.
                    if (!p.CanEvaluateDependencies(context_)) continue;

                    try {
                        // instantiate this value
                        var value = p.CreateValueInstance(context_, simulation_, token);
                        var scopedValue = value as IScopedValue;
                        if (scopedValue != null) scopedValue.Scope = scope;
                        valueToEvaluate.values[p.Name] = value;

                        // Stepping i back keeps the loop from skipping the entry that shifts into
                        // the removed slot.
                        valuesToEvaluate.RemoveAt(i--);

                        // re-evaluate any dependencies of this ProtoValue
                        evaluatedAny = false;
                    } catch (Exception e) {
                        // A failure stops the whole call, wrapped with the prototype's name;
                        // values already created stay in their dictionaries.
                        throw new InvalidOperationException("Failed to instantiate ProtoValue " + p.Name, e);
                    }
                }
            }

            // The message lists each leftover with only the dependencies that can't be evaluated
            // as IBindable in the context, for example "a -> b, c".
            if (valuesToEvaluate.Count > 0)
            {
                IBindable dummy;
                throw new InvalidOperationException(
                    "Unable to resolve all ProtoValue dependencies:\n" +
                    string.Join("\n", valuesToEvaluate
                        .Select(p => p.proto.Name + " -> " + string.Join(", ", p.proto.GetDependencies()
                                .Where(d => !d.TryEvaluateAs<IBindable>(context_, out dummy))
                                .Select(d => d.ToString())
                                .ToArray()))
                        .ToArray())
                );
            }

            // A token passed in belongs to the caller, who fires it later; a token made here is
            // fired once every value exists.
            if (dependencyToken_ == null) {
                token.Invoke();
            }
        }
        /// <summary>
        /// Delegates using the dictionary's values in its enumeration order.
        /// </summary>
        public static void CreateValueInstances(
            this Dictionary<string, IProtoValue> protoValues_,
            Dictionary<string, IGettable> values_,
            IScriptInspectable context_,
            Sim.Simulation simulation_,
            CallbackToken dependencyToken_ = null,
            string scope_ = null
        )
        {
            protoValues_.Values.ToList().CreateValueInstances(values_, context_, simulation_, dependencyToken_, scope_);
        }
    }
}
