// Stand-in for Telerik.Web.UI.WindowBehaviors (Telerik UI for ASP.NET AJAX): what a window lets the user do.
using System;

namespace Telerik.Web.UI
{
    [Flags]
    public enum WindowBehaviors
    {
        None = 0,
        Resize = 1,
        Minimize = 2,
        Close = 4,
        Pin = 8,
        Maximize = 16,
        Move = 32,
        Reload = 64,
        Default = 127,
    }
}
