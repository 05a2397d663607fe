// Stand-in for NServiceKit.Text, which no registry serves: the TypeSerializer calls the engine makes,
// handed on to the served ServiceStack.Text, which writes and reads the same JSV format.
namespace NServiceKit.Text
{
    /// <summary>
    /// Serializes objects to and from JSV strings.
    /// </summary>
    public static class TypeSerializer
    {
        public static string SerializeToString<T>(T value)
        {
            return ServiceStack.Text.TypeSerializer.SerializeToString(value);
        }

        public static T DeserializeFromString<T>(string value)
        {
            return ServiceStack.Text.TypeSerializer.DeserializeFromString<T>(value);
        }
    }
}
