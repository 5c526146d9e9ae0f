/*
 * Change record for a view: its own Guid and the Guid of the list it belongs to.
 */
using System;

namespace Belvovan.SPObjects
{
    public interface IxcCPChangeView
    {
        Guid ListId { get; }
        Guid Id { get; }
    }
}
