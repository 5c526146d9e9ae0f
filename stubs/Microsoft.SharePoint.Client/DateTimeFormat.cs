// Stands in for Microsoft.SharePoint.Client.DateTimeFormat of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum DateTimeFormat
    {
        DateTime = 0, DateOnly = 1, TimeOnly = 2, ISO8601 = 3, MonthDayOnly = 4, MonthYearOnly = 5, LongDate = 6, UnknownFormat = 7
    }
}
