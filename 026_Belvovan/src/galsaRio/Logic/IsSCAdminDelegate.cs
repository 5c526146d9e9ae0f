using Belvovan.SPObjects;

namespace galsaRio.Logic
{
    /// <summary>
    /// Tells whether a user is an administrator of the web's site collection, in the form of
    /// SPAccessClient.isUserSCAdmin, which the client-model traversal is given.
    /// </summary>
    public delegate bool IsSCAdminDelegate(IxcCPWeb web, string sCurrentUser);
}
