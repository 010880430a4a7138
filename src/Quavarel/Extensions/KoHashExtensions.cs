namespace Quavarel.Extensions
{
    public static class KoHashExtensions
    {
        /// <summary>
        /// The <see cref="HashedString"/> hash of the string.
        /// </summary>
        public static uint StringToUInt(this string str)
        {
            return HashedString.StringToUInt(str);
        }
    }
}
