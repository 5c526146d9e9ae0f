/*
 * Result of resolving a principal: a login name plus the principal type as an int, returned by
 * IxcCPWap.ResolveWindowsPrincipal.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPPrincipalInfo
    {
        string LoginName { get; }
        int PrincipalType { get; }
    }
}
