/*
 * Data holders for a governance policy. GovernancePolicyData carries a policy's id, name and job
 * type, one PolicyInstance and a list of PolicyDataContract entries. PolicyInstance links an
 * instance to a policy id, a scope string and a user id. PolicyInstanceScheduleInfo carries a
 * start, an end, a recurrence flag and an interval with its unit. Properties only store and return
 * their fields. The instance and the contract list are created along with the object, so they are
 * not null unless a caller sets them to null.
 */
using System;
using System.Collections.Generic;
using quaveRex.Logic.CommonProcessing;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace galsaRio.Logic
{
    public class GovernancePolicyData
    {
        int _policyId;
        string _policyName;
        /// <summary>
        /// Created with the object, so callers can fill in instance fields without assigning an
        /// instance first; assigning through the setter discards this empty one.
        /// </summary>
        PolicyInstance _pi = new PolicyInstance();
        /// <summary>
        /// Starts as an empty list rather than null, so contracts can be added or iterated at once;
        /// the setter replaces the list reference rather than copying its items.
        /// </summary>
        List<PolicyDataContract> _dc = new List<PolicyDataContract>();
        string _JobType;


        public GovernancePolicyData()
        { }
        public int xcGovernancePolicyId
        {
            get { return _policyId; }
            set { _policyId = value; }
        }
        public string PolicyName
        {
            get { return _policyName; }
            set { _policyName = value; }
        }
        public PolicyInstance xcPolicyInstance
        {
            get { return _pi; }
            set { _pi = value; }
        }
        /// <summary>
        /// The Job Type that the Policy Should run on.
        /// </summary>
        public string JobType
        {
            get { return _JobType; }
            set { _JobType = value; }
        }
        public List<PolicyDataContract> xcDataContracts
        {
            get { return _dc; }
            set { _dc = value; }
        }

    }

    public class PolicyInstance
    {
        int _instanceId;
        int _policyId;
        string _instanceName;
        string _policyScope;
        int _userId;

        public PolicyInstance()
        { }

        public int xcGovPolicyInstanceId
        {
            get { return _instanceId; }
            set { _instanceId = value; }
        }
        /// <summary>
        /// This id is stored separately from the owning GovernancePolicyData's id, and nothing here
        /// keeps the two in step.
        /// </summary>
        public int xcGovernancePolicyID
        {
            get { return _policyId; }
            set { _policyId = value; }
        }
        public string InstanceName
        {
            get { return _instanceName; }
            set { _instanceName = value; }
        }

        public string PolicyScope
        {
            get { return _policyScope; }
            set { _policyScope = value; }
        }
        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

    }
    /// <summary>
    /// lightweight class to pass schedule infomation
    /// </summary>
    public class PolicyInstanceScheduleInfo
    {
        /// <summary>
        /// start date  of the schedule 
        /// </summary>
        DateTime _start;
        /// <summary>
        /// end date of the schedule 
        /// </summary>
        DateTime _end;
        /// <summary>
        ///  Was the schedule recurring
        /// </summary>
        bool _recurring;
        /// <summary>
        /// number of times to do some action. ie: every &lt;interval&gt; days
        /// </summary>
        int _interval;
        /// <summary>
        ///  the units of the interval. ie: Every &lt;interval&gt; &lt;hours&gt; or &lt;days&gt;.
        /// </summary>
        string _intervalType;

        /// <summary>
        /// Defaults to a one-hour window that does not recur, starting now: with Now at 09:00 local
        /// time, StartDate is 09:00 and EndDate is 10:00.
        /// </summary>
        public PolicyInstanceScheduleInfo()
        {
            _start = DateTime.Now;
            // Now is read a second time, so EndDate can fall a few ticks more than one hour after
            // StartDate.
            _end = DateTime.Now.AddHours(1);
            // A zero interval and an empty unit go with the non-recurring default, so a caller
            // that sets Recurring must supply both.
            _interval = 0;
            _intervalType = "";
            _recurring = false;
        }

        public DateTime StartDate
        {
            get { return _start; }
            set { _start = value; }
        }
        public DateTime EndDate
        {
            get { return _end; }
            set { _end = value; }
        }
        public bool Recurring
        {
            get { return _recurring; }
            set { _recurring = value; }
        }
        public int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }
        public string IntervalType
        {
            get { return _intervalType; }
            set { _intervalType = value; }
        }

    }
    /// <summary>
    /// Describes one data contract attached to a policy: an id, a name, a code string and an XML
    /// string, each stored as given without parsing.
    /// </summary>
    public class PolicyDataContract
    {
        int _DataContractId;
        string _DataContract;
        string _DataContractCode;
        string _DataContractXml;

        public PolicyDataContract()
        { }

        public int xcDynamicDataContractId
        {
            get { return _DataContractId; }
            set { _DataContractId = value; }
        }
        public string DataContract
        {
            get { return _DataContract; }
            set { _DataContract = value; }
        }
        public string DataContractCode
        {
            get { return _DataContractCode; }
            set { _DataContractCode = value; }
        }
        public string DataContractXml
        {
            get { return _DataContractXml; }
            set { _DataContractXml = value; }
        }
    }
}
