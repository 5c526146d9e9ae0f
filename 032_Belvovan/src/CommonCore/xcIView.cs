using System.Collections.Generic;

using galsaRio.Logic;

namespace Belvovan.CommonCore
{
    /// <summary>
    /// A page or control as its controller sees it: the page's property bag, its session id,
    /// the alert messages it shows and whether the selection is shown again after an error.
    /// </summary>
    public interface xcIView
    {
        PropertyDict Properties { get; }
        string SessionId { get; }
        List<string> AlertMsgs { get; }
        bool ShowSelectionOnError { get; set; }
    }
}
