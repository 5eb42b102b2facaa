/*
 * Saves a T to a file with BinaryFormatter and restores it, so DeserializeBin reads back what
 * SerializeBin wrote for the same T.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Util
{
    public static class Serializer<T>
    {
        public static void SerializeBin(T obj, string path)
        {
            // File.Create replaces any file already at path.
            using (Stream stream = File.Create(path))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        public static T DeserializeBin(string path)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
