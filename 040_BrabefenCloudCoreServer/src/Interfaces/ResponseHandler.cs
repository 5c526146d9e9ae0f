using System.Net.Http;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
	/// <summary>
	/// The delegate when an <see cref="IRequest{IResult}"/> is completed
	/// </summary>
	/// <typeparam name="T">Type received from the response</typeparam>
	/// <param name="obj"><see cref="IRequest{IResult}"/> The request</param>
	/// <param name="args"><see cref="IResponseArgs{IResult}"/> The response receives</param>
	public delegate void ResponseHandler<T>(IRequest<T> obj, IResponseArgs<T> args) where T : class;
}
