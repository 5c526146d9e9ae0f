/*
 * Derives from CloudConfictException and adds the id and PlatformResourceType of a resource that
 * already exists.
 */
namespace Brabefen.Cloud.Core.Interfaces
{
	public class AlreadyExistsConfict : CloudConfictException
	{
		public string ExistingLocationId { get; set; }

		public PlatformResourceType ExistingResourceType { get; set; }
	}
}
