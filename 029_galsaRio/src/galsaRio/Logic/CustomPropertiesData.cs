/*
 * Holds a property name, a column internal name, two Guids and a list of selected Guids.
 */
using System;
using System.Collections.Generic;
using Belvovan.Core.Logic;

namespace galsaRio.Logic
{
    [Serializable]
    public class CustomPropertiesData
    {
        public string PropertyName { get; set; }

        public Guid TermStoreGuid { get; set; }
        public Guid TermSetGuid { get; set; }

        public List<Guid> SelectedValues { get; set; }

        public string ColumnInternalName { get; set; }

        public CustomPropertiesData()
        {
        }

        /// <summary>
        /// Sets four of the five properties. SelectedValues stays null until assigned, as it also
        /// does after the parameterless constructor.
        /// </summary>
        public CustomPropertiesData(string propertyName, string columnInternalName, Guid termStoreGuid, Guid termSetGuid)
        {
            PropertyName = propertyName;
            ColumnInternalName = columnInternalName;
            TermStoreGuid = termStoreGuid;
            TermSetGuid = termSetGuid;
        }
    }
}
