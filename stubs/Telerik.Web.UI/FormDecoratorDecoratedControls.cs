// Stand-in for Telerik.Web.UI.FormDecoratorDecoratedControls (Telerik UI for ASP.NET AJAX): which form elements a form decorator styles.
using System;

namespace Telerik.Web.UI
{
    [Flags]
    public enum FormDecoratorDecoratedControls
    {
        None = 0,
        CheckBoxes = 1,
        RadioButtons = 2,
        Buttons = 4,
        Scrollbars = 8,
        Textbox = 16,
        Textarea = 32,
        Fieldset = 64,
        Label = 128,
        H4H5H6 = 256,
        Select = 512,
        Zone = 1024,
        GridFormDetailsViews = 2048,
        ValidationSummary = 4096,
        LoginControls = 8192,
        Default = 15,
        All = 16383,
    }
}
