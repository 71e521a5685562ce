/*
 * Adds a typed parameter lookup with a fallback default to UX objects.
 */
using UnityEngine;
using EVVONEX;
using EVVONEX.Core;

public static class UXObjectExtensions{
    public static T Param<T>(this UXObject uxObject_, string name_, T default_ = default(T))
    {
        // A null object returns default_ without reading Params.
        return uxObject_ != null ? uxObject_.Params.GetOrDefaultAs(name_, default_) : default_;
    }
    }
