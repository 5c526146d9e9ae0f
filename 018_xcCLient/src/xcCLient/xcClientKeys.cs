/*
 * Edits values in an existing XML config file in place. Each method loads the file, walks the
 * child nodes of the first matching section and updates attributes of entries whose identifying
 * attribute matches. The file is saved, and its cached section refreshed, only when something
 * matched. Missing keys are never added, and any exception is printed to the console instead of
 * thrown, so callers cannot tell success from failure.
 */
using System;
using System.Configuration;
using System.Xml;



namespace xcClient
{
    public class xcClientKeys
    {
        public void SaveToAppSettingKey(string filename, string key, string value)
        {
            SetKey(filename, "//appSettings", key, value);
        }

        /// <summary>
        /// section is an XPath and only its first match is used; for example, "//appSettings" picks
        /// the first appSettings element anywhere. Every child with a matching key is updated, so
        /// duplicates all receive the value.
        /// </summary>
        public void SetKey(string filename, string section, string key, string value)
        {

            try
            {
                XmlDocument sourcedoc = null;
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.IgnoreWhitespace = true;
                // Comments and whitespace are dropped at load, so saving writes the file back
                // without them.
                readerSettings.IgnoreComments = true;

                XmlReader reader = XmlReader.Create(filename, readerSettings);
                sourcedoc = new XmlDocument();
                sourcedoc.Load(reader);
                reader.Close();

                bool foundkey = false;
                foreach (XmlNode node in sourcedoc.SelectNodes(section)[0].ChildNodes)
                {
                    if (node.Attributes.Count > 0 &&
                        node.Attributes.GetNamedItem("key").Value == key)
                    {
                        foundkey = true;
                        node.Attributes.GetNamedItem("value").Value = value;
                    }

                }
                if (foundkey)
                {
                    sourcedoc.Save(filename);
                    // Refreshing makes ConfigurationManager reread appSettings on its next access
                    // in this process.
                    ConfigurationManager.RefreshSection("appSettings");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Same flow as SetKey for the connectionStrings section: it matches on the name attribute
        /// and updates connectionString.
        /// </summary>
        public void SetXCAdminConnectionString(string filename, string value)
        {
            string section = "connectionStrings";
            string connname = "xcAdminConnectionString";

            try
            {
                XmlDocument sourcedoc = null;
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.IgnoreWhitespace = true;
                readerSettings.IgnoreComments = true;

                XmlReader reader = XmlReader.Create(filename, readerSettings);
                sourcedoc = new XmlDocument();
                sourcedoc.Load(reader);
                reader.Close();

                bool foundkey = false;
                foreach (XmlNode node in sourcedoc.SelectNodes("//" + section)[0].ChildNodes)
                {
                    if (node.Attributes.Count > 0 &&
                        node.Attributes.GetNamedItem("name").Value == connname)
                    {
                        foundkey = true;
                        node.Attributes.GetNamedItem("connectionString").Value = value;
                    }

                }
                if (foundkey)
                {
                    sourcedoc.Save(filename);
                    // Refreshes connectionStrings so later reads through ConfigurationManager in
                    // this process reload it.
                    ConfigurationManager.RefreshSection(section);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
