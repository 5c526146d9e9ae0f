/*
 * Holds token fields parsed from a flat JSON-like response string and exposes them through
 * IAccessToken. Token and RefreshToken read and write the same dictionary that the indexer reads.
 * Expiry is derived from expires_in.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using Brabefen.Cloud.Client.Models;
using Brabefen.Cloud.Core.Interfaces;

namespace Brabefen.CloudHelper
{
    public class OAuthResponse : IAccessToken
    {
        /// <summary>
        /// Defaults to construction time, so a response without a parsable expires_in reports
        /// IsExpired as true at once.
        /// </summary>
        private DateTime _expiry = DateTime.UtcNow;
        private string _clientId = string.Empty;
        private Dictionary<string, string> _paramsValues = new Dictionary<string, string>();

        /// <summary>
        /// A missing key returns an empty string instead of throwing.
        /// </summary>
        public string this[string ix]
        {
            get
            {
                if (_paramsValues.ContainsKey(ix))
                {
                    return _paramsValues[ix];
                }
                return string.Empty;
            }
        }

        public string Token
        {
            get { return this["access_token"]; }
            set { _paramsValues["access_token"] = value; }
        }

        public string RefreshToken
        {
            get { return this["refresh_token"]; }
            set { _paramsValues["refresh_token"] = value; }
        }

        public string ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }

        public DateTime Expiry
        {
            get { return _expiry; }
            set { _expiry = value; }
        }

        public OAuthResponse(string alltext)
        {
            if (string.IsNullOrWhiteSpace(alltext))
            { return; }
            // Only the outer braces are removed. Each comma-separated piece must split into
            // exactly two parts on ':' or it is skipped, so a value containing a colon is dropped.
            alltext = alltext.Trim().TrimStart(new char[] { '{' });
            alltext = alltext.TrimEnd(new char[] { '}' });

            _paramsValues = new Dictionary<string, string>();

            var pairs = alltext.Split(new char[] { ',' });
            foreach (var pair in pairs)
            {
                var nameAndValue = pair.Split(new char[] { ':' });
                if (nameAndValue.Length == 2)
                {
                    // A repeated key makes Add throw ArgumentException out of the constructor.
                    _paramsValues.Add(nameAndValue[0].Trim().Trim(new char[] { '"' }), nameAndValue[1].Trim().Trim(new char[] { '"' }));
                }
            }
            if (_paramsValues.ContainsKey("expires_in"))
            {
                double seconds = 0;
                // Example: "expires_in":3600 parses to 3600 seconds, so Expiry becomes now plus
                // one hour. An unparsable value leaves the default.
                if (double.TryParse(_paramsValues["expires_in"], out seconds))
                {
                    Expiry = DateTime.UtcNow.AddSeconds(seconds);
                }

            }
        }

        /// <summary>
        /// ToUniversalTime keeps the comparison in UTC even if Expiry was assigned a local time.
        /// </summary>
        public bool IsExpired()
        {
            return (Expiry.ToUniversalTime() <= DateTime.UtcNow);
        }
    }
}
