/*
 * Defines the settings for managed metadata actions. A base class holds the target field, the
 * picker text and the dry-run and append flags. A subclass sets a string or numeric value and
 * validates the column, and a third holder keeps a nested dictionary with a filter text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Belvovan.CommonCore;

namespace galsaRio.Logic
{
    public class MetadataDataHolder : ActionDataHolder
    {
        public bool DryRun = false;
        public Guid FieldId = Guid.Empty;
        public bool Overwrite = true; //obsolete and not used
        public bool Append = true;

        public String TermPickerText = "";
        public String FieldName = "";
    }


    [Serializable]
    public class SetMetadataDataHolder : MetadataDataHolder
    {

        public bool IsString = false;
        public bool IsNumeric = false;
        public String StringVal = "";
        public double NumericVal = 0;

        public String TaskID = "";
        public String ContentTypeName = "";

        /// <summary>
        /// Rejects an empty column name and the Select placeholder text alike, so a column choice
        /// left on its prompt fails validation.
        /// </summary>
        public List<String> Validate()
        {
            List<String> errors = new List<string>();

            if (FieldName == xcAdminResources.Select || string.IsNullOrEmpty(FieldName))
            {
                errors.Add(xcAdminResources.ColumnCannotBeEmpty);
            }

            return errors;
        }
    }

    [Serializable]
    public class ContentTypeDictHolder : ActionDataHolder
    {
        /// <summary>
        /// Three levels deep, keyed by strings, and null until assigned.
        /// </summary>
        public Dictionary<String, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> dict = null;
        public String filterText = "";
    }
}
