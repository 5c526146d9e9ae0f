namespace Belvovan.Lib
{
    /// <summary>
    /// The people editor user control under the library's name.
    /// </summary>
    public class xcPeoplePickerControl : xcAdmin.PeopleEditorControl
    {
    }
}
