/*
 * Holds a settable name and a 32-bit integer priority.
 */
using System;

namespace Brabefen.Cloud.Core.Interfaces
{
    public interface ITransform
    {
        string Name { get; set; }

        Int32 Priority { get; set; }
    }
}
