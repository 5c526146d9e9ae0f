/*
 * Declares plain data-holding classes with no logic of their own: an audit record, a text/value
 * action pair, a setup record, a per-login data record carrying raw DataRow entries, and a
 * per-login cache record with counts and statistics fields. None of them calls or refers to
 * another; they only hold values their callers set.
 */
using System;
using System.Data;
using System.Collections.Generic;


namespace galsaRio.Logic
{
    public class AADAuditClass
    {
        public DateTime EventTime { get; set; }
        public string UserName { get; set; }
        public string displayname { get; set; }
        public int EventSeverity { get; set; }
        public int TriggerLevel { get; set; }
        public int ExpectedLevel { get; set; }
        public int DeltaLevel { get; set; }
        public int ActionRequired { get; set; }
        public string ActionEmail { get; set; }
        public string FarmGuid { get; set; }
    }

    public class AADActionClass
    {
        private string _text;
        private string _value;

        /// <summary>
        /// The parameterless constructor leaves both backing fields null until ActionText or
        /// ActionValue is assigned.
        /// </summary>
        public AADActionClass() { }
        /// <summary>
        /// Stores both strings as given, with no null or empty checks, so the properties return
        /// exactly what was passed.
        /// </summary>
        public AADActionClass(string text, string value)
        {
            _text = text;
            _value = value;
        }

        public string ActionText
        {
            get { return _text; }
            set { _text = value; }
        }

        public string ActionValue
        {
            get { return _value;  }
            set { _value = value;  }
        }
    }

    public class AADSetupClass
    {
        public Guid SetupId { get; set; }
        public int SetupType { get; set; }
        public int SetupSubType { get; set; }
        public int ActionRequired { get; set; }
        public string AlertEmail { get; set; }
        public int Segma { get; set; }
        public int status { get; set; }
    }
    
    public class AADDataClass
    {
        public string login { get; set; }
        public string displayname { get; set; }
        /// <summary>
        /// Kept as a string, unlike AADAuditClass.EventTime, so assigning it does no date parsing
        /// or validation.
        /// </summary>
        public string eventdate { get; set; }
        public int actionstaken { get; set; }
        public int dayofweek { get; set; }
        /// <summary>
        /// Not initialised here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<DataRow> Properties { get; set; }
    }

    public class AADCacheDataClass
    {
        public Guid aadguid { get; set; }
        public string login { get; set; }
        public string displayname { get; set; }
        public int dayofweek { get; set; }
        public int actionstaken { get; set; }
        public int observations { get; set; }
        public int actionstakenpending { get; set; }
        public int observationspending { get; set; }
        public int squaresum { get; set; }
        public double mean { get; set; }
        public double stddev { get; set; }
        public int status { get; set; }
        /// <summary>
        /// Both dates are value types, so they read as DateTime.MinValue when never set.
        /// </summary>
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }
}
