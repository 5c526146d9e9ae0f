namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Uses the generic functionality of IRequest to add a typed OnResponse event handler.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IRequest<T> : IRequest where T : class
    {
        /// <summary>
        /// Occurs when [on response].
        /// </summary>
        event ResponseHandler<T> OnResponse;
    }
}
