/*
 * Plain Exception subclass that offers a parameterless constructor and one forwarding a message.
 */
using System;

namespace Brabefen.Cloud.Core.Interfaces
{
	public class FileLimitExceededException : Exception
	{
		public FileLimitExceededException() : base()
		{
		}

		public FileLimitExceededException(string message) : base(message)
		{
		}
	}
}
