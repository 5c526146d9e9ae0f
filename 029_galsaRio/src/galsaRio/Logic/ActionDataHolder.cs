/*
 * Carries the settings every action shares: the tree selection, a user profile property name and
 * value, collected warnings, the scheduling user and the list and item propagation flags.
 * Subclasses add their own settings and override DeserializeFromXML, calling this version first so
 * the common values are restored before their own. Warnings gather in sWarnings through
 * addWarning. The generic Serialize and Deserialize helpers move any XmlSerializer-compatible
 * object to and from a file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data;
using System.Xml;
using Belvovan.CommonCore;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.XPath;
using Belvovan.Core.Logic;


namespace galsaRio.Logic
{
    [Serializable]
    [DataContract]
    public class ActionDataHolder : XMLDeserializable
    {
        /// <summary>
        /// Left out of XmlSerializer output, and DeserializeFromXML does not read it back, so a
        /// restored holder keeps whatever list it was created with.
        /// </summary>
        [XmlIgnore]
        public List<PTTreeNode> selection = new List<PTTreeNode>();

        public string userProfilePropertyName = string.Empty;
        public string userProfilePropertyValue = string.Empty;
        /// <summary>
        /// Grows by one line per addWarning call. DeserializeFromXML overwrites it whole, so
        /// restoring drops any warnings added before.
        /// </summary>
        public string sWarnings = "";
        public string sScheduledCurrentUser = "";


        public bool blnPropagate2Lists = false;
        public bool blnPropagate2Items = false;

        
        private List<string> validationMessages = new List<string>();

        
        /// <summary>
        /// Adds the two string columns Section and Value. A DataTable rejects duplicate column
        /// names, so calling this twice on the same table throws.
        /// </summary>
        public virtual void BuildDisplayTable(DataTable table, int VersionNumber)  
        {
            DataColumn column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "Section";
            column.Caption = "Section";
            column.ReadOnly = false;
            column.Unique = false;
            // Add the Column to the DataColumnCollection.
            table.Columns.Add(column);

            // Create second column.
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "Value";
            column.AutoIncrement = false;
            column.Caption = "Value";
            column.ReadOnly = false;
            column.Unique = false;
            // Add the column to the table.
            table.Columns.Add(column);

        }

        /// <summary>
        /// Std function to be called by all actions to a log warning 
        /// </summary>
        /// <param name="Warning"></param>
        public void addWarning(String Warning)
        {
            // Example: addWarning("A") then addWarning("B") leaves A, a newline, B and a newline,
            // because each warning ends with Environment.NewLine.
            sWarnings += Warning + Environment.NewLine;
        }

        /// <summary>
        /// The serializer is built for the declared type T. The target file is created or
        /// overwritten, and the writer is closed even when serialization throws.
        /// </summary>
        public virtual void Serialize<T>(T o, String fileName)
        {
            TextWriter textWriter = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                textWriter = new StreamWriter(fileName);
                serializer.Serialize(textWriter, o);
            }
            finally
            {
                if (textWriter != null)
                    textWriter.Close();
            }
        }

        public virtual T Deserialize<T>(String fileName)
        {
            XmlTextReader reader = null;
            T deSerializedObject =default(T);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                reader = new XmlTextReader(fileName);
                // With DTDs prohibited, a file that declares one fails with an XmlException
                // instead of having its DTD processed.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                deSerializedObject = (T)serializer.Deserialize(reader);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return deSerializedObject;
        }

        /// <summary>
        /// Reads each common value by element name through CoreCommon. Subclasses such as
        /// PIIAnalysisData call this first and then read their own elements.
        /// </summary>
        public virtual void DeserializeFromXML(XmlNode doc)
        {
            userProfilePropertyName = CoreCommon.GetDMString(doc, "userProfilePropertyName");
            userProfilePropertyValue = CoreCommon.GetDMString(doc, "userProfilePropertyValue");
            sWarnings = CoreCommon.GetDMString(doc, "sWarnings");
            sScheduledCurrentUser = CoreCommon.GetDMString(doc, "sScheduledCurrentUser");

            blnPropagate2Lists = CoreCommon.GetDMBool(doc, "blnPropagate2Lists");
            blnPropagate2Items = CoreCommon.GetDMBool(doc, "blnPropagate2Items");

        }


    }
}
