/*
 * Two domain kinds, DNS and non-DNS, numbered from one.
 */
namespace Brabefen.Cloud.Core.Server.Constants
{
    public enum DomainType
    {
        DNS = 1,
        NonDNS = 2
    }
}
