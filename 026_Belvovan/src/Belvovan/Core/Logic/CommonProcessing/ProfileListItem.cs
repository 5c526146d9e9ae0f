namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// A compliance profile as the profile list names it.
    /// </summary>
    public class ProfileListItem
    {
        public string ProfileId { get; set; }

        public string Title { get; set; }
    }
}
