// Stand-in for Silverlight's HtmlDocument (System.Windows.Browser): the hosting page's document.
using System;

namespace System.Windows.Browser
{
    public class HtmlDocument
    {
        private HtmlDocument()
        {
        }

        public Uri DocumentUri { get; private set; }
    }
}
