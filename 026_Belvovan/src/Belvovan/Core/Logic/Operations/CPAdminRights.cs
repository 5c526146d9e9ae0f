/*
 * Plain data holder pairing a login with isSCAdmin, isAdmin and isReader flags.
 */
namespace Belvovan.Core.Logic.Operations
{
    public class CPAdminRights
    {
        public string login;
        public bool isSCAdmin;
        public bool isAdmin;
        public bool isReader;
    }
}
