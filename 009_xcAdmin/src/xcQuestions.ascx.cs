/*
 * Defines serializable data holders for questions and their answers. xcDQAnswers is a value/text
 * pair for answer choices, and GovTypeInfo describes a governance type. QuestionAnswer carries one
 * question's control, data type, text, answer, contract mapping, validation code, enable condition
 * and state flags. The classes hold data only, and every property except QuestionText returns the
 * value last set.
 */
using System.Runtime.Serialization.Json;
using Microsoft.SharePoint.Taxonomy;
using Telerik.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using xcAdmin.Logic;
using Belvovan.Lib;
using galsaRio.Logic;
using System.Security.Principal;

namespace xcAdmin
{
    /// <summary>
    /// Serializable allows binary serialization; Value is typed Object, so serializing fails unless
    /// the stored value is itself serializable.
    /// </summary>
    [Serializable]
    public class xcDQAnswers
    {
        public Object Value { get; set; }
        public string Text { get; set; }
    }

    [Serializable]
    public class GovTypeInfo
    {
        public Guid xcGovernanceTypeID { get; set; }
        public string Name { get; set; }
        public string DataContract { get; set; }
        public string JobType { get; set; }
    }

    [Serializable]
    public class QuestionAnswer
    {
        /// <summary>
        /// Leaves every string and AnswerValue null, the Guid empty and both flags false.
        /// </summary>
        public QuestionAnswer() { }

        private Guid _questionid;
        public Guid QuestionId
        {
            get { return _questionid; }
            set { _questionid = value; }
        }

        private string _controlid = null;
        public string ControlId
        {
            get { return _controlid; }
            set { _controlid = value; }
        }

        private string _controlSrc = null;
        public string ControlSrc
        {
            get { return _controlSrc; }
            set { _controlSrc = value; }
        }

        private string _listItems = null;
        public string ListItems
        {
            get { return _listItems; }
            set { _listItems = value; }
        }

        private xcDQDataTypes _dataType;
        public xcDQDataTypes DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        private string _questionText = null;
        public string QuestionText
        {
            // HTML-encoded on each read with the AntiXSS encoder while the field keeps the raw
            // text, so a caller that sets plain text reads back the encoded form.
            get { return Microsoft.Security.Application.Encoder.HtmlEncode(_questionText); }
            set { _questionText = value; }
        }
        
        /// <summary>
        /// Typed Object, so any value fits, but serializing the QuestionAnswer requires this value
        /// to be serializable too.
        /// </summary>
        private Object _answerValue = null;
        public Object AnswerValue
        {
            get { return _answerValue; }
            set { _answerValue = value; }
        }

        private string _answerText = null;
        public string AnswerText
        {
            get { return _answerText; }
            set { _answerText = value; }
        }

        private string _contractColumn;
        public string ContractColumn
        {
            get{return _contractColumn;}

            set{_contractColumn = value;}
        }
        
        private string _contractCode;
        public string ContractCode
        {
            get{return _contractCode;}

            set{_contractCode = value;}
        }
        
        private string _validationCode;
        public string ValidationCode
        {
            get{return _validationCode;}
            set{_validationCode = value;}
        }

        private string _enablewhen;
        public string EnableWhenParentValueIs
        {
            get{return _enablewhen;}
            set{_enablewhen = value;}
        }

        private bool _required;
        public bool Required
        {
            get { return _required; }

            set { _required = value; }
        }

        private bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }

            set { _enabled = value; }
        }

        /// <summary>
        /// Starts false, and nothing in this class changes it; only callers set it.
        /// </summary>
        private bool _answerschanged = false;
        public bool AnswersHaveChanged
        {
            get { return _answerschanged; }
            set { _answerschanged = value; }
        }
    }
}
