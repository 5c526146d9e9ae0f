/*
 * A text and value pair with a selection flag, for binding to list controls; ToString returns the
 * text so controls that show objects display it.
 */
namespace galsaRio.Logic
{
    public class DataSourceListItem
    {
	
        private bool bSelected = false;
        private string sText = "";
        private string sValue = "";

        public DataSourceListItem()
        {
            sText = "";
            sValue = "";
            bSelected = false;
        }

        /// <summary>
        /// Selected keeps its field initializer value of false.
        /// </summary>
        public DataSourceListItem(string text, string value)
        {
            sText = text;
            sValue = value;
        }

        public DataSourceListItem(string text, string value, bool Selected)
        {
            sText = text;
            sValue = value;
            bSelected = Selected;
        }

        public string ItemText
        {
            get { return sText; }
            set { sText = value; }
        }
        
        public string ItemValue
        {
            get { return sValue; }
            set { sValue = value; }
        }
        
        public bool Selected
        {
            get { return bSelected; }
            set { bSelected = value; }
        }

        /// <summary>
        /// Returns the display text, not the value, e.g. an item built as ("Red", "1") prints as
        /// "Red".
        /// </summary>
        public override string ToString()
        {
            return sText;
        }
    }
}
