/*
 * Event data for rejected content: a handler receives the rejected location, reason and detail,
 * and can set a disposition in the writable Result.
 */
using System;

namespace Brabefen.Cloud.Core.Interfaces
{
	public enum RejectedContentDisposition
	{
		Retry = 1,
		Drop,
		Throw
	}

	public delegate void ContentRejectionHandler(object sender, ContentRejectionEventArgs args);

	public class ContentRejectionEventArgs : EventArgs
	{
		/// <summary>
		/// Sets only RejectedContent, Reason and Detail; LocationId and Result keep their defaults
		/// until assigned.
		/// </summary>
		public ContentRejectionEventArgs(ILocation loc, ContentRejectedReason reason, string detail)
		{
			RejectedContent = loc;
			Reason = reason;
			Detail = detail;
		}

		//NULL if rejected on upload.
		public string LocationId { get; set; }

		public ILocation RejectedContent { get; set; }

		public ContentRejectedReason Reason { get; set; }

		public string Detail { get; set; }

		/// <summary>
		/// Retry starts at 1, so a Result that is never assigned stays 0 and matches none of Retry,
		/// Drop or Throw.
		/// </summary>
		public RejectedContentDisposition Result { get; set; }
	}
}
