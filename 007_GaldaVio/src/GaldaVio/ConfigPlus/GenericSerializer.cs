using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Deep copies of serializable objects.
    /// </summary>
    internal static class GenericSerializer
    {
        /// <summary>
        /// Returns a deep copy of the object, made by serialising and deserialising it.
        /// </summary>
        public static T Clone<T>(T source)
        {
            if (source == null)
                return default(T);
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
