namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// The id the compliance service gave a new regular expression (-1 when it failed), and why it failed.
    /// </summary>
    public class RegexReturn
    {
        public int RegexId { get; set; }

        public string ErrorMessage { get; set; }
    }
}
