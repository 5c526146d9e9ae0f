// Stand-in for Microsoft.SharePoint.Deployment.SPDeploymentErrorEventArgs: a problem met while
// exporting or importing content.
using System;

namespace Microsoft.SharePoint.Deployment
{
    public class SPDeploymentErrorEventArgs : EventArgs
    {
        internal SPDeploymentErrorEventArgs(SPDeploymentErrorType errorType, string errorMessage, string recommendation)
        {
            ErrorType = errorType;
            ErrorMessage = errorMessage;
            Recommendation = recommendation;
        }

        public SPDeploymentErrorType ErrorType { get; private set; }
        public string ErrorMessage { get; private set; }
        public string Recommendation { get; private set; }
    }
}
