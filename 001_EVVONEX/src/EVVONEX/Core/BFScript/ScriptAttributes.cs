using System;

namespace EVVONEX.Core.BFScript
{
    /// <summary>
    /// Exposes a method to scripts under Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptMethodAttribute : Attribute
    {
        public readonly string Name;

        public ScriptMethodAttribute(string name_)
        {
            Name = name_;
        }
    }

    /// <summary>
    /// Defaults for a script method's trailing parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DefaultParamsAttribute : Attribute
    {
        public readonly object[] Defaults;

        public DefaultParamsAttribute(params object[] defaults_)
        {
            Defaults = defaults_;
        }
    }

    /// <summary>
    /// The type a script value of this class converts to, and whether it converts implicitly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptValueTypeAttribute : Attribute
    {
        public readonly Type Type;
        public readonly bool Implicit;

        public ScriptValueTypeAttribute(Type type_, bool implicit_ = false)
        {
            Type = type_;
            Implicit = implicit_;
        }
    }
}
