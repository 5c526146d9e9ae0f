/*
 * Collects the settings for a new PII scan submission from a view, checks them and reports
 * problems back through the model's error list. DeserializeData loads saved XML into the model and
 * the view, and PopulateData copies the form values onto that same model.Data. IsValid then
 * combines the model's own validation with a check that the scan name is unique.
 * HasUserReachSubmitLimit compares the uploaded count with the licensed limit and returns a
 * message, or an empty string when submission may go ahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.Core.OuterModel.Operations;
using Belvovan.CommonCore;
using cpPresenter.IView;
using Belvovan.Core.Logic.CommonProcessing;
using System.Data;
using System.Xml.Linq;
using galsaRio.Logic;

namespace cpPresenter.Presenter
{
    public class cpSubmitPIIAnalysisController : xcBaseController
    {
        ISubmitPIIAnalysisView view;
        /// <summary>
        /// Shared by DeserializeData, PopulateData, IsValid and GetErrors, which all read or
        /// replace this instance's Data and Errors.
        /// </summary>
        PIISubmitModel model = new PIISubmitModel();
        

        public cpSubmitPIIAnalysisController(ISubmitPIIAnalysisView view , xcAdminActionsCtrlr masterCtrlr)
            : base(view , masterCtrlr)
        {
            this.view = view;
        }

     
        public void InitView(bool isPostBack)
        {
            this.view.InitControls(isPostBack);
        }

        public void DeserializeData(string xml)
        {
            // Replaces model.Data with the deserialized object and shows it in the view.
            model.Data = xml.DeserializeXMLToObject<PIIAnalysisData>();
            this.view.SetControls(this.model.Data);
        }

        public void resetFormats()
        {
             
        }

        /// <summary>
        /// Errors are appended to model.Errors rather than replacing it. The name check runs
        /// against PIIAccess even when the model's own validation already failed.
        /// </summary>
        public bool IsValid()
        {
            List<string> validateErrors = model.Data.Validate();

            if (!PIIAccess.IsSubmissionNameUnique(model.Data.ScanName))
                validateErrors.Add(xcAdminResources.PIIScanNameMustBeUnique);

            if (validateErrors != null && validateErrors.Count > 0)
                model.Errors.AddRange(validateErrors); 

            return model.Errors.Count <= 0;
        }

        public PIIAnalysisData PopulateData(string taskID,
            List<string> selectedFileFormats, List<string> allFileFormats, List<string> selectedFileFormatsText, bool resubmitFiles, bool includeAttachments,
            string ScanName, string ScanDescription, string ProfileId, string UserId)
            
        {
            // Every value is written onto the existing model.Data, and the same object is
            // returned.
            model.Data.bAllowResubmitFiles = resubmitFiles;
            model.Data.bIncludeAttachments = includeAttachments;
            model.Data.SelectedFileFormats = selectedFileFormats;
            model.Data.AllFileFormats = allFileFormats;

            // The ALL entry is swapped for the All1 text and moved to the front; the caller's list
            // is changed in place. For example, ["PDF", ALL] becomes [All1, "PDF"].
            if (selectedFileFormatsText.Contains(xcAdminResources.ALL))
            {
                selectedFileFormatsText.Remove(xcAdminResources.ALL);
                selectedFileFormatsText.Insert(0, xcAdminResources.All1);
            }

            model.Data.SelectedFileFormatsText = selectedFileFormatsText;

            model.Data.ScanName = ScanName; 
            model.Data.ScanDescription = ScanDescription;

            model.Data.ProfileId = ProfileId;
            model.Data.UserId = UserId;

            return model.Data;
        }


        /// <summary>
        /// Returns an empty string while uploads stay under the limit. Reaching the limit counts as
        /// blocked: a count of 10 with a limit of 10 returns the message.
        /// </summary>
        public string HasUserReachSubmitLimit()
        {
             string ErrMessage = "";
             int uploadCount = PIICommon.GetComplianceUploadedCount();
             int uploadLimit = PIICommon.GetComplianceUploadLimit();

             if (uploadCount >= uploadLimit)
                 ErrMessage = "Your File Submission Limit has been reached. Your Temporary License for Sensitive Content Manager has Expired.";

             return ErrMessage;       
        }

        public DataTable GetComplianeProfiles()
        {
            return PIICommon.GetComplianeProfiles();
        }
        public List<string> GetErrors()
        {
            return this.model.Errors;
        }

        public string GetViewURL(ref bool openInNewWindow, string Dashboard, string RootType, string Guid)
        {
                // Returns the same relative URL on every call. openInNewWindow keeps the value the
                // caller passed in.
                return "xcPolicy.aspx?TopType=WAP&TopGuid=";
        }
    }
}
