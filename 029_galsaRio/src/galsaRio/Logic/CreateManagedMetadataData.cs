/*
 * Holds the choices for turning a source column into a managed metadata column: the column names,
 * an optional rename of the source, default-term handling, display options and the ids of the
 * chosen term set or term. ManagedMetadataColumnValues is a separate plain set of field settings
 * with no logic. Validate checks the names and the selection, and reports only the first problem
 * it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.Logic;
using Belvovan.CommonCore;

namespace galsaRio.Logic
{
    /// <summary>
    /// This class is constructed just to add additional fields.
    /// The properties set through here comes back to a client object as well.
    /// </summary>
    public class ManagedMetadataColumnValues
    {
        public Guid TermSetId { get; set; }
        public Guid FieldId { get; set; }
        public bool AllowFillIn { get; set; }
        public bool AllowMulti { get; set; }
        public bool IsRequired { get; set; }
        public Guid AnchorID { get; set; }
        public TypeField TypeField { get; set; }
    }

    /// <summary>
    /// Store action data for representing & passing to Createmetadata action
    /// </summary>
    [Serializable]
    public class CreateManagedMetadataData : MetadataDataHolder, IValidatedModel
    {
        // flags / toggles for crTable
        public bool overwriteTerms { get; set; }
        public bool appendTerms { get; set; }
        public bool bUseDefaultValue { get; set; }
        public bool bUseBlank { get; set; }
        public bool bSkipIt { get; set; }
        public bool bDryRun { get; set; }

        // name for column CT we're pulling string from
        public string ContentTypeName { get; set; }

        // value column was previously named
        public string SelectedSrcColumn { get; set; }

        // ID>.. the id stored in _other fields to overwrite to be
        public Guid TextFieldGuid { get; set; }

        // Value to set the column to be renamed as
        public string RenamedColumnName { get; set; }

        public string TermPickerText { get; set; }

        public string MMDColumnName { get; set; }
        public Guid MMDFieldGuid { get; set; }
        public string defaultTerm { get; set; }

        public string Description { get; set; }
        public bool bRequireInfo { get; set; }
        public bool bEnforceUnique { get; set; }
        public bool bAddtoAllContentTypes { get; set; }
        public bool bAddtoDefaultView { get; set; }
        public bool bAllowMultiple { get; set; }
        public bool bAllowFillIn { get; set; }
        public bool bDisplayPath { get; set; }
        public bool bDisplayTerm { get; set; }

        public string termsetName { get; set; }
        public string termsetType { get; set; }

        /// <summary>
        /// Ids of the chosen term set; only termset_TermsetID takes part in validation.
        /// </summary>
        public Guid termset_TermsetID { get; set; }
        public Guid termset_TermstoreID { get; set; }
        public Guid termset_TermID { get; set; }

        public Guid termId { get; set; }

        public string termName { get; set; }
        public string termType { get; set; }
        public Guid term_TermstoreID { get; set; }

        public Guid term_TermsetID { get; set; }        
        

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so at most one message is
        /// returned. The source and target column names must both be present before any later check
        /// runs.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();
            if(string.IsNullOrEmpty(SelectedSrcColumn))
            {
                errors.Add(xcAdminResources.SrcColumnRequired);
            }
            else if (string.IsNullOrEmpty(MMDColumnName))
            {
                errors.Add(xcAdminResources.MetaColumnRequired);
            }
            else if (!string.IsNullOrEmpty(termsetName) && bUseDefaultValue
                && string.IsNullOrEmpty(defaultTerm))
            {
                // A default term is needed only when a term set is named and the default-value
                // option is on.
                errors.Add(xcAdminResources.DefaultTermRequired);
            }
            else if (SelectedSrcColumn.ToLower() == MMDColumnName.ToLower() &&
                (string.IsNullOrEmpty(RenamedColumnName) || SelectedSrcColumn.ToLower() == RenamedColumnName.ToLower()))
            {
                // Names are compared ignoring case. If the source and target share a name, the
                // source must be renamed to something else, so source "Tags", target "tags" and
                // rename "TAGS" fail, while rename "OldTags" passes.
                errors.Add(xcAdminResources.RenameColumnConflict);
            }
            else if(!string.IsNullOrEmpty(RenamedColumnName) && MMDColumnName.ToLower() == RenamedColumnName.ToLower())
            {
                // The rename must also differ from the target column name.
                errors.Add(xcAdminResources.TargetColumnConflict);
            }
            else if(MMDFieldGuid == Guid.Empty && termset_TermsetID == Guid.Empty)
            {
                // Either an existing metadata field or a term set must be chosen; when both ids
                // are empty, the data is rejected.
                errors.Add(xcAdminResources.InvalidTermsetChosen);
            }

            return errors;
        }
    }
}
