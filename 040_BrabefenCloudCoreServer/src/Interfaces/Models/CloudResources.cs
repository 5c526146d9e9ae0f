/*
 * Holds one page of a continuable listing: a list of items plus a continuation token. The
 * constructor calls Reset, so both start empty rather than null.
 */
using Brabefen.Cloud.Core.Interfaces;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brabefen.Cloud.Core.Server.Interfaces.Models
{
    public class CloudResources<T> : IContinuableList<T>
        where T : class
    {
        private IList<T> _resources;

        private string _continuationToken;
        
        public CloudResources()
        {
            Reset();
        }

        [DataMember]
        public IList<T> Resources
        {
            get { return _resources; }
            set { _resources = value; }
        }

        [DataMember]
        public string ContinuationToken
        {
            get { return _continuationToken; }
            set { _continuationToken = value; }
        }

        /// <summary>
        /// Assigns a new list rather than clearing the old one, so a list already obtained through
        /// Resources keeps its items.
        /// </summary>
        public void Reset()
        {
            _resources = new List<T>();

            _continuationToken = string.Empty;
        }
    }
}
