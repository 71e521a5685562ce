using System;
using System.Globalization;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core.Localization {
    /// <summary>
    /// Text in the player's language, as loaded from the localization data; reads as a string
    /// (formatted, its text), and scripts inspect it as a formattable.
    /// </summary>
    public class LocalizedString : IBFSerializable, IFormattable {
        /// <summary>
        /// The shared empty text; callers compare against it by reference.
        /// </summary>
        public static readonly LocalizedString Empty = new LocalizedString(string.Empty);

        /// <summary>
        /// The culture numbers and dates are formatted with.
        /// </summary>
        public static CultureInfo LocaleCultureInfo = CultureInfo.InvariantCulture;

        public string Text { get; private set; }

        /// <summary>The text, as the screens read it.</summary>
        public string Str { get { return Text; } }

        /// <summary>
        /// True for text made by Invalid, which carries a message that is not localized.
        /// </summary>
        public bool IsInvalid { get; private set; }

        public LocalizedString() {
            Text = string.Empty;
        }

        public LocalizedString(string text_) {
            Text = text_ ?? string.Empty;
        }

        /// <summary>
        /// Wraps an unlocalized (diagnostic) message.
        /// </summary>
        public static LocalizedString Invalid(string message_) {
            return new LocalizedString(message_) { IsInvalid = true };
        }

        /// <summary>
        /// Groups digits in the locale's way; abbreviated, 10,000 and up read as 12K and 1.5M.
        /// </summary>
        public static string FormatNumber(long number_, bool abbreviate_ = false) {
            var abs = System.Math.Abs((double)number_);
            if (abbreviate_ && abs >= 1000000) {
                return (number_ / 1000000.0).ToString("0.#", LocaleCultureInfo) + "M";
            }
            if (abbreviate_ && abs >= 10000) {
                return (number_ / 1000.0).ToString("0.#", LocaleCultureInfo) + "K";
            }
            return number_.ToString("N0", LocaleCultureInfo);
        }

        public static implicit operator string(LocalizedString value_) {
            return value_ != null ? value_.Text : null;
        }

        public static implicit operator LocalizedString(string text_) {
            return text_ != null ? new LocalizedString(text_) : null;
        }

        /// <summary>The text with its placeholders ({0}, {1}...) filled by the arguments.</summary>
        public string Format(params object[] args_) {
            return string.Format(LocaleCultureInfo, Text, args_);
        }

        public override string ToString() {
            return Text;
        }

        public string ToString(string format_, IFormatProvider provider_) {
            return Text;
        }

        public byte VERSION { get { return 0; } }

        public void Serialize(IBFMemberSerializer s) {
            s.SerializeMember("text", Text);
        }

        public void Deserialize(byte version_, string member_, object value_) {
            switch (member_) {
                case "text": Text = (string)value_ ?? string.Empty; break;
                default: throw new InvalidOperationException("unexpected member '" + member_ + "'");
            }
        }

        public void PreObjectSerialize() { }
        public void PostObjectDeserialize() { }
        public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
    }
}
