// Stand-in for the maker's Lolagrove.Utilities.DataAccess.Core package, which no registry serves:
// converts a text to the type asked for, dates in the format given.
using System;
using System.Globalization;

namespace Lolagrove.Utilities.DataAccess.Core
{
    public static class ConversionExtension
    {
        public static T ToType<T>(this string value, string format)
        {
            if (typeof(T) == typeof(DateTime))
                return (T)(object)DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);

            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
