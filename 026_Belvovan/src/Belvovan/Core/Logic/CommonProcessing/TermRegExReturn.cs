namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// The ids of a search term and its regular expression once both are created, or why creating them failed.
    /// </summary>
    public class TermRegExReturn
    {
        public int RegexId { get; set; }

        public int SubQuestionId { get; set; }

        public string ErrorMessage { get; set; }
    }
}
