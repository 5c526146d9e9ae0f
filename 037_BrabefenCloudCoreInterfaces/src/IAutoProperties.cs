/*
 * Metadata contract made up of nullable creation and modification times, a size, author names, and
 * a read-only map of further named properties.
 */
using System;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Interfaces
{
    public interface IAutoProperties
    {
        DateTime? Created { get; set; }

        DateTime? LastModified { get; set; }

        long Size { get; set; }

        string CreatedBy { get; set; }

        string ModifiedBy { get; set; }

		IReadOnlyDictionary<string, object> Properties { get; }
	}
}
