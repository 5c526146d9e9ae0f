/*
 * Subclass of CloudConfictException with no members, so catch blocks can tell it apart only by its
 * type.
 */
namespace Brabefen.Cloud.Core.Interfaces
{
    public class ConnectionConflict : CloudConfictException
    {

    }
}
