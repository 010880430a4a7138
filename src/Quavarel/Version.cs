/*
 * Parses, packs, formats and compares four-part versions. Each part sits in one byte of a uint
 * with major highest, so comparison, equality and hashing all reduce to the packed integer. Null
 * equals only null and sorts before any version.
 */
using System;
using System.Globalization;

namespace Quavarel
{
    /// <summary>
    /// A version "major.minor.patch[.build]", each part 0-255, packed into one uint (major in the highest byte).
    /// </summary>
    public class Version : IComparable<Version>, IEquatable<Version>
    {
        #region Variables
        protected uint packed;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves packed at zero, which is 0.0.0.
        /// </summary>
        public Version()
        {
        }

        public Version(uint packed)
        {
            this.packed = packed;
        }

        public Version(string version)
        {
            if (!string.IsNullOrEmpty(version))
            {
                string[] parts = version.Trim().Split('.');
                // Parts past the fourth are ignored, and a part that fails to parse, such as "a",
                // stays 0 while later parts keep their place. Example: "1.2.3" packs 1<<24 | 2<<16
                // | 3<<8 = 0x01020300.
                for (int i = 0; i < parts.Length && i < 4; i++)
                {
                    uint part;
                    if (uint.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out part))
                    {
                        // Values above 255 are clamped rather than spilling into the next byte, so
                        // "1.300" becomes 1.255.
                        packed |= (Math.Min(part, 255u) << (24 - 8 * i));
                    }
                }
            }
        }
        #endregion

        #region Properties
        public uint AsUInt { get { return packed; } }

        private int Major { get { return (int)((packed >> 24) & 0xFF); } }
        private int Minor { get { return (int)((packed >> 16) & 0xFF); } }
        private int Patch { get { return (int)((packed >> 8) & 0xFF); } }
        private int Build { get { return (int)(packed & 0xFF); } }

        public string AsString
        {
            get { return Build == 0 ? ToString("x.y.z") : ToString("x.y.z.w"); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Formats with x, y, z and w standing for the major, minor, patch and build numbers.
        /// </summary>
        public string ToString(string format)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            // Any other character is copied as is, so "vx.y" gives "v1.2" for 1.2.0; a null format
            // yields an empty string.
            foreach (char c in format ?? string.Empty)
            {
                switch (c)
                {
                    case 'x': result.Append(Major); break;
                    case 'y': result.Append(Minor); break;
                    case 'z': result.Append(Patch); break;
                    case 'w': result.Append(Build); break;
                    default: result.Append(c); break;
                }
            }
            return result.ToString();
        }

        public override string ToString()
        {
            return AsString;
        }

        public int CompareTo(Version other)
        {
            // Because major is the top byte, plain uint comparison orders by major, then minor,
            // patch and build, so 1.10.0 is greater than 1.9.255.
            return ReferenceEquals(other, null) ? 1 : packed.CompareTo(other.packed);
        }

        public bool Equals(Version other)
        {
            return !ReferenceEquals(other, null) && packed == other.packed;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Version);
        }

        public override int GetHashCode()
        {
            // Unchecked lets majors of 128 and up wrap to negative ints; equal versions still hash
            // equal.
            return unchecked((int)packed);
        }
        #endregion

        #region Operators
        public static explicit operator Version(uint packed)
        {
            return new Version(packed);
        }

        public static bool operator ==(Version lhs, Version rhs)
        {
            // The reference check comes first so that comparing with null never calls a method on
            // a null operand.
            return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
        }

        public static bool operator !=(Version lhs, Version rhs)
        {
            return !(lhs == rhs);
        }

        public static bool operator <(Version lhs, Version rhs)
        {
            return Compare(lhs, rhs) < 0;
        }

        public static bool operator >(Version lhs, Version rhs)
        {
            return Compare(lhs, rhs) > 0;
        }

        public static bool operator <=(Version lhs, Version rhs)
        {
            return Compare(lhs, rhs) <= 0;
        }

        public static bool operator >=(Version lhs, Version rhs)
        {
            return Compare(lhs, rhs) >= 0;
        }

        private static int Compare(Version lhs, Version rhs)
        {
            // Null sorts below any version and equal to null, matching CompareTo, which ranks any
            // version above null.
            return ReferenceEquals(lhs, null) ? (ReferenceEquals(rhs, null) ? 0 : -1) : lhs.CompareTo(rhs);
        }
        #endregion
    }
}
