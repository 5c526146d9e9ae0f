/*
 * Each metadata entity points to its parent by Guid and tags its level with MetaDataType.
 */
using System;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    public enum MetaDataType
    {
        /// <summary>
        /// Starts at 1, so a default entity's Type is 0.
        /// </summary>
        TermStore = 1,
        TermGroup,
        TermSet,
        Term
    }

    public struct MetaDataEntity
    {
        public Guid Id;
        public Guid ParentId;
        public string Name;
        public MetaDataType Type;
    }
}
