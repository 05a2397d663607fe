using System.Collections.Generic;
using System.Text;
using NServiceKit.Text;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// Serializes objects to and from JSV strings and UTF-8 bytes, as the measurement blobs hold them.
    /// </summary>
    public static class SerializationExtensions
    {
        public static string SerializeToString<T>(this T value)
        {
            return TypeSerializer.SerializeToString(value);
        }

        public static T DeserializeFromString<T>(this string value)
        {
            return TypeSerializer.DeserializeFromString<T>(value);
        }

        public static byte[] SerializeToBytes<T>(this T value)
        {
            return Encoding.UTF8.GetBytes(value.SerializeToString());
        }

        public static Dictionary<string, object> DeserializeDictionaryFromBytes(this byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes).DeserializeFromString<Dictionary<string, object>>();
        }
    }
}
