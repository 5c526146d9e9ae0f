/*
 * Data contracts for serialization with DataContractSerializer. CPDataContract carries Account,
 * Token and Chrucken and is the base of the navigation, search, farm-properties and farm
 * contracts, so each of those serializes the three base members together with its own. CPException
 * carries an error message and a stack trace as plain text. ReportDataContract does not derive
 * from the base and holds populated data sets together with the names of parameter datasets. Every
 * property shown here is marked DataMember, so all of them travel on the wire. None of the members
 * has an initializer, so each one stays at its default (null for strings and lists) unless it is
 * set.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.Core.Logic.DataContract
{
    /// <summary>
    /// Because this base class is itself a DataContract, its three members are serialized along
    /// with the members of every derived contract.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CPDataContract
    {
        [System.Runtime.Serialization.DataMember]
        public string Account { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Token { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string Chrucken { get; set; }
    }

    /// <summary>
    /// Holds only two strings, so the receiving side gets the error text rather than an Exception
    /// object.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CPException
    {
        [System.Runtime.Serialization.DataMember]
        public string ErrorMessage { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string StackTrace { get; set; }
    }

    /// <summary>
    /// Declares User and Mode itself; SearchDataContract declares its own copies, and the base
    /// class has neither.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class NavigationDataContract : CPDataContract
    {
        [System.Runtime.Serialization.DataMember]
        public bool IsReport { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool FromSearch { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string SessionId { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string Mode { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool IsFullDiscovery { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string User { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool AddCount { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string Node { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool Refresh { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool IsPickerMode { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool IsShowGroupsWithOutPerms { get; set; }
    }


    [System.Runtime.Serialization.DataContract]
    public class SearchDataContract : CPDataContract
    {
        [System.Runtime.Serialization.DataMember]
        public bool IsMainNav { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string TopType { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string TopGuid { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string NamePattern { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string URLPattern { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string GroupPattern { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool TopNodeOnly { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string User { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string Mode { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool IsShowGroupsWithOutPerms { get; set; }
    }
    /// <summary>
    /// Zone uses a type from the galsaRio.Logic namespace, which must itself be serializable by
    /// DataContractSerializer for this contract to serialize.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class FarmPropertiesDataContract : CPDataContract
    {
        [System.Runtime.Serialization.DataMember]
        public string FarmGuid { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool UserHasAccess { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string CentralAdminUrl { get; set; }
        [System.Runtime.Serialization.DataMember]
        public galsaRio.Logic.CPURLZone Zone { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int MultiFarmVersion { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int Version { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool IsOnline { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool isLowerEnd { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool RestrictContent { get; set; }
        [System.Runtime.Serialization.DataMember]
        public bool isREST { get; set; }
    }

    /// <summary>
    /// Identifies a farm by a Guid here, while FarmPropertiesDataContract uses a string FarmGuid.
    /// DataContractSerializer writes the STAMP byte array as base64 text.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class FarmDataContract : CPDataContract
    {

        [System.Runtime.Serialization.DataMember]
        public Guid FARMGUID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string FARMNAME  { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string URL { get; set; }

        [System.Runtime.Serialization.DataMember]
        public byte[] STAMP { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string CHANGEMANAGERURL { get; set; }
    }

    /// <summary>
    /// Carries no Account or Token because it has no base contract. Each xcPopulatedDataSet element
    /// is itself a data contract that wraps a DataSet.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class ReportDataContract 
    {   [System.Runtime.Serialization.DataMember]
        public List<Core.Logic.Scheduling.xcPopulatedDataSet> PopulatedDataSets { get; set; }
            [System.Runtime.Serialization.DataMember]
        public List<string> ParameterDatasets { get; set; } 

    }
}
