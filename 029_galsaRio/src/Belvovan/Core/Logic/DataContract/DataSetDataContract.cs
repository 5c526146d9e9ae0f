/*
 * Serializable contracts for a tabular report result. It carries a name, column names and types,
 * rows held as lists of strings, its report settings and the names of the settings available to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.DataContract
{
    /// <summary>
    /// DataContractSerializer does not run field initializers when it deserializes, so a list
    /// absent from the payload stays null rather than empty.
    /// </summary>
    [DataContract]
    public class DataSetDataContract
    {
        [DataMember]
        public String Name;
        [DataMember]
        public List<String> ColumnNames = new List<string>();
        [DataMember]
        public List<String> ColumnTypes = new List<String>();
        [DataMember]
        public List<List<String>> data = new List<List<string>>();
        [DataMember]
        public ReportSettingsDataContract Settings = new ReportSettingsDataContract();
        [DataMember]
        public List<String> AvailableNamedSettings = new List<String>();
    }

    [DataContract]
    public class ReportSettingsDataContract
    {
        [DataMember]
        public String ReportName;
        [DataMember]
        public String DataSetName;
        [DataMember]
        public String Name;
        [DataMember]
        public String settings;
    }
}
