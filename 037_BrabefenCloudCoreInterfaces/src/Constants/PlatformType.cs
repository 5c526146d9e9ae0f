/*
 * Identifies a platform by fixed numbers; no member is 0, so default(PlatformType) matches no
 * named value, not even Unknown, which is -1.
 */
using Brabefen.Cloud.Core.Interfaces;

namespace Brabefen.Cloud.Core.Interfaces.Constants
{
    public enum PlatformType
    {
        Unknown = -1,
        Box = 1,
        OneDrive = 2,
        SharePoint = 3,
        Yammer = 4,
        Dropbox = 5,
        ExchangeOnline = 6,
        Google = 7,
        Salesforce = 8
    }
}
