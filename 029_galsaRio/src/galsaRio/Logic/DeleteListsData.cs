/*
 * Holds the options for deleting lists: an optional export first, with a location, compression and
 * a choice of versions, and a recycle bin flag. Validate checks that an export has what it needs.
 */
using System;
using System.Collections.Generic;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;

namespace galsaRio.Logic
{
    public class DeleteListsData : ActionDataHolder, IValidatedModel
    {
        public enum IncludeVersionType
        {
            /// <summary>
            /// None is the no-choice value that Validate rejects when exporting.
            /// </summary>
            None = -1,
            LastMajor = 1,
            CurrentVersion = 2,
            LastMajorAndItsMinor = 3,
            AllVersions = 4
        }

        public bool IsExportLists { get; set; }
        public bool IsRecycleBin { get; set; }
        public string ExportLocation { get; set; }
        public bool IsCompressFile { get; set; }
        public IncludeVersionType IncludeVersion { get; set; }
        
        /// <summary>
        /// The two checks are independent, so an export with no location and IncludeVersion None
        /// returns both messages. With IsExportLists false the list is always empty.
        /// </summary>
        public List<string> Validate()
        {
            List<String> errors = new List<string>();

            if (IsExportLists && string.IsNullOrEmpty(ExportLocation))
            {
                errors.Add(xcAdminResources.BackupLocationIsEmpty);
            }

            if (IsExportLists && IncludeVersion == IncludeVersionType.None)
            {
                errors.Add(xcAdminResources.IncludeVersionsMustHaveAValue);
            }

            return errors;
        }
    }
}
