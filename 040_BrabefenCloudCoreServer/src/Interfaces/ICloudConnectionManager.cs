/*
 * Contract for keeping cloud connections and the issuers behind them: add, find by name or Guid,
 * update and delete each kind, list connections for everyone or for one user, and open a platform
 * session from a connection. Lookups return the interface types, and FindIssuerByName takes an
 * optional tenantLevel flag that defaults to false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface ICloudConnectionManager
    {
        ICloudConnection AddConnection(ICloudConnection cn);
        void DeleteConnection(ICloudConnection cn);
        ICloudConnection FindConnectionByName(string connectionName);
        ICloudConnection FindConnectionById(Guid connectionId);
        ICloudConnectionIssuer FindIssuerByName(string issuerName, bool tenantLevel = false);
        ICloudConnectionIssuer FindIssuerById(Guid issuerId);
        ICloudConnectionIssuer AddIssuer(ICloudConnectionIssuer issuer);
        void UpdateIssuer(ICloudConnectionIssuer issuer);
        /// <summary>
        /// Both filters default to false when omitted; GetUserConnections takes the same pair after
        /// the user name.
        /// </summary>
        List<ICloudConnection> GetAllConnections(bool includeInactive = false, bool includeIncomplete = false);
        List<ICloudConnection> GetUserConnections(string userName, bool includeInactive = false, bool includeIncomplete = false);
        void UpdateConnection(ICloudConnection cn);
        Task<IPlatformSession> OpenPlatformSessionAsync(ICloudConnection cn);
    }
}
