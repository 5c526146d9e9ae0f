/*
 * Catalogues the content types of each list received into a shared three-level dictionary held in
 * the action data. Keys go content type name, then field kind, then field title, and each entry
 * holds a ManagedMetadataColumnValues. ProcessJob does nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.SharePoint;
using galsaRio.Logic;
using Belvovan.SPObjects;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Class implements Get Content Types Operation
    /// </summary>
    public class GetContentTypesOperation : Belvovan.Core.Logic.Operations.OperationBase
    {
        #region ===== OperationBase Class Methods =====


        /// <summary>
        /// Define if the operation will process list
        /// </summary>
        public GetContentTypesOperation()
        {
            ProcessLists = true;
        }

        /// <summary>
        /// Process List
        /// </summary>
        /// <param name="list">List to process</param>
        public override void ProcessListAction(IxcCPList list)
        {
            // The dictionary belongs to the action data, so entries build up across all lists
            // processed and content types with the same name merge into one entry.
            var dict = ((ContentTypeDictHolder)trv.ActionData).dict;
            foreach (IxcCPContentType ct in list.ContentTypes)
            {
                string ctName = ct.Name;
                var ctFields = ct.Fields;

                if (!dict.ContainsKey(ctName)) dict.Add(ctName, new Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>());
                var fieldDict = dict[ctName];

                foreach (IxcCPField f in ctFields)
                {
                    IxcCPTaxonomyField mf = f.GetTaxonomyField();
                    // Taxonomy fields are grouped under "METADATA"; all other fields are grouped
                    // under their field type name, e.g. "Text".
                    string key = mf != null ? "METADATA" : f.FieldType.ToString();

                    if (!fieldDict.ContainsKey(key)) fieldDict.Add(key, new Dictionary<string, ManagedMetadataColumnValues>());
                    var metaDict = fieldDict[key];

                    // Non-taxonomy entries keep this empty Guid as their term set id.
                    Guid termSetGuid = new Guid();
                    if (mf != null)
                    {
                        termSetGuid = mf.TermSetId;
                        // The first field seen with a given title under a key is kept; later
                        // duplicates, even with different settings, are ignored.
                        if (!metaDict.ContainsKey(mf.Title))
                            metaDict.Add(mf.Title, new ManagedMetadataColumnValues()
                            {
                                TermSetId = termSetGuid,
                                FieldId = mf.Id,
                                AllowFillIn = mf.Open,
                                AllowMulti = mf.AllowMultipleValues,
                                IsRequired = mf.Required
                            });
                    }
                    else
                    {
                        if (!metaDict.ContainsKey(f.Title))
                            metaDict.Add(f.Title, new ManagedMetadataColumnValues() { TermSetId = termSetGuid, FieldId = f.Id });
                    }
                }
            }
        }

        /// <summary>
        /// process a job
        /// </summary>
        /// <param name="TaskID">current task id</param>
        /// <param name="job">job parameteres</param>
        /// <param name="selection">selected nodes fro traverse</param>
        /// <param name="common">common node</param>
        public override void ProcessJob(string TaskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
        }

        #endregion
    }

}
