using System.Collections.Generic;
using System.Linq;

using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// ACTIVITYBYUSER_MOSTLEASTUSAGE: the activity-by-user report grouped by user name, with hits and
    /// last access summed over the scope. The auxiliary values are { asOfDate, "", start, end,
    /// document URL pattern }; the pattern narrows the documents counted.
    /// </summary>
    public class ActivityByUser_MostLeastUsageOperation : ActivityByUserOperation
    {
        public ActivityByUser_MostLeastUsageOperation()
            : base()
        {
            IsMostLeastUsageOperation = true;
        }

        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            DocUrlPattern = sAuxilliary.Length > 4 ? CoreCommon.xc2string(sAuxilliary[4]).Trim() : string.Empty;

            // Only the dates are shared with the base report; the later slots mean other things there.
            string[] dates = sAuxilliary.Take(3).ToArray();
            List<string> result = base.ProcessAuxilliary(dates);
            for (int i = 0; i < dates.Length; i++)
                sAuxilliary[i] = dates[i];
            return result;
        }
    }
}
