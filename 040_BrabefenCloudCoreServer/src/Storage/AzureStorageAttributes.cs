using System;

namespace Brabefen.Cloud.Core.Server.Storage
{
    /// <summary>
    /// AzureTableRowKeyAttribute
    /// </summary>
    public class AzureTableRowKeyAttribute : Attribute { }

    /// <summary>
    /// AzureTablePartitionKeyAttribute
    /// </summary>
    public class AzureTablePartitionKeyAttribute : Attribute { }
}
