/*
 * Obsolete filter leaf: settable property name and value, with a read-only FilterOperand and an
 * IsUnary flag.
 */
using System;
using Brabefen.Cloud.Core.Server.Storage;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    [Obsolete("This interface is no longer supported")]
    public interface IFilterExpressionLeaf
    {
        string PropertyName { get; set; }
        object Value { get; set; }
        FilterOperand Operand { get; }
        bool IsUnary { get; }
    }
}
