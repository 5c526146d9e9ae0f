/*
 * Holds an OAuth-style access token with its refresh token, client id and expiry time in UTC. It
 * can be built empty and filled through properties, or built from an authentication result
 * dictionary. IsExpired compares the stored expiry with the current UTC time.
 */
using System;
using System.Collections.Generic;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Server.Interfaces.Utilities;

namespace Brabefen.Cloud.Core.Server.Interfaces.Models
{
    public class AccessToken : IAccessToken
    {
        public AccessToken(Dictionary<string, object> authResults)
        {
            Guard.ArgumentNotNull(authResults, "authResults");

            // A missing key throws KeyNotFoundException, and a value of the wrong runtime type
            // throws InvalidCastException. For example, expires_in must be a boxed int.
            this.Token = (string)authResults["access_token"];
            this.RefreshToken = (string)authResults["refresh_token"];

            int expiresIn = (int)authResults["expires_in"];
            // The expiry counts from when this object is built. For example, an expires_in of 3600
            // gives one hour from now. ClientId is not set here.
            this.Expiry = DateTime.UtcNow.AddSeconds(expiresIn);
        }

        public AccessToken() { }

        public string Token
        {
            get { return this._token; }
            set
            {
                this._token = value;
            }
        }

        public string RefreshToken
        {
            get { return this._refreshToken; }
            set
            {
                this._refreshToken = value;
            }
        }

        public string ClientId
        {
            get { return this._clientId; }
            set
            {
                this._clientId = value;
            }
        }

        public DateTime Expiry
        {
            get { return this._expiry; }
            set
            {
                this._expiry = value;
            }
        }

        /// <summary>
        /// A token exactly at its expiry still counts as valid. A token from the parameterless
        /// constructor has Expiry at DateTime.MinValue, so it reports expired.
        /// </summary>
        public bool IsExpired()
        {
            return Expiry < DateTime.UtcNow;
        }

        private string _token;
        private string _refreshToken;
        private string _clientId;
        private DateTime _expiry;
    }
}
