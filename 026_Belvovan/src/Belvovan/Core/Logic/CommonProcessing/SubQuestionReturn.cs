namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// The id the compliance service gave a new search term (-1 when it failed), and why it failed.
    /// </summary>
    public class SubQuestionReturn
    {
        public int SubQuestionId { get; set; }

        public string ErrorMessage { get; set; }
    }
}
