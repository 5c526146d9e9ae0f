/*
 * Updates the value attribute of matching key entries in an XML configuration file and reloads
 * appSettings when anything changed. The section argument is an XPath, and only the first node it
 * selects is scanned.
 */
using System;
using System.Configuration;
using System.Xml;

namespace xcCLient
{
    public class ConfigKeys
    {
        public void SetKey(String filename, String section, String key, String value)
        {
            try
            {
                XmlDocument xmlDoc = null;
                XmlReaderSettings rdrSettings = new XmlReaderSettings();
                rdrSettings.IgnoreWhitespace = true;
                rdrSettings.IgnoreComments = true;

                // Comments and whitespace are dropped on load, so a saved file has neither.
                XmlReader rdr = XmlReader.Create(filename, rdrSettings);
                xmlDoc = new XmlDocument();
                xmlDoc.Load(rdr);
                rdr.Close();

                bool hasBeenUpdated = false;
                // The section is an XPath; if it matches nothing, nodes[0] is null and the error
                // is passed on to the caller below.
                XmlNodeList nodes = xmlDoc.SelectNodes(section);

                XmlNode myNode = nodes[0];

                foreach (XmlNode curNode in myNode.ChildNodes)
                {
                    if (curNode.Attributes.Count > 0)
                    {
                        // Every child with attributes must carry key and value attributes, or the
                        // lookup throws and nothing is saved; all children with the key are
                        // updated, not only the first.
                        if (curNode.Attributes.GetNamedItem("key").Value == key)
                        {
                            hasBeenUpdated = true;
                            curNode.Attributes.GetNamedItem("value").Value = value;
                        }
                    }
                }

                if (hasBeenUpdated == true)
                {
                    // The file is written only when a key matched; otherwise it stays untouched.
                    xmlDoc.Save(filename);
                    // Reload the application configuration.
                    ConfigurationManager.RefreshSection("appSettings");

                    // Verify the change.
                    AppSettingsSection
                        section2 = (AppSettingsSection)ConfigurationManager.GetSection("appSettings");
                } 
            }
            catch (Exception exc)
            {
                String writeError = "SetKey: filename='" + filename + "'; Section='" + section + "'; key=''; value='" +
                    value + "';  Error: " + exc.ToString();
                Console.WriteLine(exc.ToString());
                // The error is printed to the console and rethrown to the caller.
                throw;
            }
        }
    }
}
