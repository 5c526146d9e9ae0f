/*
 * CloudConfictException subclass with no members, recognised only by its type.
 */
namespace Brabefen.Cloud.Core.Interfaces
{
	public class NameTooLongConflict : CloudConfictException
	{

	}
}
