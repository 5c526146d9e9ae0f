using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.SharePoint.Administration;

namespace xcStandardLib
{
    /// <summary>
    /// The stored stamps (xcFarm.STAMP, Build.STAMP) as bytes, and the key the product's own services
    /// check on each call (the header the farm's timer jobs and receivers send: the web application type name).
    /// </summary>
    public class xcActionStd
    {
        public static byte[] Serialize(object value)
        {
            if (value == null)
            {
                return null;
            }
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, value);
                return ms.ToArray();
            }
        }

        public static object DeSerialize(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                return bf.Deserialize(ms);
            }
        }

        public static string rAction()
        {
            return typeof(SPWebApplication).ToString();
        }

        public static bool vAction(string key)
        {
            return key == rAction();
        }

        public static string GetHeader()
        {
            return rAction();
        }

        public static bool vAction2(string headerValue)
        {
            return vAction(headerValue);
        }
    }
}
