/*
 * Chooses an IScriptInspectable adapter for objects that cannot be inspected directly. It scans a
 * fixed table of types in order and takes the first row whose type the object's runtime type is
 * assignable to. The chosen factory is cached per runtime type in a concurrent dictionary, so the
 * table is scanned once per type, while every call still runs the cached factory on the object at
 * hand.
 */
namespace EVVONEX.Core.BFScript
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using Localization;
    using Math;

    /// <summary>
    /// The inspectors for types that do not inspect themselves. The first row whose type the
    /// object is an instance of wins, so specific types come before the interfaces.
    /// </summary>
    public static class ScriptInspectors
    {
        /// <summary>
        /// Order matters. The dfControl row follows the other df rows so those match first.
        /// IDictionary comes before IList, so a type implementing both is inspected as a
        /// dictionary. IFormattable comes last and catches numbers and dates. A GameObject reuses
        /// its existing GameObjectInspector component and gets one added only when it has none.
        /// </summary>
        static readonly (Type type, Func<object, IScriptInspectable> create)[] INSPECTORS =
        {
            (typeof(FixedPointNumber), o => new FixedPointNumberInspector(o)),
            (typeof(UnityEngine.Vector2), o => new global::Vector2Inspector(o)),
            (typeof(UnityEngine.Vector3), o => new global::Vector3Inspector(o)),
            (typeof(UnityEngine.AnimationState), o => new global::AnimationStateInspector(o)),
            (typeof(UnityEngine.BoxCollider), global::BoxColliderInspector.Create),
            (typeof(UnityEngine.Color32), o => new global::Color32Inspector(o)),
            (typeof(UnityEngine.Bounds), o => new global::BoundsInspector(o)),
            (typeof(UnityEngine.ParticleSystem), o => new global::ParticleSystemInspector(o)),
            (typeof(UnityEngine.Camera), global::CameraInspector.Create),
            (typeof(global::dfButton), global::DFButtonInspector.Create),
            (typeof(global::dfLabel), global::DFLabelInspector.Create),
            (typeof(global::dfPanel), global::DFPanelInspector.Create),
            (typeof(global::dfProgressBar), global::DFProgressBarInspector.Create),
            (typeof(global::dfSprite), global::DFSpriteInspector.Create),
            (typeof(global::dfTextbox), global::DFTextboxInspector.Create),
            (typeof(global::dfTextureSprite), global::DFTextureSpriteInspector.Create),
            (typeof(global::dfControl), global::DFControlInspector.Create),
            (typeof(UnityEngine.GameObject), o => { var inspector = ((UnityEngine.GameObject)o).GetComponent<global::GameObjectInspector>(); return inspector != null ? inspector : ((UnityEngine.GameObject)o).AddComponent<global::GameObjectInspector>(); }),
            (typeof(FVector2), o => new FVector2Inspector(o)),
            (typeof(BFColor), o => new BFColorInspector(o)),
            (typeof(DictionaryEntry), o => new DictionaryEntryInspector(o)),
            (typeof(IVector3), o => new IVector3Inspector(o)),
            (typeof(ITransform), o => new ITransformInspector(o)),
            (typeof(DelegateInspector.GetDelegate), o => new DelegateInspector((DelegateInspector.GetDelegate)o)),
            (typeof(IDictionary), o => new IDictionaryInspector(o)),
            (typeof(IList), o => new IListInspector(o)),
            (typeof(IFormattable), o => new IFormattableInspector(o)),
        };

        /// <summary>
        /// Keyed by runtime type. A type that no row matches stores a null factory, so later misses
        /// for that type are not rescanned.
        /// </summary>
        static readonly ConcurrentDictionary<Type, Func<object, IScriptInspectable>> _byType = new ConcurrentDictionary<Type, Func<object, IScriptInspectable>>();

        /// <summary>
        /// Null when no inspector fits (or for null).
        /// </summary>
        public static IScriptInspectable Get(object object_)
        {
            if (object_ == null) return null;
            // Array.Find returns a default tuple when no row matches, and that tuple's create is
            // null; GetOrAdd caches this too.
            var create = _byType.GetOrAdd(object_.GetType(), type => Array.Find(INSPECTORS, row => row.type.IsAssignableFrom(type)).create);
            // A null factory means no inspector, which is reported as null rather than as an
            // exception.
            return create == null ? null : create(object_);
        }
    }
}
