namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// The id of a compliance profile once it is saved or deleted, or why that failed.
    /// </summary>
    public class ProfileInfoReturn
    {
        public int ProfileId { get; set; }

        public string ErrorMessage { get; set; }
    }
}
