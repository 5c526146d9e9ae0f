/*
 * Compares two combo box items by their text under the current culture's rules; both arguments
 * must be RadComboBoxItem or the casts throw.
 */
using System;
using System.Collections;
using Telerik.Web.UI;

namespace Belvovan.Lib
{
    public partial class xcDropDownList
    {
        /// <summary>
        /// Orders combo box items by their text.
        /// </summary>
        private partial class ListItemComparer
        {
            public int Compare(object x, object y)
            {
                return string.Compare(((RadComboBoxItem)x).Text, ((RadComboBoxItem)y).Text, StringComparison.CurrentCulture);
            }
        }
    }
}
