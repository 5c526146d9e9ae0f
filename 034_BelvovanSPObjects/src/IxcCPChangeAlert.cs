/*
 * Change record for an alert, identified only by its Guid.
 */
using System;

namespace Belvovan.SPObjects
{
    public interface IxcCPChangeAlert
    {
        Guid Id { get; }
    }
}
