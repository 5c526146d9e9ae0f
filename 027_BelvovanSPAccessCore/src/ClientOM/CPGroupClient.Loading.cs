namespace Belvovan.SPAccessCore.ClientOM
{
    public partial class CPGroupClient
    {
        /// <summary>Loads the users of the group.</summary>
        private void LoadUsers()
        {
            context.Load(csomGroup.Users);
            context.ExecuteQuery();
        }
    }
}
