/*
 * Change record for a list item: an integer item id together with the Guid of its list.
 */
using System;

namespace Belvovan.SPObjects
{
    public interface IxcCPChangeItem
    {
        Guid ListId { get; }
        int Id { get; }
    }
}
