namespace galsaRio.Logic
{
    /// <summary>
    /// CoreCommon.DeserializeXMLToObject called on the XML text itself.
    /// </summary>
    public static class XmlStringExtensions
    {
        public static T DeserializeXMLToObject<T>(this string xml) where T : class, new()
        {
            return CoreCommon.DeserializeXMLToObject<T>(xml);
        }
    }
}
