/*
 * Holds a farm Guid and a month count, and Validate returns one message for each rule the pair
 * breaks.
 */
using System;
using System.Collections.Generic;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;

namespace galsaRio.Logic
{
    [Serializable]
    public class StorageMaintenanceData : ActionDataHolder, IValidatedModel
    {
        public Guid FarmGuid;
        public int Months;

        public StorageMaintenanceData()
        {
        }

        public StorageMaintenanceData(Guid farmGuid, int months)
        {
            this.FarmGuid = farmGuid;
            this.Months = months;
        }

        public List<string> Validate()
        {
            List<string> errors = new List<string>();
            // An empty Guid fails. Months of 0 passes, and a negative value gets only the
            // non-negative message, since it cannot also exceed the cap.
            if (FarmGuid == Guid.Empty) errors.Add(xcAdminResources.FarmGUIDIsEmpty);
            if (Months < 0) errors.Add(xcAdminResources.NumOfMonthsIsPositive);
            // The purge cuts off at DATEADD(month, -Months, GETDATE()), and an SQL datetime cannot go before 1753.
            if (Months > (DateTime.Now.Year - 1753) * 12) errors.Add(xcAdminResources.NumOfMonthsTooBig);
            return errors;
        }
    }
}
