/*
 * Change record for a list, identified only by its Guid.
 */
using System;

namespace Belvovan.SPObjects
{
    public interface IxcCPChangeList
    {
        Guid Id { get; }
    }
}
