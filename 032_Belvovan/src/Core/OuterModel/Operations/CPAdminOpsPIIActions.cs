/*
 * Holds the server-side state for the PII dialog and the PII Submit popup: each model keeps one
 * data object and one error list. Both are created lazily on first read, so callers can fill
 * fields or add messages without null checks.
 */
using System.Collections.Generic;
using System.Security.Principal;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using galsaRio.Logic;

namespace Belvovan.Core.OuterModel.Operations
{
    /// <summary>
    /// class that implements the back end of the PII dialog
    /// </summary>
    public class PIIDetailedModel
    {
        private PIIDetailedData _data;

        /// <summary>
        /// The getter creates an empty PIIDetailedData on first read and returns that same instance
        /// afterwards; assigning null through the setter makes the next read create a fresh one.
        /// </summary>
        public PIIDetailedData Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new PIIDetailedData();
                }
                return _data;
            }
            set { _data = value; }
        }

        private List<string> errors;

        /// <summary>
        /// Read-only list that is created on first access, so messages are added to the returned
        /// list instead of replacing it.
        /// </summary>
        public List<string> Errors
        {
            get
            {
                if (errors == null)
                {
                    errors = new List<string>();
                }
                return errors;
            }
        }
    }

    /// <summary>
    /// class that implements the back end of the PII Submit popup
    /// </summary>
    public class PIISubmitModel
    {
        private PIIAnalysisData _data;

        /// <summary>
        /// Same lazy pattern as the PII dialog model, but the data is a PIIAnalysisData.
        /// </summary>
        public PIIAnalysisData Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new PIIAnalysisData();
                }
                return _data;
            }
            set { _data = value; }
        }

        private List<string> errors;

        public List<string> Errors
        {
            get
            {
                if (errors == null)
                {
                    errors = new List<string>();
                }
                return errors;
            }
        }
    }
}
