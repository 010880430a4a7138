/*
 * Wraps a string together with a 32-bit djb2-style hash of it, and compares, equates and hashes
 * instances by that number only. Assigning AsString, directly or through the implicit conversion
 * from string, recomputes AsInt.
 */
namespace Quavarel
{
    using System;
    
    public class Hash : IComparable
    {
        /// <summary>
        /// A Hash built here has AsInt 0 and an empty AsString, which differs from a Hash of the
        /// empty string, whose AsInt is 5381.
        /// </summary>
        public Hash()
        {
        }

        protected uint asInt;
        public uint AsInt
        {
            get { return asInt; }
        }

        protected string asString;
        public string AsString
        {
            get { return (asString == null) ? string.Empty : asString; }
            set
            {
                asString = value;
                asInt = StringToUInt(asString);
            }
        }

        public override string ToString()
        {
            return (AsString + ", Hash{" + AsInt + "}");
        }

        public virtual int CompareTo(object other)
        {
            if (other is Hash)
            {
                Hash hash = (Hash)other;
                return (AsInt.CompareTo(hash.AsInt));
            }

            // A null argument or any non-Hash argument throws.
            throw (new Exception("Wrong type"));
        }

        public override bool Equals(object obj)
        {
            Hash hash = obj as Hash;
            // Against a non-Hash, this is true only when obj is a boxed uint equal to AsInt; an
            // int with the same value is not equal.
            return (hash != null) ? (AsInt == hash.AsInt) : (AsInt.Equals(obj));
        }

        public override int GetHashCode()
        {
            return (unchecked((int)AsInt));
        }

        public static uint StringToUInt(string str)
        {
            uint hash = 5381;
            for (int i = 0; i < str.Length; ++i)
            {
                // Computes hash * 33 + character, wrapping on overflow in the default unchecked
                // context; "A" gives 5381 * 33 + 65 = 177638. The string must not be null.
                hash = ((hash << 5) + hash) + str[i];
            }

            return (hash);
        }

        public static implicit operator Hash(string str)
        {
            Hash hash = new Hash();
            hash.AsString = str;
            return (hash);
        }
    }
}
