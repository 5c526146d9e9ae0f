using System.Collections.Generic;

namespace Belvovan.CommonCore
{
    /// <summary>
    /// What a presenter reads from the page, master or control it works for: the page's stored
    /// properties, its session, the alert messages shown after the postback and whether the
    /// selection tab opens when an error is shown.
    /// </summary>
    public interface xcIView
    {
        galsaRio.Logic.PropertyDict Properties { get; }
        string SessionId { get; }
        List<string> AlertMsgs { get; set; }
        bool ShowSelectionOnError { get; set; }
    }
}
