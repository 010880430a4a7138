/*
 * Equality, the hash code and ToString all use only the stored hash, so two different strings with
 * the same hash compare equal. The text itself is not kept. Null is hashed as the empty string,
 * which gives the seed 5381.
 */
using System;
using Newtonsoft.Json;

namespace Quavarel
{
    /// <summary>
    /// A string kept as its 32 bit hash, for cheap keys and comparisons. Strings convert to it implicitly.
    /// </summary>
    [Serializable]
    public struct HashedString : IEquatable<HashedString>
    {
        #region Variables
        /// <summary>
        /// The only state, and the only member that JSON serializes, since AsUInt is ignored.
        /// </summary>
        public uint hash;
        #endregion

        #region Constructors
        public HashedString(string str)
        {
            hash = StringToUInt(str ?? string.Empty);
        }
        #endregion

        #region Properties
        [JsonIgnore]
        public uint AsUInt
        {
            get { return hash; }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// The djb2 hash of the string.
        /// </summary>
        public static uint StringToUInt(string str)
        {
            uint result = 5381;
            for (int i = 0; i < str.Length; ++i)
            {
                // This multiplies by 33 and adds the character, wrapping modulo 2^32. For "a"
                // (97): 5381 × 33 + 97 = 177670.
                result = ((result << 5) + result) + str[i];
            }
            return result;
        }

        public static implicit operator HashedString(string str)
        {
            return new HashedString(str);
        }

        public static bool operator ==(HashedString lhs, HashedString rhs)
        {
            return lhs.hash == rhs.hash;
        }

        public static bool operator !=(HashedString lhs, HashedString rhs)
        {
            return lhs.hash != rhs.hash;
        }
        #endregion

        #region Object
        public bool Equals(HashedString other)
        {
            return hash == other.hash;
        }

        public override bool Equals(object obj)
        {
            return obj is HashedString && Equals((HashedString)obj);
        }

        public override int GetHashCode()
        {
            // Reinterprets the bits, so a hash above int.MaxValue gives a negative hash code.
            return unchecked((int)hash);
        }

        public override string ToString()
        {
            // Gives the number, for example "177670" for "a", never the original text.
            return hash.ToString();
        }
        #endregion
    }
}
