/*
 * Prepares a game object's lights for scripting. It first makes sure each Light component found
 * under the object carries a BFLight. Then, for each proto light, it creates a new GameObject with
 * its own BFLight, wraps it in a ScriptableUXLight and copies the proto's colour, range,
 * intensity, enabled flag, culling mask and optional position into it. It returns the wrappers
 * keyed by proto light name. It returns null when protoLights_ is null, though the BFLight
 * components are still added.
 */
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Unity;
using UnityEngine;

public static class ScriptableUXLightExtensions
{
    public static Dictionary< string, ScriptableUXLight > CreateScriptLights( this Dictionary< string, ProtoLight > protoLights_, IScriptInspectable context_, GameObject gameObject_ )
    {
        // GetComponentsInChildren also searches gameObject_ itself. With no argument, Unity skips
        // inactive children.
        Light[] lights_ = gameObject_.GetComponentsInChildren< Light >();
        foreach ( Light light in lights_ )
        {
            var script_light_ = light.gameObject.GetComponent< BFLight >();
            if ( script_light_ == null )
            {
                light.gameObject.AddComponent< BFLight >();
            }
        }
        Dictionary< string, ScriptableUXLight > scriptLights_ = null;
        if ( protoLights_ != null )
        {
            scriptLights_ = new Dictionary< string, ScriptableUXLight >( protoLights_.Count );
            // An existing "ScriptLights" child is reused, so repeated calls do not create a second
            // holder.
            var lightsHolder_        = gameObject_.GetNamedChild( "ScriptLights" );
            if ( lightsHolder_ == null )
            {
                lightsHolder_ = new GameObject( "ScriptLights" );
                lightsHolder_.transform.parent = gameObject_.transform;
            }
            foreach ( KeyValuePair< string, ProtoLight > entry_ in protoLights_ )
            {
                ProtoLight protoLight = entry_.Value;
                var lightObj_ = new GameObject( protoLight.Name );
                var script_light_ = lightObj_.AddComponent< BFLight >();
                var scriptLight_  = new ScriptableUXLight( script_light_ );
                // A light goes under the child named by its Parent. If no such child exists, it
                // goes under the ScriptLights holder.
                lightObj_.transform.parent = gameObject_.GetNamedChild< Transform >( protoLight.Parent ) ?? lightsHolder_.transform;
                scriptLight_.Color.Set( protoLight.Color );
                scriptLight_.Range.Set( protoLight.Range );
                scriptLight_.Intensity.Set( protoLight.Intensity );
                scriptLight_.Enabled.Set( protoLight.Enabled );
                scriptLight_.CullingMask.Set( ScriptableUXLight.ParseCullingMaskDescription( protoLight.Culling ) );
                // The position is set only when the proto gives one. It is evaluated against
                // context_, so it can depend on script values.
                if ( protoLight.Position != null )
                    scriptLight_.Position.Set( protoLight.Position.EvaluateAs< FVector3 >( context_ ) );
                // Entries are keyed by protoLight.Name, not by the dictionary key. A second light
                // with the same name replaces the first entry, but its GameObject stays in the
                // scene.
                scriptLights_[ protoLight.Name ] = scriptLight_;
            }
        }
        return scriptLights_;
    }
}
