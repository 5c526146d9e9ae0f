/*
 * Describes a farm: its Guid and names, a CAUrls map keyed by CPURLZone, the list of its web
 * applications, and lookup of any object by Guid.
 */
using System;
using System.Collections.Generic;
using galsaRio.Logic;

namespace Belvovan.SPObjects
{
    public interface IxcCPFarm
    {
        Guid Id { get; }
        string Name { get; }
        string DisplayName { get; }
        Dictionary<CPURLZone, string> CAUrls { get; }
        /// <summary>
        /// Returns a plain Object, so callers must cast the result to the type they expect.
        /// </summary>
        Object GetObject(Guid guid);
        List<IxcCPWap> Waps { get; }
    }
}
