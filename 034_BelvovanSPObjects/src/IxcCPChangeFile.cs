/*
 * Change record for a file, identified by its UniqueId Guid.
 */
using System;

namespace Belvovan.SPObjects
{
    public interface IxcCPChangeFile
    {
        Guid UniqueId { get; }
    }
}
