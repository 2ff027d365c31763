using System.Text.Json;

namespace Lib.Base
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Deep copy through JSON.
        /// </summary>
        public static T JsonClone<T>(this T obj)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(obj));
        }
    }
}
