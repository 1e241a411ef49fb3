using System;

namespace CryingSuns.Tools
{
    public static class StringTools
    {
        /// <summary>
        /// The value of the enum T named _string (case ignored).
        /// </summary>
        public static T ToEnum<T>(string _string) where T : struct
        {
            // Spaces around the name are trimmed first; a name that matches no member of T makes
            // Enum.Parse throw.
            return (T)Enum.Parse(typeof(T), _string.Trim(), true);
        }
    }
}
