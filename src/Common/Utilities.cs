/*
 * Reads a file relative to the application's base directory, either returning its raw text or
 * deserializing its JSON into a requested type with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Authentication.BusinessService.Common
{
    [ExcludeFromCodeCoverage]
    public class Utilities
    {
        public static T GetObjectFromJson<T>(string filePath)
        {
            // Path.Combine ignores the base directory when filePath is absolute, so callers may
            // pass either form.
            using (StreamReader reader = new StreamReader(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, filePath)))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }
        public static string GetContentFromJson(string filePath)
        {
            using (StreamReader reader = new StreamReader(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, filePath)))
            {
                // Returns the whole file as text, with no JSON parsing despite the method name.
                return reader.ReadToEnd();
            }
        }
    }
}
