/*
 * Defines rejection reasons and a CloudConfictException subclass that reports one, together with
 * the resource's LocationId, ResourceType and free-text Detail.
 */
namespace Brabefen.Cloud.Core.Interfaces
{
	public enum ContentRejectedReason
	{
		/// <summary>
		/// Numbering starts at 1, so PathTooDeep is 2 and Unknown is 6; a zero value names no
		/// reason.
		/// </summary>
		BlockedFileExtension = 1,
		PathTooDeep,
		FileNameTooLong,
		PathContainsUnsupportedCharacters,
		AlreadyExists,
		Unknown
	}

	public class ContentRejectedConfict : CloudConfictException
	{
		//NULL if rejected on upload
		public string LocationId { get; set; }

		public PlatformResourceType ResourceType { get; set; }

		public ContentRejectedReason Reason { get; set; }

		public string Detail { get; set; }
	}
}
