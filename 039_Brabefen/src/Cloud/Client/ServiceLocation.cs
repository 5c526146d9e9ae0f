/*
 * Holds the name, version and URL of one service endpoint, each freely settable.
 */
namespace Brabefen.Cloud.Client
{
	using System;

	public class ServiceLocation : IServiceLocation
	{
		public string Version
		{
			get; set;
		}

		public Uri Url
		{
			get; set;
		}
		public string Name
		{
			get; set;
		}
	}
}
