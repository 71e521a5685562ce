/*
 * Lets TypeConverter callers read a gettable as the type of its current value. The value is
 * unwrapped on each ConvertTo call and then converted with the standard Convert routines.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using EVVONEX.Core.Values;

namespace EVVONEX.Core.Converters
{
    /// <summary>
    /// Converts a gettable to a type its current value converts to.
    /// </summary>
    public class GettableConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context_, Type destinationType_)
        {
            // Claims every destination type, so an impossible conversion only shows up as an
            // exception from Convert.ChangeType in ConvertTo.
            return true;
        }

        public override object ConvertTo(ITypeDescriptorContext context_, CultureInfo culture_, object value_, Type destinationType_)
        {
            // Only one level is unwrapped. A null result, or one already of the asked type, is
            // returned as is, so a gettable yielding int 3 asked for int gives 3 back unchanged.
            var value = value_ is IGettable ? ((IGettable)value_).Get() : value_;
            if (value == null || destinationType_.IsInstanceOfType(value)) return value;
            return destinationType_ == typeof(string) ? Convert.ToString(value, culture_) : Convert.ChangeType(value, destinationType_, culture_);
        }
    }
}
