using System;
using Microsoft.SharePoint.Client;
using Belvovan.SPAccessCore.ClientOM;

namespace Belvovan.AdminBridge.Logic.CommonProcessing
{
    public partial class CommonClient
    {
        /// <summary>
        /// Reads every item of the settings list (its fields already loaded by GetConfigList) and
        /// gives the internal name of the "Parameter Value" column, by which item values are read.
        /// </summary>
        private static ListItemCollection GetListItems(List configList, out string InnerNameOfValueField, Guid SiteId)
        {
            InnerNameOfValueField = SPAccessClientC.LIST_VALUE_COLUMN_NAME;
            foreach (Field field in configList.Fields)
            {
                if (string.Equals(field.Title, "Parameter Value", StringComparison.OrdinalIgnoreCase))
                {
                    InnerNameOfValueField = field.InternalName;
                    break;
                }
            }

            ListItemCollection items = configList.GetItems(CamlQuery.CreateAllItemsQuery());
            configList.Context.Load(items);
            configList.Context.ExecuteQuery();
            return items;
        }
    }
}
