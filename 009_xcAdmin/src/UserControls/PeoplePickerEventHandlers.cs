/*
 * Handler signatures for the data-changed events of the people picker and the approval people
 * picker.
 */
namespace xcAdmin.UserControls
{
    public delegate void PeoplePickerDataChangedEventHandler(object sender, PeoplePickerDataChangedEventArgs e);

    public delegate void ApprovalPeoplePickerDataChangedEventHandler(object sender, ApprovalPeoplePickerDataChangedEventArgs e);
}
