/*
 * Change record for a field, identified only by its Guid.
 */
using System;

namespace Belvovan.SPObjects
{
    public interface IxcCPChangeField
    {
        Guid Id { get; }
    }
}
