namespace Belvovan.Core.Logic.Operations
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    /// <summary>
    /// This class sets the site feature
    /// </summary>
	public class SetSiteFeaturesOperation : OperationBase
	{
        /// <summary>
        /// Declares no behaviour of its own, so setting site features relies entirely on what
        /// OperationBase provides.
        /// </summary>
        public SetSiteFeaturesOperation()
        {
        }
    }
}
