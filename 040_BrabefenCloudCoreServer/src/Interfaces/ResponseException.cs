/*
 * Exception wrapping a typed response, with the response's ContentString as its message and the
 * response kept for inspection.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public class ResponseException<T> : Exception where T : class
    {
        public IResponse<T> Response;

        /// <summary>
        /// A null response throws NullReferenceException while the base message is built.
        /// </summary>
        public ResponseException(IResponse<T> response) : base(response.ContentString)
        {
            this.Response = response;
        }
    }
}
