// Stand-in for Silverlight's HtmlPage (System.Windows.Browser): the page of the browser hosting the
// application. No browser hosts it here, so the bridge is off and the page cannot be reached.
using System;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlDocument Document
        {
            get { throw new InvalidOperationException("The HTML bridge is not enabled: no browser page hosts this application."); }
        }
    }
}
