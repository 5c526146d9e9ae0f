// Setup forms' helper (007, 030): the text/value pair bound to the setup forms' combo boxes and
// check lists; it is galsaRio's DataSourceListItem (ItemText, ItemValue).
namespace DiscoverySetup
{
    public class ListItem : galsaRio.Logic.DataSourceListItem
    {
        public ListItem(string text, string value)
            : base(text, value)
        {
        }
    }
}
