using System.IO;
using System.Xml.Serialization;

namespace xcAdmin.Logic
{
    /// <summary>
    /// Reads an object of type T from an XML file written by XmlSerializer.
    /// </summary>
    public static class XmlGenericSerializer
    {
        public static T Deserialize<T>(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
