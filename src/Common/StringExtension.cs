/*
 * Substitutes placeholder keys in a string with their values, so templated text such as email
 * bodies and subjects can be filled in.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Authentication.BusinessService.Common
{
    [ExcludeFromCodeCoverage]
    public static class StringExtension
    {
        public static string FindandReplace(this string inputText, IDictionary<string, object> placeHolderValues)
        {
            if (string.IsNullOrEmpty(inputText))
                return inputText;

            // Keys are applied in dictionary order, each replacing every occurrence in the running
            // result; a null value throws when ToString is called.
            return placeHolderValues.Keys.Aggregate(inputText, (current, key) => current.Replace(key, placeHolderValues[key].ToString()));
        }
    }
}
