using System.Threading.Tasks;
using Brabefen.Cloud.Core.Interfaces;

namespace Brabefen.Cloud.Core.Server.Interfaces.Client
{
    /// <summary>
    /// Supplies the access token to put on an outgoing request at the moment it is sent.
    /// </summary>
    public interface ITokenProvider
    {
        Task<IAccessToken> RetrieveTokenAsync();
    }
}
