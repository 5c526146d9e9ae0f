namespace Belvovan.Core.Logic.Operations
{
    using System.Data;
    using Microsoft.SharePoint;

    /// <summary>
    /// This Class is used to generate reports on an particular Document's version and history.
    /// </summary>

    public class ActivityByDocOperation : ActivityByUserOperation
    {
        /// <summary>
        /// Reuses the per-user activity report and only changes the input flags it runs with.
        /// </summary>
        public ActivityByDocOperation()
        {
            // set up runtime flags to describe the inputs
           ProcessActivity          = true;
           // Activity is processed at site collection level rather than for a single site.
           SCLevelReport            = true;
           ProcessDatesParm         = true;
           // Takes a date range as well as a single date parameter.
           ProcessDatesParmRange    = true;
        }
       
        /// <summary>
        /// Leaves the report rows exactly as the per-user report shapes them.
        /// </summary>
        public override void PostProcessReportData(ref DataTable dt)
        {
            base.PostProcessReportData(ref dt);
        }
    }
}
