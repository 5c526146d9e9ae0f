/*
 * Bundles what a source needs: config options, a location, the cloud connection, and an AsUserId
 * string.
 */
using System.Collections.Generic;
using Brabefen.Cloud.Core.Interfaces;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface ISourceConfig
    {
        IList<IConfigOption> ConfigOptions { get; set; }
        ILocation Location { get; set; }
        ICloudConnection Connection { get; set; }
        string AsUserId { get; set; }

    }
}
