/*
 * Empty CloudConfictException subclass that carries no data, only its type.
 */
namespace Brabefen.Cloud.Core.Interfaces
{
	public class StorageQuotaOverException : CloudConfictException
	{

	}
}
