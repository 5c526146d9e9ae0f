namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Values shared by the operations and the admin database.
    /// </summary>
    public static class GlobalDefinitions
    {
        /// <summary>
        /// The ISGROUP value of a user rights row: 0 a user, 1 an Active Directory group
        /// (as the user rights mirror writes it).
        /// </summary>
        public enum eGroupType : short
        {
            None = 0,
            AD = 1
        }
    }
}
