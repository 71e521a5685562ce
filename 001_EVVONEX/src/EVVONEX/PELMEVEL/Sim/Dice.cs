/*
 * Rolls a total as Bonus plus each Die's roll, where a Die rolls Count times and each roll is 1 +
 * rand_.Int() % Sides. Both classes save their members by name and throw on unknown names when
 * loading. Dice leaves out a zero Bonus, which loads back as the field's default of 0.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.Sim
{
    /// <summary>
    /// A roll such as 2d6+1: the sum of its dice plus Bonus.
    /// </summary>
    public class Dice : IBFSerializable
    {
        public List<Die> Dies = new List<Die>();
        public int Bonus;

        public int Roll(EVVONEX.Core.Random rand_)
        {
            // Starts from Bonus, so an empty Dies list gives just Bonus; for example, a bare +3
            // rolls 3.
            int total = Bonus;
            foreach (var die in Dies) total += die.Roll(rand_);
            return total;
        }

        public byte VERSION { get { return 0; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            serializer_.SerializeMember("Dies", Dies);
            if (Bonus != 0) serializer_.SerializeMember("Bonus", Bonus);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Dies": Dies = (List<Die>)value_; break;
                case "Bonus": Bonus = Convert.ToInt32(value_); break;
                // Any other member name throws InvalidOperationException, so data with extra
                // members fails to load.
                default: throw new InvalidOperationException("unexpected member '" + member_ + "'");
            }
        }

        public void PreObjectSerialize() { }
        public void PostObjectDeserialize() { }
        public bool MemberDeserializationError(string member_, Exception exception_) { return false; }

        /// <summary>
        /// Count dice of Sides sides each, numbered 1 to Sides.
        /// </summary>
        public class Die : IBFSerializable
        {
            /// <summary>
            /// The defaults of 1 and 6 apply only to new dice; Serialize always writes both fields,
            /// so loaded dice keep their saved values.
            /// </summary>
            public int Count = 1;
            public int Sides = 6;

            public int Roll(EVVONEX.Core.Random rand_)
            {
                int total = 0;
                // Example: with Count 2, Sides 6 and rand_.Int() returning 13 then 4, the result
                // is (1 + 1) + (1 + 4) = 7. For non-negative rand_.Int() results each roll lies in
                // 1 to Sides, and Sides 0 throws DivideByZeroException.
                for (int i = 0; i < Count; i++) total += 1 + rand_.Int() % Sides;
                return total;
            }

            public byte VERSION { get { return 0; } }

            public void Serialize(IBFMemberSerializer serializer_)
            {
                serializer_.SerializeMember("Count", Count);
                serializer_.SerializeMember("Sides", Sides);
            }

            public void Deserialize(byte version_, string member_, object value_)
            {
                switch (member_)
                {
                    case "Count": Count = Convert.ToInt32(value_); break;
                    case "Sides": Sides = Convert.ToInt32(value_); break;
                    default: throw new InvalidOperationException("unexpected member '" + member_ + "'");
                }
            }

            public void PreObjectSerialize() { }
            public void PostObjectDeserialize() { }
            public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
        }
    }
}
