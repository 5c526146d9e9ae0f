namespace Brabefen.Cloud.Core.Web.Extensions
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Net.Sockets;

    public static class ExceptionExtensions
    {
        /// <summary>
        /// if any inner exception is a socket, it returns true
        /// </summary>
        public static bool IsSocketException(this Exception exception)
        {
            return IsInnerExceptionOfType(exception, typeof(SocketException));
        }

        /// <summary>
        /// if the exception is an http request exception with any inner IO exception, it returns true
        /// </summary>
        public static bool IsConnectionException(this Exception exception)
        {
            var httpRequestException = exception as HttpRequestException;
            if (httpRequestException == null)
                return false;

            // Only HttpRequestException counts; an IOException anywhere below it, at any depth,
            // qualifies.
            return IsInnerExceptionOfType(httpRequestException, typeof(IOException));
        }

        /// <summary>
        /// Gets whether the specified inner exception is of a certain type
        /// </summary>
        /// <param name="exception">exception from exceptions being iterated</param>
        /// <param name="type">type to match in exception heirarchy</param>
        /// <returns>true if matches, false otherwise</returns>
        public static bool IsInnerExceptionOfType(this Exception exception, Type type)
        {
            // The outer exception itself is never tested, only its chain of inner exceptions; null
            // input gives false.
            if (exception == null || exception.InnerException == null)
                return false;

            // Types must match exactly; subclasses of the requested type do not count.
            if (exception.InnerException.GetType() == type)
                return true;

            return IsInnerExceptionOfType(exception.InnerException, type);
        }
    }
}
