/*
 * Converts objects to and from JSON text with DataContractJsonSerializer over an in-memory stream,
 * using UTF-8 in both directions, so ReadToObject can parse what WriteFromObject produced for the
 * same type.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace NorthernLights
{
    public class Serializer
    {
        public static string WriteFromObject<T>(T obj)
        {
            MemoryStream memoryStream = new MemoryStream();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            serializer.WriteObject(memoryStream, obj);
            // ToArray copies the bytes out before the stream is closed.
            byte[] json = memoryStream.ToArray();
            memoryStream.Close();

            return Encoding.UTF8.GetString(json, 0, json.Length);
        }

        public static T ReadToObject<T>(string json)
        {
            MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(json));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            T obj = (T)serializer.ReadObject(memoryStream);
            memoryStream.Close();

            return obj;
        }
    }
}
